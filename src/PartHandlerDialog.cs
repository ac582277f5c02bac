/*
 * Shows one row for each of stations 1 to 8 that TaskMenus reports as available in the task, with
 * the part name read from GapNextPart for that task and station. Tapping a row opens a
 * SelectPartDialog laid over the whole control. When that dialog closes, OK with a chosen part
 * writes the part back, and in every case the dialog is removed and disposed and the list is read
 * again. Task-menu activation and deactivation go to the open dialog when there is one. The
 * controller, browser, array data and task link created here are handed to each dialog, and this
 * control disposes them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Controller = DRAVEVIO.Robotics.Controllers.Controller;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using CommandBar = DRAVEVIO.Robotics.Tps.Windows.Forms.CommandBar;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;
using Label = System.Windows.Forms.Label;

namespace DRAVEVIO.Robotics.Processes.Gap
{
	/// <summary>
	/// Part handling for one task: lists the task's stations with the part now chosen for each in
	/// GapNextPart, and lets the operator choose another part for a station through
	/// SelectPartDialog.
	/// </summary>
	public class PartHandlerDialog : TpsControl, ITaskMenuActivation
	{
		private TpsResourceManager _tpsRm = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings",
			TafAssembly.Load("ProdMgrTexts.dll"));
		private ITpsViewLaunchServices _tpsSite;
		private string _taskName;
		/// <summary>
		/// GAP_TASK_NO of the task: the first index of GapNextPart.
		/// </summary>
		private int _taskIndex;
		private TaskLink _taskLink;
		private Controller _controller;
		private RapidDataBrowser _rdBrowser;
		private RapidArrayData _radGapNextPart;
		/// <summary>
		/// The part now chosen for each station, keyed by station number.
		/// </summary>
		private Hashtable _htActiveParts = new Hashtable();
		/// <summary>
		/// Not null only while a part dialog is open; while it is set, taps on the list are
		/// ignored.
		/// </summary>
		private SelectPartDialog _selectPartDialog;
		private ListView _listView;
		private Label _headerLabel;
		private PictureBox _headerPictureBox;
		private CommandBar _commandBar;
		private MainMenu _mainMenu;
		private MenuItem _closeMenuItem;

		public event EventHandler Closed;

		public PartHandlerDialog(ITpsViewLaunchServices tpsSite, string taskName)
		{
			_tpsSite = tpsSite;
			_taskName = taskName;
			_taskIndex = RapidUtilities.Instance.GetTaskIndex(taskName);
			_controller = new Controller();
			_rdBrowser = new RapidDataBrowser();
			_radGapNextPart = new RapidArrayData(RapidDataInfo.CreateFromUrl("RAPID/" + taskName + "/GAP_USER/GapNextPart"));
			// Signal names end with GAP_TASK_NO - 1, as for the links of TaskMenus.
			_taskLink = new TaskLink(taskName, _taskIndex - 1);

			// FillList writes into _listView, so the controls must exist before it runs.
			InitializeComponent();
			FillList();
		}

		private void InitializeComponent()
		{
			// 
			// _listView
			// 
			ColumnHeader stationColumnHeader = new ColumnHeader();
			stationColumnHeader.Width = 200;
			stationColumnHeader.Text = _tpsRm.GetString("OPTGAP_ATSTATION2");
			ColumnHeader partColumnHeader = new ColumnHeader();
			partColumnHeader.Width = 420;
			partColumnHeader.Text = _tpsRm.GetString("OPTGAP_PART");
			this._listView = new ListView();
			this._listView.Columns.Add(stationColumnHeader);
			this._listView.Columns.Add(partColumnHeader);
			this._listView.View = View.Details;
			this._listView.Font = TpsFont.Font13;
			this._listView.ShowSelection = true;
			this._listView.ItemActivate += new EventHandler(_listView_ItemActivate);
			// 
			// header
			// 
			this._headerLabel = new Label();
			this._headerLabel.Text = _tpsRm.GetString("OPTGAP_PARTHANDLING");
			this._headerLabel.Font = TpsFont.Font14b;
			this._headerLabel.Bounds = new Rectangle(20, 25, 490, 25);
			this._headerPictureBox = new PictureBox();
			this._headerPictureBox.Image = _tpsRm.GetImage("GapPartSelectSymbol.gif");
			this._headerPictureBox.Bounds = new Rectangle(620 - this._headerPictureBox.Image.Width, 5,
				this._headerPictureBox.Image.Width, this._headerPictureBox.Image.Height);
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

			this.Controls.Add(this._headerPictureBox);
			this.Controls.Add(this._headerLabel);
			this.Controls.Add(this._listView);
			this.Controls.Add(this._commandBar);
			this.BackColor = Color.White;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The list sits below a 60-pixel header. For example, a Height of 480 with a 40-pixel
			// command bar gives a list 380 high; Math.Max keeps the height at zero when the
			// control is shorter than that.
			this._commandBar.Location = new Point(0, Height - _commandBar.Height);
			this._listView.Location = new Point(0, 60);
			this._listView.Size = new Size(Width, Math.Max(0, Height - 60 - _commandBar.Height));
			if (_selectPartDialog != null)
			{
				// The open dialog keeps this size, so it goes on covering the whole control.
				_selectPartDialog.Size = this.Size;
			}
		}

		/// <summary>
		/// One row per station set in the task's GAP_STNS mask, with the part now in
		/// GapNextPart[GAP_TASK_NO, station].
		/// </summary>
		private void FillList()
		{
			_htActiveParts.Clear();
			_listView.Items.Clear();
			// Skipped stations leave gaps, so a row's index is not its station; the Tag carries
			// the station number.
			for (int station = 1; station <= 8; station++)
			{
				if (!TaskMenus.StationAvailable(_taskName, station))
				{
					continue;
				}
				PartData part = ReadActivePart(station);
				// A null part is stored too, so every shown station has a key in the table.
				_htActiveParts[station] = part;
				ListViewItem item = new ListViewItem(String.Format(_tpsRm.GetString("OPTGAP_STATION"), station));
				// "-" appears when the read failed or the element holds no partdata name.
				item.SubItems.Add(part != null && part.RapidDataInfo != null ? part.RapidDataInfo.Name : "-");
				item.Tag = station;
				_listView.Items.Add(item);
			}
			_listView.Invalidate();
		}

		/// <summary>
		/// Reads element [GAP_TASK_NO, station] of GapNextPart, ["&lt;partdata name&gt;",&lt;partdata&gt;];
		/// null when it cannot be read.
		/// </summary>
		private PartData ReadActivePart(int station)
		{
			try
			{
				// For task index 2 and station 3, element [2,3] is read. Its first subvalue is the
				// quoted name and its second the partdata record, whose fields are split, unquoted
				// and stripped of brackets before the PartData is built.
				string value = _radGapNextPart.Read(RapidData.ValueType.Value, new int[] { _taskIndex, station });
				ArrayList subValues = RapidDataConverter.GetSubValues2(value, false);
				string[] fields;
				StringHelper.GetSubValues(subValues[1].ToString(), out fields);
				fields = SelectPartDialog.RemoveBrackets(StringHelper.TrimArrayQuotes(fields));
				PartData part = new PartData(_taskName, fields);
				string name = StringHelper.TrimQuotes(subValues[0].ToString());
				// An empty name leaves RapidDataInfo null, which shows as "-" and stops the dialog
				// from preselecting the part.
				if (name != String.Empty)
				{
					part.RapidDataInfo = RapidDataInfo.CreateFromUrl("RAPID/" + _taskName + "/#SYS/" + name);
				}
				return part;
			}
			catch (Exception ex)
			{
				// Any read or parse failure, such as fewer than two subvalues, gives null instead
				// of an exception.
				ExceptionHelp.TraceHandledSystemExceptions(this, "ReadActivePart", ex);
				return null;
			}
		}

		private void _listView_ItemActivate(object sender, EventArgs e)
		{
			if (_listView.SelectedItem == null || _selectPartDialog != null)
			{
				return;
			}
			int station = (int)_listView.SelectedItem.Tag;
			try
			{
				// The dialog also gets the table of active parts for every station, not just this
				// one.
				_selectPartDialog = new SelectPartDialog(_tpsSite, _taskName, _taskLink, _taskIndex, station,
					_rdBrowser, _controller, _radGapNextPart, _htActiveParts);
				PartData activePart = (PartData)_htActiveParts[station];
				if (activePart != null && activePart.RapidDataInfo != null)
				{
					_selectPartDialog.SelectedPart = activePart;
				}
				_selectPartDialog.Location = new Point(0, 0);
				_selectPartDialog.Size = this.Size;
				_selectPartDialog.Closed += new EventHandler(_selectPartDialog_Closed);
				this.Controls.Add(_selectPartDialog);
				_selectPartDialog.Show();
				_selectPartDialog.BringToFront();
			}
			catch (Exception ex)
			{
				DclConsole.WriteLine("[PartHandlerDialog] Error: opening station {0} failed with message '{1}'", station, ex.Message);
				// Resetting the field lets a later tap try again.
				_selectPartDialog = null;
			}
		}

		/// <summary>
		/// OK writes the chosen part to GapNextPart[GAP_TASK_NO, station]; Cancel writes nothing.
		/// </summary>
		private void _selectPartDialog_Closed(object sender, EventArgs e)
		{
			SelectPartDialog dialog = _selectPartDialog;
			// The field is cleared first, so even when the write throws, the finally block removes
			// and disposes the dialog and new taps are accepted.
			_selectPartDialog = null;
			try
			{
				if (dialog.Result == DialogResult.OK && dialog.SelectedPart != null)
				{
					dialog.UpdateGapNextPartArray(dialog.SelectedPart);
				}
			}
			finally
			{
				this.Controls.Remove(dialog);
				dialog.Dispose();
				// Reading again makes the row show what was just written.
				FillList();
			}
		}

		private void _closeMenuItem_Click(object sender, EventArgs e)
		{
			// Close only raises Closed; the owner decides what to do with the control.
			if (Closed != null)
			{
				Closed(this, EventArgs.Empty);
			}
		}

		#region ITaskMenuActivation Members

		/// <summary>
		/// Activation goes to the open SelectPartDialog; without one the station list is read again.
		/// </summary>
		public void TaskMenuActivate()
		{
			if (_selectPartDialog != null)
			{
				_selectPartDialog.TaskMenuActivate();
			}
			else
			{
				FillList();
			}
		}

		public void TaskMenuDeactivate()
		{
			if (_selectPartDialog != null)
			{
				_selectPartDialog.TaskMenuDeactivate();
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The dialog goes first, because the browser, array data and controller disposed
				// below were handed to it.
				if (_selectPartDialog != null)
				{
					_selectPartDialog.Dispose();
					_selectPartDialog = null;
				}
				if (_radGapNextPart != null)
				{
					_radGapNextPart.Dispose();
					_radGapNextPart = null;
				}
				if (_rdBrowser != null)
				{
					_rdBrowser.Dispose();
					_rdBrowser = null;
				}
				if (_taskLink != null)
				{
					_taskLink.Dispose();
					_taskLink = null;
				}
				if (_controller != null)
				{
					_controller.Dispose();
					_controller = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
