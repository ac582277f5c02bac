/*
 * Child dialog for choosing stations. It lists stations 1 to 8 that TaskMenus reports as available
 * for the task, as checkable items with the station number in Tag. SelectedStations converts the
 * checked items to and from a byte mask through Utilities.GetStationMask. Init disables OK, which
 * is re-enabled when an item activation leaves at least one box checked. OK and Cancel set
 * DialogResult and call CloseMe.
 */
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
    class StationListPanel : EditDeclarationChildControl
    {
        private TpsResourceManager _tpsRM;
        private ListView _listView;
        private ColumnHeader _columnHeaderDescr;
        private Button _okBtn;
        private Button _cancelBtn;

        public StationListPanel(string taskName)
        {
            _tpsRM = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));
            InitializeComponent();
            InitListView(taskName);
        }

        public byte SelectedStations
        {
            get
            {
                byte tmpByte = 0;

                // ORs together the mask of every checked station. For example, stations 1 and 3
                // checked give GetStationMask(1) | GetStationMask(3). No checked items, or an
                // empty list, gives 0.
                for (int i = _listView.Items.Count - 1; i >= 0; i--)
                {
                    if (_listView.Items[i].Checked)
                    {
                        tmpByte |= Utilities.GetStationMask(int.Parse(_listView.Items[i].Tag.ToString()));
                    }
                }
                return tmpByte;
            }
            set
            {
                for (int i = 0; i < _listView.Items.Count; i++)
                {
                    // Items whose station mask is not fully contained in value are unchecked, so a
                    // value of 0 clears every box.
                    _listView.Items[i].Checked = StationIsValid(value, (int)_listView.Items[i].Tag);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The guard makes a second Dispose call do nothing, including the call to
                // base.Dispose. Exceptions raised during disposal go to
                // ExceptionHelp.HandleException and are not propagated.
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
                ExceptionHelp.HandleException(this, "Dispose", ex);
            }
        }

        public void Init()
        {
            // Call this after construction so that OK stays disabled until the user activates an
            // item.
            _okBtn.Enabled = false;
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
            _listView.ItemActivate += new System.EventHandler(_listview_ItemActivate);
            _columnHeaderDescr = new ColumnHeader();
            _columnHeaderDescr.Width = _listView.Width;
            _columnHeaderDescr.Text = _tpsRM.GetString("OPTGAP_HDRSTATIONWHEREPARTISVALID");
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

        private void InitListView(string taskName)
        {
            // Station numbers run from 1 to 8.
            for (int i = 1; i <= 8; i++)
            {
                if (TaskMenus.StationAvailable(taskName, i))
                {
                    // The resource text is used as a format string, with the station number as
                    // {0}.
                    ListViewItem item = new ListViewItem(string.Format(_tpsRM.GetString("OPTGAP_STATION"), i));
                    item.Tag = i;
                    _listView.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// True when every bit of the station's mask is set in allStations.
        /// </summary>
        private bool StationIsValid(byte allStations, int stationNo)
        {
            byte m = Utilities.GetStationMask(stationNo);
            if ((allStations & m) == m)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);

            // The null check is needed because the base constructor sets Size, which can trigger
            // OnResize before this class has created its buttons.
            if (_okBtn != null)
            {
                // Centers the buttons in the bottom 43-pixel strip. For example, Height 265 and a
                // 30-pixel button give y = 13 / 2 = 6 and Top = 265 - 43 + 6 = 228.
                int y = (43 - _okBtn.Height) / 2;
                _okBtn.Top = Height - 43 + y;
                _cancelBtn.Top = _okBtn.Top;
            }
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
                DialogResult = DialogResult.OK;
                CloseMe();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_okBtn_Click", ex);
            }
        }

        /// <summary>
        /// If no box is checked after an activation, the selected item is re-checked and OK stays
        /// as it was. Otherwise OK is enabled.
        /// </summary>
        private void _listview_ItemActivate(object sender, System.EventArgs e)
        {
            // No items selected. 
            bool anyChecked = false;
            foreach (ListViewItem item in _listView.Items)
            {
                if (item.Checked)
                {
                    anyChecked = true;
                    break;
                }
            }
            if (anyChecked)
            {
                _okBtn.Enabled = true;
                return;
            }

            // One item must always be checked.
            _listView.SelectedItem.Checked = true;
        }
    }
}
