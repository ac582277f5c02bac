/*
 * Shows a checkbox list of a task's editable modules so the user can choose where a declaration
 * goes, or type a new module name on an alpha pad. The constructor fills the list from the task,
 * skipping system, read-only, view-only, encoded, no-step-in and no-view modules, and tags each
 * item false. Setting SelectedModule, or accepting a name on the alpha pad, runs UpdateList.
 * UpdateList drops any earlier new-module entry (tagged true) and unchecks the rest. It then
 * checks and selects the matching item, adding a new item tagged true when no listed module
 * matches. Before the pad may close with OK, a typed name is checked against every task in
 * TaskNames. OK and Cancel set DialogResult and close the panel.
 */
using System;
using System.Text;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using Label = System.Windows.Forms.Label;

namespace DRAVEVIO.Robotics.Processes.Gap
{
  /// <summary>
  /// This control displays the list of the modules where the selected declaration can be inserted.
  /// </summary>
  internal class ModuleListPanel : EditDeclarationChildControl
  {
    #region private members
    private TpsResourceManager _tpsRM; // resource-handling
    private AlphaPad _alphaPad;  // alphapad for entering new module name
    /// <summary>
    /// When null, the alpha pad's closing handler skips all name validation.
    /// </summary>
    private string[] _taskNames; // names of tasks
    /// <summary>
    /// Also prefills the alpha pad text each time New is pressed.
    /// </summary>
    private string _defaultModuleName = string.Empty; // the module to be selected (or the new module to be filled in in the alpha pad)
    private ListView _listView;
    private ColumnHeader _columnHeaderDescr;
    private Button _okBtn;
    private Button _cancelBtn;
    private Button _newBtn;
    private Label _lblDelimiter;
    private Label _lblInstr;
    #endregion

    #region constructor

