/*
 * ProcListBasePanel shows a list of procedure names with OK and Cancel, and subclasses supply the
 * module and fill the list through FillList. Init stores the task name and the predefined module
 * and procedure, then calls the OnInit hook. OK is enabled only while a procedure is selected and
 * the module-and-procedure pair differs from the predefined pair. ProcListPanel puts the task's
 * editable modules that contain routines into a sorted combo box. It refills the procedure list
 * whenever the module changes, preselecting the predefined procedure when its module is shown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Tps.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Taf.Base;
using System.Drawing;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using ComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;
using Label = System.Windows.Forms.Label;

namespace DRAVEVIO.Robotics.Processes.Gap
{
  /// <summary>
  /// Base class for a control that displays lists of procedures in the task
  /// </summary>
  internal abstract class ProcListBasePanel : EditDeclarationChildControl
  {
    #region private members
    private TpsResourceManager _tpsRM; // resource-handling
    private ListView _listView;
    private Label _label;
    private Button _okBtn;
    private Button _cancelBtn;
    private string _taskName;
    private string _predefModule;
    private string _predefProc;
    /// <summary>
    /// Set by the list's selection handler, and null while nothing is selected.
    /// </summary>
    private string _selectedProc;    
    #endregion

    #region properties
    /// <summary>
    /// Name of selected module
    /// </summary>
    protected abstract string SelectedModule { get; }

    /// <summary>
    /// Name of selected procedure
    /// </summary>
    public virtual string SelectedProc
    {
      get
      {
        return SelectedProcName;
      }
    }

    /// <summary>
    /// Name of task
    /// </summary>
    protected string TaskName
    {
      get
      {
        return _taskName;
      }
    }

    /// <summary>
    /// Name of module pre-defined for controls that are opended with a defaults module-name specified
    /// </summary>
    protected string PredefinedModuleName
    {
      get
      {
        return _predefModule;
      }
    }
    /// <summary>
    /// Name of procedure that is pre-defined for controls that are opended with a defaults proc-name specified
    /// </summary>
    protected string PredefinedProcName
    {
      get
      {
        return _predefProc;
      }
    }
    /// <summary>
    /// Name of selected procedure
    /// </summary>
    protected string SelectedProcName
    {
      get
      {
        return _selectedProc;
      }
    }
    /// <summary>
    /// Resource handling
    /// </summary>
    protected TpsResourceManager ResourceManager
    {
      get
      {
        return _tpsRM;
      }
    }
    #endregion

    #region constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public ProcListBasePanel()
    {
      // Created before InitializeComponent, which reads the label and button texts from it.
      _tpsRM = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));
      InitializeComponent();
    }
    #endregion

    #region public methods

    /// <summary>
    /// Inits the child item
    /// </summary>
    public void Init(string taskName, string predefModule, string predefProc)
    {
      // The values are stored before OnInit so subclass code can read them through the protected
      // properties.
      _taskName = taskName;
      _predefModule = predefModule;
      _predefProc = predefProc;
      OnInit();
    }

    #endregion

    #region private methods
    /// <summary>
    /// The list starts at y=55, leaving room for the label at y=5 and a subclass control such as
    /// the module combo at y=25.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // _label
      // 
      _label = new Label();
      _label.Location = new System.Drawing.Point(5,5);
      _label.Size = new System.Drawing.Size(200,15);
      _label.Font = TpsFont.Font10b;
      _label.Text = _tpsRM.GetString("OPTGAP_SELECTPROC");

      _listView = new ListView();
      _listView.ForeColor = Color.Black;
      _listView.View = System.Windows.Forms.View.List;
      _listView.MultiSelect = false;
      _listView.Font = TpsFont.Font13;
      _listView.Size = new System.Drawing.Size(230, 167);
      _listView.Location = new System.Drawing.Point(0,55);
      _listView.ShowSelection = true;
      _listView.SelectedIndexChanged += new EventHandler(_listView_SelectedIndexChanged);

      _okBtn = new Button();
      _okBtn.Font = TpsFont.Font13;
      _okBtn.Size = new System.Drawing.Size(90, 30);
      _okBtn.Location = new System.Drawing.Point(15,220);
      _okBtn.Text = _tpsRM.GetString("COMMON_TXT_OK");
      _okBtn.Click += new EventHandler(_okBtn_Click);
      _okBtn.Enabled = false;

      _cancelBtn = new Button();
      _cancelBtn.Font = TpsFont.Font13;
      _cancelBtn.Size = new System.Drawing.Size(90, 30);
      _cancelBtn.Location = new System.Drawing.Point(120,220);
      _cancelBtn.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");
      _cancelBtn.Click += new EventHandler(_cancelBtn_Click);



      Controls.Add(_okBtn);
      Controls.Add(_cancelBtn);
      Controls.Add(_listView);
      Controls.Add(_label);

      OnResize(EventArgs.Empty);
      this.ResumeLayout();
    }

    #endregion

    #region protected methods
    /// <summary>
    /// Called whenever parent is changed.
    /// </summary>
    /// <param name="e">Event args.</param>
    protected override void OnParentChanged(EventArgs e)
    {
      base.OnParentChanged(e);
      // A new parent always starts with OK disabled until the list selection changes again.
      _okBtn.Enabled = false;
    }
    /// <summary>
    /// Layout handled at resize
    /// </summary>
    /// <param name="e">Event args</param>
    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);

      if(_okBtn != null)
      {
        // Same 43-pixel bottom strip as the module panel: 30-pixel buttons give verticalSpace 6
        // and Top = Height-37.
        int verticalSpace = (43 - _okBtn.Height) / 2;
        _okBtn.Top = Height - 43 + verticalSpace;
        _cancelBtn.Top = _okBtn.Top;
      }
    }

    /// <summary>
    /// Init
    /// </summary>
    protected virtual void OnInit()
    {
    }
    /// <summary>
    /// Fills the list with procedure names
    /// </summary>
    /// <param name="items">List with procedure names</param>
    protected virtual void FillList(List<string> items, int selectedIndex)
    {
      // OK stays disabled until the selection handler finds a valid choice.
      _okBtn.Enabled = false;
      _listView.SuspendLayout();

      _listView.Items.Clear();
      ListViewItem selectedItem = null;

      for (int i = 0; i < items.Count; i++)
      {
        ListViewItem newItem = new ListViewItem(items[i]);
        // The item object is kept rather than the index, because Sort below reorders the list.
        // selectedItem stays null when selectedIndex is -1 or out of range.
        if (selectedIndex == i)
        {
          selectedItem = newItem;
        }
        _listView.Items.Add(newItem);
      }
      _listView.ResumeLayout();
      _listView.EnsureVisible(0);
      _listView.Sort();
      // For example, items [Main, Alpha] with selectedIndex 0 sort to [Alpha, Main], and IndexOf
      // finds Main at 1.
      _listView.SelectedIndex = _listView.Items.IndexOf(selectedItem);
      if (_listView.SelectedItem != null)
      {
        _listView.EnsureVisible(_listView.SelectedIndex);
      }
    }

    /// <summary>
    /// Dispose all managed resources
    /// </summary>
    /// <param name="disposing">Parameter sent by framework</param>
    protected override void Dispose(bool disposing)
    {
      // Only the base disposal runs, guarded by IsDisposed. Exceptions are traced rather than
      // rethrown.
      try
      {
        if (!IsDisposed)
        {
          base.Dispose(disposing);
        }
      }
      catch(Exception ex)
      {
        ExceptionHelp.TraceHandledSystemExceptions(this, "Dispose", ex);
      }
    }

    #endregion

    #region event handling methods
    private void _okBtn_Click(object sender, EventArgs e)
    {
      try
        {
        // DialogResult is set before CloseMe so the owner can read which button closed the panel.
        DialogResult = DialogResult.OK;
        CloseMe();
        }
      catch (Exception ex)
        {
        ExceptionHelp.HandleException(this, "_okBtn_Click", ex);
        }
    }

    private void _cancelBtn_Click(object sender, EventArgs e)
    {
      try
        {
        DialogResult = DialogResult.Cancel;
        CloseMe();
        }
      catch (Exception ex)
        {
        ExceptionHelp.HandleException(this, "_cancelBtn_Click", ex);
        }
    }
    private void _listView_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (_listView.SelectedItem != null)
      {
        _selectedProc = _listView.SelectedItem.Text;
      }
      else
      {
        _selectedProc = null;
      }
      // For example, with predefined Mod1 and ProcA, picking ProcA while Mod1 is shown leaves OK
      // disabled. Picking ProcB, or any procedure under Mod2, enables it.
      _okBtn.Enabled = (_listView.SelectedItem != null) && (this.PredefinedModuleName != this.SelectedModule || _listView.SelectedItem.Text != this.PredefinedProcName);
    }
    #endregion
  }

  /// <summary>
  /// Control to select a procedure from one of all modules in a task
  /// </summary>
  internal class ProcListPanel : ProcListBasePanel
  {
    #region private members
    /// <summary>
    /// The task's full module list from InitCombo, used to map the combo's chosen name back to its
    /// ModuleInfo.
    /// </summary>
    private ModuleInfo[] _modules;
    private ComboBox _modulesComboBox;
    #endregion

    #region constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public ProcListPanel()
    {
      InitializeComponent();
    }
    #endregion

    #region properties
    /// <summary>
    /// Name of the selected module
    /// </summary>
    protected override string SelectedModule
    {
      get
      {
        return _modulesComboBox.SelectedItem as string;
      }
    }
    #endregion

    #region protected methods
    /// <summary>
    /// Events are off during InitCombo so filling the combo does not refill the list repeatedly.
    /// The handler is then called once directly for the module finally chosen.
    /// </summary>
    protected override void OnInit()
    {
      base.OnInit();
      IsEventEnabled = false;
      InitCombo();
      IsEventEnabled = true;
      _comboModules_SelectedIndexChanged(_modulesComboBox, EventArgs.Empty);
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (!IsDisposed)
        {
          base.Dispose(disposing);
        }
      }
      catch(Exception ex)
      {
        ExceptionHelp.TraceHandledSystemExceptions(this, "Dispose", ex);
      }
    }

    #endregion

    #region private methods
    /// <summary>
    /// Lists editable, non-system modules that have at least one routine, then selects the
    /// predefined module. When that module is not listed, it selects the first entry, and it throws
    /// NoModulesFoundException when the combo is empty.
    /// </summary>
    private void InitCombo()
    {
      _modulesComboBox.Items.Clear();
      TaskInfo taskInfo = new TaskInfo(TaskName);
      using(Task task = new Task(taskInfo))
      {
        _modules = task.Modules;
        foreach(ModuleInfo modInfo in _modules)
        {
          // Each module is opened only to count its routines, and is disposed right after.
          using(Module mod = new Module(modInfo))
          {
            if(mod.Routines.Length > 0 &&								// at least one procedure in module AND
							modInfo.Type != ModuleType.SystemModule&&		// not a system module AND
 modInfo.IsReadOnly == false && modInfo.IsViewOnly == false && modInfo.IsEncoded == false && modInfo.IsNoStepIn == false && modInfo.IsNoView == false)
            {
              _modulesComboBox.Items.Add(modInfo.Name);
            }
          }
        }
      }
      // When the predefined name is not among the entries, SelectedItem stays null and the
      // fallback below applies.
      _modulesComboBox.SelectedItem = PredefinedModuleName;
      if(this._modulesComboBox.SelectedItem == null)
      {
        if(_modulesComboBox.Items.Count > 0)
        {
          _modulesComboBox.SelectedIndex = 0;
        }
        else
        {
        throw new NoModulesFoundException(ResourceManager.GetString("OPTGAP_NOMODFOUND"));
        }
      }
    }

    private void InitializeComponent()
    {
      // 
      // _modulesCombo
      // 
      _modulesComboBox = new ComboBox();
      _modulesComboBox.Location = new System.Drawing.Point(5, 25);
      _modulesComboBox.Size = new System.Drawing.Size(220,25);
      _modulesComboBox.Sorted = true;
      _modulesComboBox.SelectedIndexChanged += new EventHandler(_comboModules_SelectedIndexChanged);
      this.Controls.Add(_modulesComboBox);
    }
    #endregion

    #region event handling methods
    /// <summary>
    /// Collects the chosen module's routine names in declaration order and hands them to FillList.
    /// </summary>
    private void _comboModules_SelectedIndexChanged(object sender, EventArgs e)
    {
      // OnInit turns events off during InitCombo and calls this handler itself afterwards.
      if (!IsEventEnabled)
      {
        return;
      }
      List<string> procedures = new List<string>();
      int selectedIndex = -1;

      ModuleInfo selectedModule = null;
      string selectedModuleName = _modulesComboBox.SelectedItem.ToString();
      if (selectedModuleName != null)
      {
        // Name match is exact; when no module matches, an empty list is shown.
        foreach(ModuleInfo modInfo in _modules)
        {
          if(modInfo.Name == selectedModuleName)
          {
            selectedModule = modInfo;
            break;
          }
        }
      }

      if(selectedModule != null)
      {
        using(Module mod = new Module(selectedModule))
        {
          foreach(RoutineInfo routineInfo in mod.Routines)
          {
            // The index is recorded before the name is added, so it equals the name's position.
            // For example, routines [Main, ProcA] with predefined ProcA give selectedIndex 1.
            if(selectedModule.Name == PredefinedModuleName && routineInfo.Name == PredefinedProcName)
            {
              selectedIndex = procedures.Count;
            }
            procedures.Add(routineInfo.Name);
          }
        }
      }
      // selectedIndex stays -1 when the predefined procedure is not in this module, so nothing is
      // preselected.
      FillList(procedures, selectedIndex);
    }
    #endregion
  }
}
