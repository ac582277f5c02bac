/*
 * Shows one task's menu page: a logo and a row of picture buttons with labels beneath, spaced
 * evenly whenever the control is resized. Setup and service always appear, while production, part
 * handling and a configurable application button appear only when the task's settings allow, so
 * the row holds two to five buttons. Setup, production, service and part handling each open a
 * full-size child view over the menu, which stays the active view until it closes. The application
 * button instead asks the host site to launch a view from a configured assembly, and the owner's
 * activation calls are passed on to the active view.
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
using DRAVEVIO.Robotics.Controllers.Discovery;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Processes.Gap 
{
	/// <summary>
	/// Button menu for one task.
	/// </summary>
	public class TaskMenu : TpsControl, ITacActivation, ITaskMenuActivation
	{
		private ITpsViewLaunchServices _tpsSite;
		private string _taskName;
		private int _taskIndex;
		private TaskLinks _taskLinks;
		
		private CellConfig.GapProcSettings _gapProcSettings;
		private CellConfig.GapTaskNameMapping _gapTaskNameMapping;
		private RapidDataBrowser _rdBrowser;

		/// <summary>
		/// The child view covering the menu, or null; activation calls go to it, and it is cleared
		/// when that view closes.
		/// </summary>
		private TpsControl _activeView; 
		private TpsCtrlPicButtonEx _setupPicButtonEx;
		private TpsCtrlPicButtonEx _productionPicButtonEx;
		private TpsCtrlPicButtonEx _servicePicButtonEx;
		private TpsCtrlPicButtonEx _partsPicButtonEx;
		private TpsCtrlPicButtonEx _anyAppPicButtonEx;
		
		private System.Windows.Forms.Label _lblSetup;
		private System.Windows.Forms.Label _lblProduction;
		private System.Windows.Forms.Label _lblService;
		private System.Windows.Forms.Label _lblParts;
		private System.Windows.Forms.Label _lblAnyApp;
		
		private TpsResourceManager _tpsRm = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings",
			TafAssembly.Load("ProdMgrTexts.dll"));
        /// <summary>
        /// _pics and _lbls are filled in step, so index i pairs each shown button with its label,
        /// and OnResize relies on that pairing.
        /// </summary>
        private ArrayList _pics; // use for sizing
		private ArrayList _lbls; // use for sizing
		
		private DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox _logoPictureBox;

		const string ANYAPP_UP_ICON = "GapAnyBtn96_Up.gif";
		const string ANYAPP_DN_ICON = "GapAnyBtn96_Dn.gif";
		private int _ySpacing = 120;
		/// <summary>
		/// Used as every button's width when OnResize computes free space, but only the application
		/// button is also sized to it explicitly.
		/// </summary>
		private int _iconWidth = 96;


		public TaskMenu(ITpsViewLaunchServices tpsSite, string taskName, TaskLinks taskLinks, 
			CellConfig.GapProcSettings gapProcSettings, CellConfig.GapTaskNameMapping gapTaskNameMapping)
		{
			_tpsSite = tpsSite;
			_taskName = taskName;
			_taskLinks = taskLinks;
			_gapProcSettings = gapProcSettings;
			_gapTaskNameMapping = gapTaskNameMapping;

			_rdBrowser=new RapidDataBrowser();

			// InitializeComponent reads both settings objects to choose which buttons to build, so
			// they must be assigned before this call.
			InitializeComponent();

			_taskIndex= RapidUtilities.Instance.GetTaskIndex(_taskName);
		}

		public string TaskName
		{
			get { return _taskName; }
		}

		public CellConfig.GapProcSettings GapProcSettings
		{
			get { return _gapProcSettings; }
			set { _gapProcSettings = value; }
		}

		public CellConfig.GapTaskNameMapping GapTaskNameMapping
		{
			get { return _gapTaskNameMapping; }
			set { _gapTaskNameMapping = value; }
		}


		/// <summary>
		/// calculate so all pics and labels are evenly spaced out 
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// The free width is split into count+1 equal gaps. With a width of 640 and four
			// buttons, 256 is free, giving gaps of 51 and a half gap of 26 (Convert.ToInt32 rounds
			// 25.5 to even), so 96-wide buttons start at x 51, 198, 345 and 492.
			int whiteSpace = base.Width - _iconWidth * _pics.Count;
			int xSpacing = whiteSpace / (_pics.Count + 1);
			int halfxSpacing = Convert.ToInt32(0.5*xSpacing);

			for (int i=0; i <= _pics.Count-1; i++)
			{
				TpsCtrlPicButtonEx pb = (TpsCtrlPicButtonEx) _pics[i];
				System.Windows.Forms.Label lbl = (System.Windows.Forms.Label) _lbls[i];

				pb.Location = new System.Drawing.Point(
					xSpacing + i * ( xSpacing + pb.Size.Width ), _ySpacing );

				// Each label starts half a gap left of its button at y 220 and spans the button
				// plus a half gap on each side, which is 148 wide in the example above.
				lbl.Location = new System.Drawing.Point(
					pb.Location.X - halfxSpacing,
					pb.Location.Y + 100 );

				lbl.Size = new System.Drawing.Size(pb.Width + 2*halfxSpacing, 50);
			}
		}


		protected override void Dispose( bool disposing )
		{ 
			try
			{
				if( !IsDisposed )
				{
					// The browser is released whatever the flag is. The buttons are released by
					// field because hidden ones are created but never added to Controls, so the
					// loop below never reaches them.
					if (_rdBrowser!=null) 
					{
						_rdBrowser.Dispose();
						_rdBrowser=null;
					}

					if (disposing)
					{
						if( _setupPicButtonEx != null )
						{
							_setupPicButtonEx.Dispose();
							_setupPicButtonEx = null;
						}

						if( _productionPicButtonEx != null )
						{
							_productionPicButtonEx.Dispose();
							_productionPicButtonEx = null;
						}

						if( _servicePicButtonEx != null )
						{
							_servicePicButtonEx.Dispose();
							_servicePicButtonEx = null;
						}

						if( _partsPicButtonEx != null )
						{
							_partsPicButtonEx.Dispose();
							_partsPicButtonEx = null;
						}

						if( _anyAppPicButtonEx != null )
						{
							_anyAppPicButtonEx.Dispose();
							_anyAppPicButtonEx = null;
						}

						foreach (Control control in Controls) 
						{
							if (control != null) 
							{
								control.Dispose();
							}
						}
					}
				}
			}
			catch
			{
			}
			finally
			{
				// Running in finally means base.Dispose is reached even when releasing a child
				// throws; that error is dropped by the empty catch.
				base.Dispose( disposing );
			}
		}

		/// <summary>
		/// All buttons and labels are created up front, but each optional pair is set up and added
		/// to the layout lists only when allowed. The production and part-handling pairs need their
		/// hide flag present and not "true" in any letter case, so a missing flag hides them too.
		/// The application pair needs both gui_dll and gui_class, and its images fall back to the
		/// default icons when no name is configured or the lookup yields null.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// _setupPicButtonEx
			// 
			_setupPicButtonEx = new TpsCtrlPicButtonEx();
			_productionPicButtonEx = new TpsCtrlPicButtonEx();
			_servicePicButtonEx = new TpsCtrlPicButtonEx();
			_partsPicButtonEx = new TpsCtrlPicButtonEx();
			_anyAppPicButtonEx = new TpsCtrlPicButtonEx();

			_lblSetup = new System.Windows.Forms.Label();
			_lblProduction = new System.Windows.Forms.Label();
			_lblService = new System.Windows.Forms.Label();
			_lblParts = new System.Windows.Forms.Label();
			_lblAnyApp = new System.Windows.Forms.Label();

			_logoPictureBox = new DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox();
			_pics = new ArrayList();
			_lbls = new ArrayList();

			// _setupPicButtonEx
			_setupPicButtonEx.UpImage = _tpsRm.GetImage("GapSetupBtn96_Up.gif");
			_setupPicButtonEx.DownImage = _tpsRm.GetImage("GapSetupBtn96_Dn.gif");
			_setupPicButtonEx.Click += new EventHandler(_setupPicButtonEx_Click);
			_pics.Add(_setupPicButtonEx);
			Controls.Add( _setupPicButtonEx );
			// lblSetup
			_lblSetup.BackColor = Color.Transparent;
			_lblSetup.Font = TpsFont.Font13b;
			_lblSetup.ForeColor = Color.Black;
			_lblSetup.Text = _tpsRm.GetString( "OPTGAP_SETUP" );
			_lblSetup.TextAlign = ContentAlignment.TopCenter;
			_lbls.Add (_lblSetup);
			Controls.Add (_lblSetup);


			// _productionPicButtonEx
			if (_gapTaskNameMapping.hide_production_button != null && 
				_gapTaskNameMapping.hide_production_button.ToLower() != "true")
			{
				_productionPicButtonEx.UpImage = _tpsRm.GetImage("GapProductionBtn96_Up.gif");
				_productionPicButtonEx.DownImage = _tpsRm.GetImage("GapProductionBtn96_Dn.gif");
				_productionPicButtonEx.Click += new EventHandler(_productionPicButtonEx_Click);
				_pics.Add(_productionPicButtonEx);
				Controls.Add( _productionPicButtonEx );
				// lblProduction
				_lblProduction.BackColor = Color.Transparent;
				_lblProduction.Font = TpsFont.Font13b;
				_lblProduction.ForeColor = Color.Black;
				_lblProduction.Text =_tpsRm.GetString( "OPTGAP_PRODUCTION" );
				_lblProduction.TextAlign = ContentAlignment.TopCenter;
				_lbls.Add (_lblProduction);
				Controls.Add (_lblProduction);
			}

			// _servicePicButtonEx
			_servicePicButtonEx.UpImage = _tpsRm.GetImage( "GapServiceBtn96_Up.gif" );
			_servicePicButtonEx.DownImage = _tpsRm.GetImage( "GapServiceBtn96_Dn.gif" );
			_servicePicButtonEx.Click += new EventHandler(_servicePicButtonEx_Click);
			_pics.Add(_servicePicButtonEx);
			Controls.Add( _servicePicButtonEx );
			// lblService
			_lblService.BackColor = Color.Transparent;
			_lblService.Font = TpsFont.Font13b;
			_lblService.ForeColor = Color.Black;
			_lblService.Text = _tpsRm.GetString( "OPTGAP_SERVICE" );
			_lblService.TextAlign = ContentAlignment.TopCenter;
			_lbls.Add (_lblService);
			Controls.Add (_lblService);


			// _partsPicButtonEx
			if (_gapTaskNameMapping.hide_part_handler_button != null && 
				_gapTaskNameMapping.hide_part_handler_button.ToLower() != "true")
			{
				_partsPicButtonEx.UpImage = _tpsRm.GetImage("GapPartManagerBtn96_Up.gif");
				_partsPicButtonEx.DownImage = _tpsRm.GetImage("GapPartManagerBtn96_Dn.gif");
				_partsPicButtonEx.Click += new EventHandler(_partsPicButtonEx_Click);
				_pics.Add(_partsPicButtonEx);
				Controls.Add( _partsPicButtonEx );
				// lblParts
				_lblParts.BackColor = Color.Transparent;
				_lblParts.Font = TpsFont.Font13b;
				_lblParts.ForeColor = Color.Black;
				_lblParts.Text = _tpsRm.GetString( "OPTGAP_PARTHANDLING" );
				_lblParts.TextAlign = ContentAlignment.TopCenter;
				_lbls.Add (_lblParts);
				Controls.Add (_lblParts);
			}

			// _anyAppPicButtonEx
			if (_gapProcSettings.gui_dll != null && _gapProcSettings.gui_class != null)
			{
				if (_gapProcSettings.button_up_image != null)
				{
					_anyAppPicButtonEx.UpImage = _tpsRm.GetImage(_gapProcSettings.button_up_image);
				}
				if (_anyAppPicButtonEx.UpImage == null)
				{
					_anyAppPicButtonEx.UpImage = _tpsRm.GetImage(ANYAPP_UP_ICON);
				}
			
				if (_gapProcSettings.button_down_image != null)
				{
					_anyAppPicButtonEx.DownImage = _tpsRm.GetImage(_gapProcSettings.button_down_image);
				}
				if (_anyAppPicButtonEx.DownImage == null)
				{
					_anyAppPicButtonEx.DownImage = _tpsRm.GetImage(ANYAPP_DN_ICON);
				}

				_anyAppPicButtonEx.Width = _iconWidth;
				_anyAppPicButtonEx.Height = _iconWidth;
				
				_anyAppPicButtonEx.Click += new EventHandler(_anyAppPicButtonEx_Click);
				_pics.Add(_anyAppPicButtonEx);
				Controls.Add( _anyAppPicButtonEx );
				_lblAnyApp.Text = _gapProcSettings.app_name;
				_lblAnyApp.BackColor = Color.Transparent;
				_lblAnyApp.Font = TpsFont.Font13b;
				_lblAnyApp.ForeColor = Color.Black;
				_lblAnyApp.TextAlign = ContentAlignment.TopCenter;
				_lbls.Add (_lblAnyApp);
				Controls.Add (_lblAnyApp);
			}
			Image imageLogo = _tpsRm.GetImage ("GapDesktopLogo.gif");
			_logoPictureBox.Bounds = new Rectangle ((640-imageLogo.Width)/2, 50-imageLogo.Height/2, imageLogo.Width, imageLogo.Height);
			_logoPictureBox.Image = imageLogo; 
			Controls.Add (_logoPictureBox);

		}

		/// <summary>
		/// Every child view closes through here: it is disposed and _activeView is cleared, so
		/// activation calls stop reaching it.
		/// </summary>
		private void _ChildDialog_Closed (object sender, EventArgs e)
		{
			// set reference to child dialog as null to avoid calling Close (dialog is already closing)
			((TpsControl) sender).Dispose();
			sender = null;
			_activeView = null;
		}

		private void _setupPicButtonEx_Click(object sender, EventArgs e)
		{
			MenuControl setupMenu = new MenuControl(_taskName, _taskLinks, MenuDataType.Setup);
			setupMenu.Location = new Point (0,0);
			setupMenu.Size = new Size(base.Width, base.Height);
			setupMenu.MenuViewType = MenuDataType.Setup;
			setupMenu.FillList();
			setupMenu.Closed += new EventHandler (_ChildDialog_Closed);
			Controls.Add (setupMenu);
			setupMenu.Show();
			setupMenu.BringToFront();
			_activeView = setupMenu;
		}

		private void _productionPicButtonEx_Click(object sender, EventArgs e)
		{
			ProductionWindow productionWin = new ProductionWindow();
			productionWin.Init (_taskName);
			productionWin.Location = new Point (0,0);
			productionWin.Size = new Size(base.Width, base.Height);
			productionWin.Closed += new EventHandler (_ChildDialog_Closed);
			Controls.Add (productionWin);
			productionWin.Show();
			productionWin.BringToFront();
			_activeView = productionWin;
		}

		private void _servicePicButtonEx_Click(object sender, EventArgs e)
		{
			MenuControl serviceMenu = new MenuControl(_taskName, _taskLinks, MenuDataType.Service);
			serviceMenu.Location = new Point (0,0);
			serviceMenu.Size = new Size(base.Width, base.Height);
			serviceMenu.MenuViewType = MenuDataType.Service;
			serviceMenu.FillList();
			serviceMenu.Closed += new EventHandler (_ChildDialog_Closed);
			Controls.Add (serviceMenu);
			serviceMenu.Show();
			serviceMenu.BringToFront();
			_activeView = serviceMenu;
		}

		private void _partsPicButtonEx_Click(object sender, EventArgs e)
		{
			try
			{
				// The part handler is the only view given the host site. Any failure while
				// building or showing it is only logged, and no view becomes active.
				PartHandlerDialog partHandler = new PartHandlerDialog(_tpsSite, _taskName);
				partHandler.Size = new Size(base.Width, base.Height);
				partHandler.Location = new Point (0,0);
				partHandler.Closed += new EventHandler (_ChildDialog_Closed);
				Controls.Add (partHandler);
				partHandler.Show();
				partHandler.BringToFront();
				_activeView = partHandler;
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.DclConsole.WriteLine("[TaskMenu] Error: _picParts_Click failed with message '{0}'", ex.Message);
			}
		}

		private void _anyAppPicButtonEx_Click(object sender, EventArgs e)
		{
			bool retVal;
			try
			{
				// The class name is gui_namespace and gui_class joined by a dot, loaded from
				// gui_dll through the host site with no arguments.
				string fullClassName = _gapProcSettings.gui_namespace + '.' + _gapProcSettings.gui_class;
				object returnedControl;
				retVal = _tpsSite.LaunchView(_gapProcSettings.gui_dll, fullClassName, null, false, out returnedControl);
			}
			catch
			{
				retVal = false;
			}

			// A false result and an exception both end here, in an error box owned by the parent's
			// parent that names the configured application.
			if (!retVal)
			{
				GTPUMessageBox.Show(Parent.Parent, null, string.Format(
					_tpsRm.GetString("OPTGAP_UNABLETOSTARTAPP"), _gapProcSettings.app_name), 
					_tpsRm.GetString("OPTGAP_ERROR"), System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
				return;
			}
		}

		#region activation interfaces
		public void TaskMenuActivate()
		{
			// These four methods forward only when a child view is open and implements the
			// matching interface; otherwise they do nothing.
			if (_activeView as ITaskMenuActivation != null) 
			{
				((ITaskMenuActivation) _activeView).TaskMenuActivate();
			}
		}

		public void TaskMenuDeactivate()
		{
			if (_activeView as ITaskMenuActivation != null) 
			{
				((ITaskMenuActivation) _activeView).TaskMenuDeactivate();
			}
		}

		public void Activate()
		{
			if (_activeView as ITacActivation != null) 
			{
				((ITacActivation) _activeView).Activate();
			}
		}

		public void Deactivate()
		{
			if (_activeView as ITacActivation != null) 
			{
				((ITacActivation) _activeView).Deactivate();
			}
		}

		#endregion
    }
}
