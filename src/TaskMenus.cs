/*
 * Builds a tabbed view with one task menu for each normal controller task whose task index is at
 * least 1. Tabs follow the cell configuration's sorted names and are labelled with a common name
 * when one is configured. Link state changes are marshalled to the UI thread with Invoke and shown
 * as a per-tab icon. Tab changes and the owner's activation calls are passed on to the menus, and
 * the selected menu also gets the task-menu calls. A static table from the cell configuration
 * answers whether a station is available for a task.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using Controller = DRAVEVIO.Robotics.Controllers.Controller;
using DRAVEVIO.Robotics.Controllers.Discovery;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using Task = DRAVEVIO.Robotics.Controllers.RapidDomain.Task;
using TaskType = DRAVEVIO.Robotics.Controllers.RapidDomain.TaskType;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.FileSystem;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Data;


namespace DRAVEVIO.Robotics.Processes.Gap 
{
	public class TaskMenus : TpsControl, ITacActivation
	{
		/// <summary>
		/// Task menus keyed by task name; each tab page carries the same name in Tag so its menu
		/// can be found.
		/// </summary>
		private Hashtable _taskMenus;
		private TaskLinks _taskLinks;
		private CellConfig _cellConfig;

		private TpsResourceManager _tpsRM = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings",
			TafAssembly.Load("ProdMgrTexts.dll") );
		private ITpsViewLaunchServices _tpsSite;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.TabControl _tabControl;
		/// <summary>
		/// Index of the tab whose menu was last activated, or -1; the next tab change deactivates
		/// that menu.
		/// </summary>
		private int _oldSelectedTabIndex = -1;
		/// <summary>
		/// This field is static, so all instances share it, and it holds the table from whichever
		/// instance was constructed last.
		/// </summary>
		private static Hashtable _htStations;
		private Bitmap _bmpBlocked;
		private Bitmap _bmpBusy;
		private Bitmap _bmpStopped;
		private TpxMsgLogger _gapMsgLogger;
		/// <summary>
		/// Set only by the internal constructor, which never calls Init and so has no tab control;
		/// OnResize returns early when it is set.
		/// </summary>
		private bool _isStartedByProdScr;

		internal TaskMenus() 
		{
			_isStartedByProdScr = true;
			_cellConfig = new CellConfig();
			GetNumberOfStations();
		}

		public TaskMenus(ITpsViewLaunchServices tpsSite) 
		{
			_tpsSite = tpsSite;
			_gapMsgLogger = new TpxMsgLogger();
			_cellConfig = new CellConfig();
			
			Init();
			GetNumberOfStations();
		}

		protected override void Dispose( bool disposing )
		{
			try
			{
				if( !IsDisposed )
				{
					if( disposing ) 
					{						
						if( _bmpBlocked != null ) 
						{
							_bmpBlocked.Dispose();
							_bmpBlocked = null;
						}
						if( _bmpBusy != null ) 
						{
							_bmpBusy.Dispose();
							_bmpBusy = null;
						}
						if( _bmpStopped != null ) 
						{
							_bmpStopped.Dispose();
							_bmpStopped = null;
						}
						if( _tabControl != null ) 
						{
							// The icon list made in Init is not disposed with the tab control.
							if (_tabControl.ImageList != null)
								_tabControl.ImageList.Dispose();
							_tabControl.Dispose();
							_tabControl = null;
						}
					}

					// The handler is removed before the menus are disposed, so a state change
					// during teardown no longer calls Invoke on this control.
					if (_taskLinks != null) 
					{
						_taskLinks.StateChanged -= new StateChangeHandler(_taskLinks_StateChanged);
					}

					if (_taskMenus != null) 
					{
						foreach (string taskName in _taskMenus.Keys) 
						{
							if (_taskMenus[taskName] != null) 
							{
								((TaskMenu) _taskMenus[taskName]).Dispose();
							}
						}
						_taskMenus = null;
					}

					if (_taskLinks != null) 
					{
						_taskLinks.StateChanged -= new StateChangeHandler(_taskLinks_StateChanged);
                        _taskLinks.Dispose();
						_taskLinks = null;
					}

					if (_cellConfig != null) 
					{
						_cellConfig.Dispose();
						_cellConfig = null;
					}
				
					if (_gapMsgLogger != null) 
					{
						_gapMsgLogger.Dispose();
						_gapMsgLogger = null;
					}
				}
					// This runs only when every release above succeeds; any exception is dropped
					// by the empty catch.
					base.Dispose( disposing );
			}
			catch
			{
			}
		}

		private void Init() 
		{
			// Links must exist before AddTaskMenus, which makes one menu per link, and the state
			// handler is hooked only after all links are added.
			_taskLinks = new TaskLinks();
			InitLinks();
			_taskLinks.StateChanged += new StateChangeHandler(_taskLinks_StateChanged);
			_taskMenus = new Hashtable();
			AddTaskMenus();
			_tabControl = new DRAVEVIO.Robotics.Tps.Windows.Forms.TabControl();
			_tabControl.SelectedIndexChanged += new EventHandler(_tabControl_Click);
			_bmpBlocked = new Bitmap(_tpsRM.GetImage("GapTaskBlocked.gif"));
			_bmpStopped = new Bitmap(_tpsRM.GetImage("GapTaskStopped.gif"));
			_bmpBusy = new Bitmap(_tpsRM.GetImage("GapTaskBusy.gif"));
			// The order images are added in sets the indexes UpdateTabPageIcon uses: 0 stopped, 1
			// busy, 2 blocked.
			System.Windows.Forms.ImageList iconList = new System.Windows.Forms.ImageList();
			iconList.ImageSize = new Size(32,32);
			iconList.Images.Add(_bmpStopped);
			iconList.Images.Add(_bmpBusy);
			iconList.Images.Add(_bmpBlocked);
			_tabControl.ImageList = iconList;
			// The menus are taken in the sorted order; a sorted name that has no menu (a task
			// without a link, such as one whose GAP_TASK_NO is below 1) gets no tab.
			ArrayList taskMenus = new ArrayList();
			string[] sortArray = _cellConfig.GetSortedTaskNames;
			for (int i = 0 ; i <= sortArray.Length-1 ; i ++)
				if (_taskMenus[sortArray[i]] != null)
					taskMenus.Add(_taskMenus[sortArray[i]]);
			for (int i=0; i<taskMenus.Count; i++)
			{
				TaskMenu controlToUse = (TaskMenu) taskMenus[i];
				DRAVEVIO.Robotics.Tps.Windows.Forms.TabPage tp = new DRAVEVIO.Robotics.Tps.Windows.Forms.TabPage();
				tp.Controls.Add(controlToUse);
				// The tab text is the configured common name, or the task name when none is set,
				// while Tag always holds the task name for lookups.
				if (controlToUse.GapTaskNameMapping.common_name == null) 
				{
					tp.Text = controlToUse.TaskName;
				}
				else
				{
					tp.Text = controlToUse.GapTaskNameMapping.common_name; 
				}
				tp.Tag = controlToUse.TaskName;
				_tabControl.TabPages.Add(tp);
				UpdateTabPageIcon(_taskLinks[controlToUse.TaskName]);
			}
			Controls.Add ( _tabControl );
			UpdateTabView();
		}

		private void InitLinks() 
		{
			try 
			{
				using (Controller ctr = new Controller())
				{
					// Only Normal tasks get links, and each task object is disposed once it has
					// been checked.
					foreach(Task t in ctr.Rapid.GetTasks())
					{
						using (Task task = t)
						{
							if (t.TaskType == TaskType.Normal) 
							{
								int index = RapidUtilities.Instance.GetTaskIndex(t.Name);
								if (index < 1)
								{
									//not supported on this controller
									continue;
								}
                                
								// The link stores the index shifted to start at zero, so task
								// index 1 becomes 0.
								TaskLink temp = new TaskLink(t.Name, index-1);
								if (temp != null)
									_taskLinks.Add(temp);
							}
						}
					}
				}
			} 
			catch (Exception ex) 
			{
				// An error ends the scan, and the links added so far are kept.
				ExceptionHelp.HandleException(this, "InitLinks", ex);
			}
		}

		private void _tabControl_Click (object sender, EventArgs e) 
		{
			try 
			{
				//check if this is due to inital screen
				//then tabpage already selected
				if (_oldSelectedTabIndex == _tabControl.SelectedIndex) 
				{
					return;
				}

				// The previous tab's menu is deactivated before the new one is activated; the
				// range check skips this when no tab was selected before (-1).
				ITaskMenuActivation activationInterface = null;
				//if not first time this tab control is clicked, there is a perv tab that need to be deactivated
				if (_oldSelectedTabIndex >= 0 && _oldSelectedTabIndex < _tabControl.TabPages.Count) 
				{
					activationInterface = _taskMenus[(_tabControl.TabPages[_oldSelectedTabIndex].Tag) as string] as ITaskMenuActivation;
				}
				if (activationInterface != null) 
				{
					activationInterface.TaskMenuDeactivate();
				}
				//activate the new tab
				ITaskMenuActivation activationInterface2 = _taskMenus[(_tabControl.TabPages[_tabControl.SelectedIndex].Tag) as string] as ITaskMenuActivation;
				if (activationInterface2 != null) 
				{
					activationInterface2.TaskMenuActivate();
				}
				// The index is recorded only after both calls succeed; an exception leaves the old
				// index and is dropped.
				_oldSelectedTabIndex = _tabControl.SelectedIndex;
			} 
			catch (Exception) 
			{
			}
		}
		
		private void UpdateTabView() 
		{
			//select the tab if there is only one
			if (_tabControl.TabPages.Count > 0 && _tabControl.TabPages.Count == 1)
			{
				_tabControl.SelectedIndex = 0;
			}
			// The tab shown at start is kept, so the first change deactivates its menu.
			_oldSelectedTabIndex = _tabControl.SelectedIndex;
		}

		protected override void OnResize(EventArgs e) 
		{
			if (_isStartedByProdScr)
			{
				return;
			}
			this.BackColor = Color.Teal;
			base.OnResize(e);
			_tabControl.Width = Width;
			_tabControl.Height = Height;
			foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.TabPage tp in _tabControl.TabPages) 
			{
				//height is the tab-control's height-margin for tab-buttons
				tp.Width = _tabControl.Width;
				tp.Height = _tabControl.Height - 90;
				foreach (Control c in tp.Controls) 
				{
					// Resizing each task menu here raises its own OnResize, which spreads out its
					// buttons.
					c.ClientSize = new Size(tp.Width, tp.Height);
				}
			}
		}

		private void AddTaskMenus() 
		{
			// Hashtable.Add throws on a repeated key, so each link must name a different task.
			foreach (TaskLink link in _taskLinks)
			{
				string taskName = link.TaskName;
				CellConfig.GapProcSettings gapProcSettings = _cellConfig.GetGapProcSettings (taskName);
				CellConfig.GapTaskNameMapping gapTaskNameMapping = _cellConfig.GetGapTaskNameMapping(taskName);
				TaskMenu tm = new TaskMenu(_tpsSite, taskName, _taskLinks, gapProcSettings, gapTaskNameMapping);
				
				_taskMenus.Add(taskName, tm);
			}
		}

		private void GetNumberOfStations()
		{
			_htStations = _cellConfig.Stations;
		}
		
		public static bool StationAvailable(string taskName, int stationNr)
		{
			// When there is no table, or the task has no entry, every station counts as available.
			if (_htStations == null || _htStations.ContainsKey (taskName) == false)
				return true;
			// The stored value must be a boxed byte for this cast. Bit 0 is station 1, so
			// stationNr runs from 1 to 8. For a value of 5 (binary 101), stations 1 and 3 are
			// available and station 2 is not.
			BitArray stationsAvailable = new BitArray(new byte[]{((byte) _htStations[taskName])});
			return stationsAvailable[stationNr - 1];
		}

		private void UpdateTabPageIcon(TaskLink sender) 
		{
			TaskLink currentTaskLink = sender;
			if (currentTaskLink != null) 
			{
				foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.TabPage tabPage in _tabControl.TabPages) 
				{
					if (((string) tabPage.Tag) == currentTaskLink.TaskName) 
					{
						// A task that is not running shows stopped. A running one shows blocked
						// when BlockAllTasks is set, even if it is ready; no icon when ready;
						// otherwise busy.
						if ( currentTaskLink.State.Running )
						{
							if( currentTaskLink.State.BlockAllTasks )
								tabPage.ImageIndex = 2;
							else if( currentTaskLink.State.Ready )
								tabPage.ImageIndex = -1;
							else
								tabPage.ImageIndex = 1;
						}
						else
						{
							tabPage.ImageIndex = 0;
						}
						tabPage.Invalidate();
						break;
					}
				}
			}
		}
		#region events for links
		private void _taskLinks_StateChanged(TaskLink sender)
		{
			// Invoke waits until the icon is updated on the UI thread, and the link travels as the
			// EventHandler sender.
			Invoke(new EventHandler(UpdateUIOnTaskLinkStateChanged), new object [] { sender, new EventArgs()} );
		}

		private void UpdateUIOnTaskLinkStateChanged(object sender, EventArgs e)
		{
			UpdateTabPageIcon(sender as TaskLink);
		}

		#endregion


		#region activation interfaces
		public void Activate()
		{
			try 
			{
				// Every menu gets Activate, then only the selected tab's menu also gets
				// TaskMenuActivate.
				foreach (TaskMenu taskMenu in _taskMenus.Values)
				{
					taskMenu.Activate();
				}
				//at program start this is the first tab that is activated
				// Throws when no tab is selected (index -1); the catch hides this, and by then the
				// menus above have already been activated.
				ITaskMenuActivation activationInterface = _taskMenus[(_tabControl.TabPages[_tabControl.SelectedIndex].Tag) as string] as ITaskMenuActivation;
				if (activationInterface != null) 
				{
					activationInterface.TaskMenuActivate();
				}
			} 
			catch (Exception) 
			{
			}
		}

		public void Deactivate()
		{
			try 
			{
				// This mirrors Activate: all menus are deactivated, then the selected tab's menu
				// gets TaskMenuDeactivate, and with no tab selected the lookup throws into the
				// catch.
				foreach (TaskMenu taskMenu in _taskMenus.Values) 
				{
					taskMenu.Deactivate();
				}
				//at program close this is the last tab that is deactivated
				ITaskMenuActivation activationInterface = _taskMenus[(_tabControl.TabPages[_tabControl.SelectedIndex].Tag) as string] as ITaskMenuActivation;
				if (activationInterface != null) 
				{
					activationInterface.TaskMenuDeactivate();
				}
			} 
			catch (Exception) 
			{
			}
		}
		#endregion

	}
}