    /// <summary>
    /// Constructor
    /// </summary>
    public ModuleListPanel(string taskName)
    {
      // Created before InitializeComponent, which reads the column, label and button texts from
      // it.
      _tpsRM = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));
      InitializeComponent();
      // Must follow InitializeComponent, because it fills the _listView created there.
      InitListView(taskName);
    }

    #endregion

    #region properties
    /// <summary>
    /// Set the names of the tasks that the module are to be used in, so it is verified that it is not a used name or a reserved word.
    /// </summary>
    public string[] TaskNames
    {
      set
      {
        _taskNames = value;
      }
    }

    /// <summary>
    /// The selected module
    /// </summary>
    public string SelectedModule
    {
      get
      {
        // The selected item is the one UpdateList or InitListView selected, or the one the user
        // picked afterwards.
        return _listView.SelectedItem.Text;
      }
      set
      {
        // Kept so a later New click starts the alpha pad with this name.
        _defaultModuleName = value;    
        // Checks the matching module, or adds the name as a new entry when no listed module
        // matches it.
        UpdateList(_defaultModuleName);
      }
    }

    /// <summary>
    /// True if the added module is a new module, False if it is an existing module.
    /// </summary>
    public bool NewModule 
    {
      get
      {
      // Tag is false for modules read from the task and true for the entry UpdateList adds, so the
      // cast tells whether the selection is a new module.
      return (bool)this._listView.SelectedItem.Tag;
      }
    }
    #endregion

    #region event handling

    /// <summary>
    /// Subscribers are attached to the alpha pad's Closing event once, when _newBtn_Click creates
    /// the pad. They are attached before this panel's own handler, so they run first and can cancel
    /// the close before validation runs.
    /// </summary>
    private CancelEventHandler _alphaPadClosing;
    public event CancelEventHandler AlphaPadClosing
    {
      add
      {
        _alphaPadClosing += value;
      }
      remove
      {
        _alphaPadClosing -= value;
      }
    }
    #endregion

    #region protected methods
    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);

      // Layout is skipped while the buttons have not been created yet.
      if(_okBtn != null)
      {
        // Centres the buttons in a 43-pixel bottom strip: with 30-pixel buttons, verticalSpace =
        // (43-30)/2 = 6, so OK sits at Height-37 and the 1-pixel delimiter sits at Height-44. The
        // instruction label and the New button go one 43-pixel row higher, at Height-80.
        int verticalSpace = (43 - _okBtn.Height) / 2;
        _okBtn.Top = Height - 43 + verticalSpace;
        _cancelBtn.Top = _okBtn.Top;
        _lblDelimiter.Top = _okBtn.Top  - verticalSpace - 1;
        _lblInstr.Top = _okBtn.Top - 43;
        _newBtn.Top = _lblInstr.Top;
      }
    }
    #endregion

    #region public methods

    /// <summary>
    /// Dispose all managed resources
    /// </summary>
    /// <param name="disposing">Parameter sent by framework</param>
    protected override void Dispose(bool disposing)
    {
      // Each child field is disposed and set to null. The column header is only set to null, and
      // any control still in Controls is disposed afterwards. Any exception is passed to
      // ExceptionHelp.GenerateException.
      try
        {
        if (!IsDisposed)
          {
          if (disposing)
            {
            // free managed resources
            if (_listView != null)
              {
              _listView.Dispose();
              _listView = null;
              }

            if (_columnHeaderDescr != null)
              {
              _columnHeaderDescr = null;
              }

            if(_lblDelimiter != null)
            {
              _lblDelimiter.Dispose();
              _lblDelimiter = null;
            }

            if(_lblInstr != null)
            {
              _lblInstr.Dispose();
              _lblInstr = null;
            }

            if (_okBtn != null)
            {
              _okBtn.Dispose();
              _okBtn = null;
            }

            if (_cancelBtn != null)
            {
              _cancelBtn.Dispose();
              _cancelBtn = null;
            }

            if (_newBtn != null)
            {
              _newBtn.Dispose();
              _newBtn = null;
            }

            if (_alphaPad != null)
            {
              _alphaPad.Dispose();
              _alphaPad = null;
            }
            // call Dispose on controls yourself, because AutoDispose is removed. 

            foreach (Control child in Controls)
              {
              if (child != null)
                {
                child.Dispose();
                }
              }
            }
          // Runs only while the control is not yet disposed, so a repeated Dispose call does
          // nothing.
          base.Dispose(disposing);
          }
        }
      catch (System.Exception ex)
        {
        ExceptionHelp.GenerateException(this, "Dispose", ex);
        }
    }
    /// <summary>
    /// Inits the child item
    /// </summary>
    public void Init()
    {
      // OK becomes enabled only after a name is accepted on the alpha pad, or after the user
      // activates an item that is already checked.
      _okBtn.Enabled = false;
    }
    #endregion

    #region private methods
    private void InitListView(string taskName)
    {
      TaskInfo taskInfo = new TaskInfo(taskName);
      // The task handle is disposed as soon as its module list has been read.
      using(Task task = new Task(taskInfo))
      {

        _listView.SuspendLayout();
        _listView.Items.Clear();		
        foreach(ModuleInfo modInfo in task.Modules)
        {
          // skip system modules
          if(modInfo.Type != ModuleType.SystemModule && !modInfo.IsReadOnly && 
						 !modInfo.IsViewOnly && !modInfo.IsEncoded && !modInfo.IsNoStepIn && !modInfo.IsNoView)
          {
            ListViewItem newItem = new ListViewItem(modInfo.Name);
            newItem.Tag = false;
            _listView.Items.Add(newItem);
            if(newItem.Checked)
            {
              _listView.SelectedIndex = _listView.Items.IndexOf(newItem);
            }
          }
        }
        _listView.ResumeLayout();
        _listView.EnsureVisible(0);
        // Scrolls to the top first, then to the selected item.
        _listView.EnsureVisible(_listView.SelectedIndex);
      }
    }

    /// <summary>
    /// Checks identifier syntax first and then clashes with contextTask's modules. On the first
    /// failure it shows an error box and returns false, so the caller keeps the alpha pad open.
    /// </summary>
    private bool IsValidName(string moduleName, DRAVEVIO.Robotics.Dcl.Rapid.Task contextTask)
    {
      try
      {
        ValidIdentifierResult validResult = RapidUtilities.Instance.IsValidRapidIdentifier(moduleName);
        if (validResult != ValidIdentifierResult.OK)
        {
          // A result code other than the four handled below leaves errorStr empty, and only the
          // general message is shown.
          TpsResourceManager tpsRm = new TpsResourceManager();
          string errorStr = String.Empty;

          switch (validResult)
          {
            case ValidIdentifierResult.Empty:
              errorStr = tpsRm.GetString("VIEWRCO_TXT_ERRMODNAME_EMPTY");
              break;

            case ValidIdentifierResult.InvalidChar:
              errorStr = tpsRm.GetString("VIEWRCO_TXT_ERRMODNAME_INVALIDCHAR");
              break;

            case ValidIdentifierResult.TooManyChars:
              errorStr = tpsRm.GetString("VIEWRCO_TXT_ERRMODNAME_TOLONG");
              break;

            case ValidIdentifierResult.ReservedWord:
              errorStr = tpsRm.GetString("VIEWRDA_TXT_RESERVEDWORD");
              break;
          }

          // The message box is owned by the control six parents up, so this panel must be nested
          // at least that deep.
          GTPUMessageBox.Show(Parent.Parent.Parent.Parent.Parent.Parent, null, String.Format(tpsRm.GetString("VIEWRCO_TXT_ERRMODNAME"), moduleName) + "\n\n" + errorStr, tpsRm.GetString("VIEWRCO_TXT_ERRMODCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
          return false;
        }
        // With a null contextTask, only the syntax check applies.
        if (contextTask != null)
        {
          TpsResourceManager tpsRm = new TpsResourceManager();
          foreach (ModuleInfo mInfo in contextTask.Modules)
          {
            // Module names are compared ignoring case, as RAPID identifiers are. A clash with a
            // program module names the task, and a clash with any other module type does not.
            if (string.Compare(mInfo.Name, moduleName, true) == 0)
            {
              string msg;
              if (mInfo.Type == ModuleType.ProgramModule)
                msg = String.Format(tpsRm.GetString("VIEWRDA_TXT_ADDPRGMODULE_EXIST"), moduleName, contextTask.Info.Name);
              else
                msg = String.Format(tpsRm.GetString("VIEWRDA_TXT_ADDSYSMODULE_EXIST"), moduleName);
              GTPUMessageBox.Show(Parent.Parent.Parent.Parent.Parent.Parent, null, msg, tpsRm.GetString("VIEWCAL_TXT_GTPUERROR"), MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxButtons.OK);
              return false;
            }
          }
        }
      }
      catch (GeneralException ex)
      {
        // A name that raised an exception during checking is reported and then rejected.
        ExceptionHelp.ReThrowException("TpsCtrlAddModule/TpsCtrlAddModule.cs", "IsValidName", ex);
        return false;
      }
      catch (System.Exception ex)
      {
        ExceptionHelp.GenerateException("TpsCtrlAddModule/TpsCtrlAddModule.cs", "IsValidName", ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Sorts first, strips the previous new-module entry, then checks and selects newModule.
    /// newModule is found among the list items or added as a new entry tagged true.
    /// </summary>
    private void UpdateList(string newModule)
    {
      _listView.SuspendLayout();
      _listView.Sort();
      // uncheck all and remove new module
      ListViewItem newModuleItem = null;
      for(int i=0; i<_listView.Items.Count; i++)
      {
        ListViewItem item = _listView.Items[i];
        if(item.Tag != null && (bool)item.Tag)
        {
          // Stepping i back keeps the loop on the item that moved into the removed slot. For
          // example, removing index 2 of 5 moves the old index 3 to 2, and i-- then i++ visits 2
          // again.
          _listView.Items.RemoveAt(i);
          i--;
        }
        else
        {
				item.Checked = false;
          // The match is exact and case-sensitive, unlike the case-insensitive clash check in
          // IsValidName.
          if(!String.IsNullOrEmpty(newModule) && item.Text == newModule)
            newModuleItem = item;
        }
      }

      // For example, "MyMod" not among the listed modules is appended at the end with Tag true, so
      // NewModule later returns true for it.
      if(!String.IsNullOrEmpty(newModule) && newModuleItem == null)
      {
        newModuleItem = new ListViewItem(newModule);
        newModuleItem.Tag = true;
        _listView.Items.Add(newModuleItem);
      }   
     
      // Without a name or a match, the first item is selected but nothing is checked.
      if(newModuleItem != null)
      {
        _listView.SelectedIndex = _listView.Items.IndexOf(newModuleItem);
        newModuleItem.Checked = true;
      }
      else
      if(_listView.Items.Count > 0)
        _listView.SelectedIndex = 0;

      _listView.ResumeLayout();
      _listView.EnsureVisible(0);
      _listView.EnsureVisible(_listView.SelectedIndex);
    }

    /// <summary>
    /// Builds a fixed 230-pixel-wide layout; the closing OnResize call then moves the bottom
    /// controls to fit the current height.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // _listView
      // 
      _listView = new ListView();
      _listView.ForeColor = Color.Black;
      _listView.View = System.Windows.Forms.View.Details;
			_listView.CheckBoxes = true;
      _listView.MultiSelect = false;
      _listView.Font = TpsFont.Font13;
      _listView.Bounds = new Rectangle(0, 0, 230, 179);
      _listView.ShowSelection = false;
			_listView.ItemActivate += new EventHandler(_listview_ItemActivate);
      
      _columnHeaderDescr = new ColumnHeader();
      _columnHeaderDescr.Width = _listView.Width;
      _columnHeaderDescr.Text = _tpsRM.GetString("OPTGAP_CMNHDR_SELECTDECLMOD");
      _listView.Columns.Add(_columnHeaderDescr);

      _lblInstr = new Label();
      _lblInstr.Text = _tpsRM.GetString("OPTGAP_CREATENEWMODULE");
      _lblInstr.Bounds = new Rectangle(15, 176, 90, 32);
      _lblInstr.Font = TpsFont.CaptionFont;
      _lblInstr.ForeColor = Color.Blue;

      _newBtn = new Button();
      _newBtn.Font = TpsFont.Font13;
      _newBtn.Bounds = new Rectangle(120, 178, 90, 30);
      _newBtn.Text = _tpsRM.GetString("OPTGAP_BTNTXT_NEW");
      _newBtn.Click += new EventHandler(_newBtn_Click);

      _lblDelimiter = new Label();
      _lblDelimiter.Bounds = new Rectangle(0, 215, 230, 1);
      _lblDelimiter.BackColor = Color.Black;

      _okBtn = new Button();
      _okBtn.Font = TpsFont.Font13;
      _okBtn.Bounds = new Rectangle(15, 221, 90, 30);
      _okBtn.Text = _tpsRM.GetString("COMMON_TXT_OK");
      _okBtn.Click += new EventHandler(_okBtn_Click);

      _cancelBtn = new Button();
      _cancelBtn.Font = TpsFont.Font13;
      _cancelBtn.Bounds = new Rectangle(120, 221, 90, 30);
      _cancelBtn.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");
      _cancelBtn.Click += new EventHandler(_cancelBtn_Click);



      Controls.Add(_okBtn);
      Controls.Add(_cancelBtn);
      Controls.Add(_newBtn);
      Controls.Add(_lblDelimiter);
      Controls.Add(_lblInstr);
      Controls.Add(_listView);

      OnResize(EventArgs.Empty);
      this.ResumeLayout();
    }

    #endregion

    #region event handling methods
    private void _cancelBtn_Click(object sender, EventArgs e)
    {
      try
        {
        // DialogResult is set before CloseMe so the owner can read which button closed the panel.
        DialogResult = DialogResult.Cancel;
        CloseMe();
        }
      catch (Exception ex)
        {
        ExceptionHelp.HandleException(this, "_cancelBtn_Click", ex);
        }
    }

    private void _okBtn_Click(object sender, EventArgs e)
    {
      try
        {
        DialogResult = DialogResult.OK;
        CloseMe();
        }
      catch (Exception ex)
        {
        ExceptionHelp.HandleException(this, "_okBtn_Click", ex);
        }
    }

    private void _newBtn_Click(object sender, EventArgs e)
    {
      // The pad is created once and reused, so its handlers are never attached twice.
      if(_alphaPad == null)
      {
        _alphaPad = new AlphaPad();
        _alphaPad.Closing += _alphaPadClosing;
        _alphaPad.Closing += new CancelEventHandler(_alphaPad_Closing);
        _alphaPad.Closed += new EventHandler(_alphaPad_Closed);
      }
      _alphaPad.SelectedText = _defaultModuleName;
      // Shown over the same six-level ancestor that owns the error boxes.
      _alphaPad.ShowMe(Parent.Parent.Parent.Parent.Parent.Parent);      
    }

    /// <summary>
    /// Keeps the alpha pad open, by setting Cancel, while the typed name fails validation against
    /// any task in TaskNames.
    /// </summary>
    private void _alphaPad_Closing(object sender, CancelEventArgs ce)
    {
      try
      {
        // An AlphaPadClosing subscriber that already cancelled the close skips the validation
        // below.
        if(ce.Cancel == true)
          return;
        // Only an OK close is validated; cancelling the pad always closes it.
        if(_alphaPad.DialogResult == DialogResult.OK && _taskNames != null)
        {
          // check new name for all tasks
          for(int i=0; i<_taskNames.Length; i++)
          {
            TaskInfo taskInfo = new TaskInfo(_taskNames[i]);
            using(Task task = new Task(taskInfo))
            {
              string moduleName = _alphaPad.SelectedText.Trim();
              // The first task that rejects the name stops the loop, so at most one error box
              // appears per attempt.
              if(!IsValidName(moduleName, task))
              {
                ce.Cancel = true;
                break;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // A name that could not be checked is not accepted.
        ce.Cancel = true;
        ExceptionHelp.HandleException(this, "_alphaPad_Closing", ex);
      }
    }
    /// <summary>
    /// Runs only after a close that no Closing handler cancelled. An OK result puts the trimmed
    /// name into the list as the checked selection.
    /// </summary>
    private void _alphaPad_Closed(object sender, EventArgs e)
    {
      if(_alphaPad.DialogResult == DialogResult.OK)
      {
        UpdateList(_alphaPad.SelectedText.Trim());
        _okBtn.Enabled = true;
      }
    }

		/// <summary>
		/// Activating an unchecked item only checks it; activating an item that is already checked
		/// enables OK.
		/// </summary>
		private void _listview_ItemActivate(object sender, EventArgs e)
		{
			if(_listView.SelectedItem.Checked)
			{
				_okBtn.Enabled = true;
			}
			else
			{
				_listView.SelectedItem.Checked = true;
			}
		}
		#endregion
  }

}
