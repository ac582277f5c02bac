/*
 * Child dialog listing every normal RAPID task as a checkable item named after the task. The
 * panel's own task is checked and disabled. SelectedTaskNames returns the names of the checked
 * items, and when set it checks the given names plus, in every case, the own task. Init disables
 * OK, and any item activation enables it again. OK and Cancel set DialogResult and call CloseMe.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    class TaskListPanel : EditDeclarationChildControl
    {
        private TpsResourceManager _tpsRM;
        private string _taskName;
        private ListView _listView;
        private ColumnHeader _columnHeaderDescr;
        private Button _okBtn;
        private Button _cancelBtn;

        public TaskListPanel(string taskName)
        {
            _taskName = taskName;
            _tpsRM = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));
            InitializeComponent();
            InitListView(taskName);
        }

        public string[] SelectedTaskNames
        {
            get
            {
                List<string> tasks = new List<string>();
                foreach (ListViewItem item in _listView.Items)
                {
                    if (item.Checked)
                    {
                        // Names come back in list order, and because it is always checked, the own
                        // task is included.
                        tasks.Add(item.Text);
                    }
                }
                return tasks.ToArray();
            }
            set
            {
                // Matching is exact, case-sensitive string equality. Names not present in the list
                // are ignored, and a null array makes the List constructor throw.
                List<string> selTasks = new List<string>(value);
                foreach (ListViewItem item in _listView.Items)
                {
                    item.Checked = selTasks.Contains(item.Text) || _taskName == item.Text; // checking the own task name is ALWAYS selected
                }
            }
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);

            // As in StationListPanel, the base constructor's resize can run before the buttons
            // exist, and the buttons are centered in the bottom 43 pixels.
            if (_okBtn != null)
            {
                int y = (43 - _okBtn.Height) / 2;
                _okBtn.Top = Height - 43 + y;
                _cancelBtn.Top = _okBtn.Top;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // A repeated Dispose call does nothing. Failures are passed to
                // ExceptionHelp.GenerateException.
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_listView != null) { _listView.Dispose(); _listView = null; }
                        if (_columnHeaderDescr != null) { _columnHeaderDescr = null; }
                        if (_okBtn != null) { _okBtn.Dispose(); _okBtn = null; }
                        if (_cancelBtn != null) { _cancelBtn.Dispose(); _cancelBtn = null; }

                        foreach (Control c in Controls)
                        {
                            if (c != null) c.Dispose();
                        }
                    }

                    base.Dispose(disposing);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

        public void Init()
        {
            // Call this after construction so that OK stays disabled until an item is activated.
            _okBtn.Enabled = false;
        }

        private void InitListView(string taskName)
        {
            // Rapid and each Task wrapper are disposed in finally blocks, even when reading a task
            // throws.
            Rapid rapid = new Rapid();
            try
            {
                foreach (TaskInfo ti in rapid.Tasks)
                {
                    Task task = new Task(ti);
                    try
                    {
                        // Tasks of any type other than Normal are left out of the list.
                        if (task.Type == TaskType.Normal)
                        {
                            ListViewItem item = new ListViewItem(task.Name);

                            _listView.Items.Add(item);
                            if (task.Name != taskName) item.Checked = false;
                            else
                            {
                                item.Checked = true;
                                // Disabling the own task's item keeps the user from unchecking it.
                                item.Enabled = false;
                            }
                        }
                    }
                    finally
                    {
                        if (task != null) task.Dispose();
                    }
                }
            }
            finally
            {
                if (rapid != null) rapid.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            _listView = new ListView();
            _listView.ForeColor = System.Drawing.Color.Black;
            _listView.View = System.Windows.Forms.View.Details;
            _listView.CheckBoxes = true;
            _listView.MultiSelect = true;
            _listView.Font = TpsFont.Font13;
            _listView.Bounds = new System.Drawing.Rectangle(0, 0, 230, 222);
            _listView.ShowSelection = false;
            _listView.ItemActivate += new System.EventHandler(_listView_ItemActivate);
            _columnHeaderDescr = new ColumnHeader();
            _columnHeaderDescr.Width = _listView.Width;
            _columnHeaderDescr.Text = _tpsRM.GetString("OPTGAP_TASKSSIMEXEC");
            _listView.Columns.Add(_columnHeaderDescr);

            _okBtn = new Button();
            _okBtn.Font = TpsFont.Font13;
            _okBtn.Bounds = new System.Drawing.Rectangle(15, 225, 90, 30);
            _okBtn.Text = _tpsRM.GetString("COMMON_TXT_OK");
            _okBtn.Click += new System.EventHandler(_okBtn_Click);

            _cancelBtn = new Button();
            _cancelBtn.Font = TpsFont.Font13;
            _cancelBtn.Bounds = new System.Drawing.Rectangle(120, 225, 90, 30);
            _cancelBtn.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");
            _cancelBtn.Click += new System.EventHandler(_cancelBtn_Click);

            Controls.Add(_okBtn);
            Controls.Add(_cancelBtn);
            Controls.Add(_listView);

            OnResize(System.EventArgs.Empty);
            this.ResumeLayout();
        }

        private void _listView_ItemActivate(object sender, System.EventArgs e)
        {
            // Unlike the station list, there is no check here that a box is still checked; any
            // activation enables OK.
            _okBtn.Enabled = true;
        }

        private void _cancelBtn_Click(object sender, System.EventArgs e)
        {
            try
            {
                DialogResult = DialogResult.Cancel;
                CloseMe();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_cancelBtn_Click", ex);
            }
        }

        private void _okBtn_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The caller reads SelectedTaskNames after Closed, and checks DialogResult to tell
                // OK from Cancel.
                DialogResult = DialogResult.OK;
                CloseMe();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_okBtn_Click", ex);
            }
        }
    }
}
