/*
 * Shows the procedures of one RAPID module so the user can pick one. It starts with the predefined
 * module and switches to any .mod, .sys or other file chosen through a file dialog. UpdateProcList
 * keeps the module path in RAPID form for the label and SelectedProc, converts it to controller
 * form for parsing, and hands the procedure names to the base list. SelectedProc joins module path
 * and procedure with '@'.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Dcl.FileSystem;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Resources;
using System.Windows.Forms;

using Dcl = DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Processes.Gap
{
	internal class DynamicProcListPanel : ProcListBasePanel
	{

		private GTPUOpenFileDialog _openFileDialog;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _browseButton;
		private TpsLabel _moduleLabel;
		private string _moduleFileNameRapidFilePath = String.Empty;


		public DynamicProcListPanel()
			: base()
		{
			InitializeComponent();
		}

		public override string SelectedProc
		{
			get
			{
				return (_moduleFileNameRapidFilePath + '@' + base.SelectedProc);
			}
		}

		protected override string SelectedModule
		{
			get
			{
				return _moduleFileNameRapidFilePath;
			}
		}

		protected override void OnInit()
		{
			base.OnInit();
			// Loads the predefined module at start; true marks its name as already in RAPID path
			// form.
			UpdateProcList(PredefinedModuleName, true);
		}

		protected override void Dispose(bool disposing)
		{

			try
			{
				if (!this.IsDisposed)
				{
					if (disposing)
					{
						if (_moduleLabel != null)
						{
							_moduleLabel.Dispose();
							_moduleLabel = null;
						}
						if (_openFileDialog != null)
						{
							_openFileDialog.Dispose();
							_openFileDialog = null;
						}

					}
				}
				// Called even when IsDisposed is already true, since it sits outside the check
				// above.
				base.Dispose(disposing);
			}
			catch (Exception ex)
			{
				Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "Dispose", ex);
			}
		}


		
		
		private void UpdateProcList(string moduleFileName, bool rapidFilePath)
		{
			try
			{

				// The flag tells which form moduleFileName arrives in, so that both forms end up
				// available: the RAPID form in the field and label, and the controller form in
				// moduleFileName for the parser.
				if (rapidFilePath)
				{
					_moduleFileNameRapidFilePath = moduleFileName;
				}
				else
				{
					_moduleFileNameRapidFilePath = FileUtilities.Instance.ConvertControllerFilePathToRapidFilePath(moduleFileName);
				}

				_moduleLabel.Text = _moduleFileNameRapidFilePath;


				if (rapidFilePath)
				{
					moduleFileName = FileUtilities.Instance.ConvertRapidFilePathToControllerFilePath(_moduleFileNameRapidFilePath);
				}

				List<string> procNames;
				using (ProcedureParser procedureParser = ProcedureParser.CreateInstance())
				{
					procNames = procedureParser.GetProcedureNames(moduleFileName, false);
				}

				/* Highlight the predefined procedure if one is found
				 */
				int selectedIndex = -1;
				// The predefined procedure is preselected only while the predefined module is
				// shown; otherwise selectedIndex stays -1.
				if (PredefinedModuleName == _moduleFileNameRapidFilePath)
				{
					for (int index = 0; index < procNames.Count; index++)
					{
						if (PredefinedProcName == procNames[index])
						{
							selectedIndex = index;
							break;
						}
					}
				}

				base.FillList(procNames, selectedIndex);

			}
			catch (Exception ex)
			{
				// A failed conversion or parse is only traced, so the list keeps its previous
				// contents, while the field and label may already show the new path.
				Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "UpdateProcList", ex);
			}
		}

		private void InitializeComponent()
		{
			this._browseButton = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			this._moduleLabel = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
			this._openFileDialog = new DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUOpenFileDialog();
			// 
			// _browseButton
			// 
			this._browseButton.Bounds = new System.Drawing.Rectangle(175, 25, 45, 25);
			this._browseButton.Text = "...";
			this._browseButton.Click += new EventHandler(_browseButton_Click);
			// 
			// _moduleLabel
			// 
			this._moduleLabel.Bounds = new System.Drawing.Rectangle(5, 25, 170, 25);
			// 
			// _openFileDialog
			// 
			this._openFileDialog.Filter = GetFileFilter();
			this._openFileDialog.FilterIndex = 0;
			this._openFileDialog.Closed += new EventHandler(_openFileDialog_Closed);
			this._openFileDialog.Height -= 40;

			// DynamicProcListPanel
			this.Controls.Add(_browseButton);
			this.Controls.Add(_moduleLabel);
		}

		private string GetFileFilter()
		{
			// Three filter entries (module files, system module files and all files), each with a
			// localized caption.
			return String.Format("{0} (*.mod)|*.mod|{1} (*.sys)|*.sys|{2} (*.*)|*.*",
				ResourceManager.GetString("COMMON_TXT_MODULES"), 
				ResourceManager.GetString("COMMON_TXT_SYSMODULES"), 
				ResourceManager.GetString("COMMON_TXT_ALLFILES"));
		}

		private void _browseButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				_openFileDialog.ShowMe(this.Parent);
			}
			catch (Exception ex)
			{
				Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_browseButton_Click", ex);
			}
		}

		private void _openFileDialog_Closed(object sender, System.EventArgs e)
		{
			// Only an OK close reloads; the dialog returns a controller path, hence false.
			if (_openFileDialog.DialogResult == DialogResult.OK)
			{
				UpdateProcList(_openFileDialog.FileName, false);
			}
		}

	}
}
