using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using CommandBar = DRAVEVIO.Robotics.Tps.Windows.Forms.CommandBar;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Processes.Gap
{
	/// <summary>
	/// The Setup or Service menu of one task. It lists the task's menu entries of that type, keeps
	/// each entry enabled as its task's state says, and sends a tapped enabled entry to the tasks
	/// of its task list before it closes.
	/// </summary>
	public class MenuControl : PromptControl, ITaskMenuActivation
	{
		private TpsResourceManager _tpsRm = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings",
			TafAssembly.Load("ProdMgrTexts.dll"));
		private string _taskName;
		private TaskLinks _taskLinks;
		private MenuDataType _menuViewType;
		private List<MenuData> _menuDataList = new List<MenuData>();
		private ListView _listView;
		private ImageList _imageList;
		private CommandBar _commandBar;
		private MainMenu _mainMenu;
		private MenuItem _closeMenuItem;

		public event EventHandler Closed;

		public MenuControl(string taskName, TaskLinks taskLinks, MenuDataType type)
		{
			_taskName = taskName;
			_taskLinks = taskLinks;

			InitializeComponent();

			MenuViewType = type;
			// The menu closes once an entry has been sent to its tasks.
			ResultReturned += new ResultReturnedHandler(MenuControl_ResultReturned);
		}

		/// <summary>
		/// Setup or Service: chooses the entries FillList reads and the header text.
		/// </summary>
		public MenuDataType MenuViewType
		{
			get { return _menuViewType; }
			set
			{
				_menuViewType = value;
				PromptText = _tpsRm.GetString(value == MenuDataType.Service ? "OPTGAP_SERVICE" : "OPTGAP_SETUP");
				HeaderIcon = _tpsRm.GetImage("GapIcon32.png");
			}
		}

		private void InitializeComponent()
		{
			// 
			// _imageList
			// 
			this._imageList = new ImageList();
			this._imageList.ImageSize = new Size(32, 32);
			// 
			// _listView
			// 
			ColumnHeader descriptionColumnHeader = new ColumnHeader();
			descriptionColumnHeader.Width = 620;
			descriptionColumnHeader.Text = _tpsRm.GetString("OPTGAP_DESCRIPTION");
			this._listView = new ListView();
			this._listView.Columns.Add(descriptionColumnHeader);
			this._listView.View = View.Details;
			this._listView.Font = TpsFont.Font13;
			this._listView.ShowSelection = true;
			this._listView.SmallImageList = this._imageList;
			this._listView.ItemActivate += new EventHandler(_listView_ItemActivate);
			// 
			// _commandBar
			// 
			this._closeMenuItem = new MenuItem(_tpsRm.GetString("COMMON_TXT_CLOSE"));
			this._closeMenuItem.DockToRight = true;
			this._closeMenuItem.Click += new EventHandler(_closeMenuItem_Click);
			this._mainMenu = new MainMenu();
			this._mainMenu.MenuItems.Add(this._closeMenuItem);
			this._commandBar = new CommandBar();
			this._commandBar.Menu = this._mainMenu;

			this.Controls.Add(this._listView);
			this.Controls.Add(this._commandBar);
			this.BackColor = Color.White;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The list fills the room between the header (60 pixels) and the command bar.
			this._commandBar.Location = new Point(0, Height - _commandBar.Height);
			this._listView.Location = new Point(0, 60);
			this._listView.Size = new Size(Width, Math.Max(0, Height - 60 - _commandBar.Height));
		}

		/// <summary>
		/// Reads the task's entries of MenuViewType again and shows each with its icon and
		/// description, enabled as the entry says.
		/// </summary>
		public void FillList()
		{
			ClearList();
			TaskLink taskLink = _taskLinks[_taskName];
			if (taskLink == null)
			{
				DclConsole.WriteLine("[MenuControl] Error: no link to task {0}", _taskName);
				return;
			}
			try
			{
				_menuDataList = taskLink.ReadMenuData(_taskLinks, _menuViewType);
			}
			catch (Exception ex)
			{
				ExceptionHelp.TraceHandledSystemExceptions(this, "FillList", ex);
			}
			foreach (MenuData menuData in _menuDataList)
			{
				ListViewItem item = new ListViewItem(menuData.Description);
				if (menuData.Icon != null)
				{
					_imageList.Images.Add(menuData.Icon);
					item.ImageIndex = _imageList.Images.Count - 1;
				}
				item.Tag = menuData;
				item.Enabled = menuData.Enabled;
				_listView.Items.Add(item);
				menuData.EnableChanged += new EnableChangeHandler(menuData_EnableChanged);
			}
			_listView.Invalidate();
		}

		private void ClearList()
		{
			foreach (MenuData menuData in _menuDataList)
			{
				menuData.EnableChanged -= new EnableChangeHandler(menuData_EnableChanged);
				menuData.Dispose();
			}
			_menuDataList.Clear();
			_listView.Items.Clear();
			_imageList.Images.Clear();
		}

		/// <summary>
		/// Task state changes arrive off the UI thread, so the row is updated through Invoke.
		/// </summary>
		private void menuData_EnableChanged(MenuData sender)
		{
			if (InvokeRequired)
			{
				Invoke(new EnableChangeHandler(menuData_EnableChanged), new object[] { sender });
				return;
			}
			foreach (ListViewItem item in _listView.Items)
			{
				if (item.Tag == sender)
				{
					item.Enabled = sender.Enabled;
				}
			}
			_listView.Invalidate();
		}

		private void _listView_ItemActivate(object sender, EventArgs e)
		{
			ListViewItem item = _listView.SelectedItem;
			if (item == null)
			{
				return;
			}
			MenuData menuData = (MenuData)item.Tag;
			if (!menuData.Enabled)
			{
				TaskLink taskLink = _taskLinks[_taskName];
				if (taskLink != null)
				{
					DclConsole.WriteLine("[MenuControl] {0} is disabled: {1}", menuData.Description,
						Utilities.MenuDisabledReason(taskLink.State, menuData));
				}
				return;
			}
			try
			{
				menuData.ReturnResult();
				OnResultReturned(menuData);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_listView_ItemActivate", ex);
			}
		}

		private void MenuControl_ResultReturned(MenuData menuData)
		{
			Close();
		}

		private void _closeMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void Close()
		{
			if (Closed != null)
			{
				Closed(this, EventArgs.Empty);
			}
		}

		#region ITaskMenuActivation Members

		/// <summary>
		/// Coming back to the tab reads the entries again, so their state is current.
		/// </summary>
		public void TaskMenuActivate()
		{
			FillList();
		}

		public void TaskMenuDeactivate()
		{
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && _listView != null)
			{
				ClearList();
				_imageList.Dispose();
				_listView = null;
			}
			base.Dispose(disposing);
		}
	}
}
