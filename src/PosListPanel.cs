/*
 * Lets the user choose positions as three checkbox items at fixed indexes: Safe at 0, Service at 1
 * and Always at 2. SelectedPosition turns the checks into ValidPositions bits and back. The item
 * handler keeps Always exclusive of the other two and enables OK only while some item is checked.
 * The owner calls Init, sets SelectedPosition, and reads it back after OK closes the panel.
 */
using System;
using System.Text;
using Dcl = DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Windows.Forms;
using System.Drawing;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
namespace DRAVEVIO.Robotics.Processes.Gap
{
    internal class PosListPanel : EditDeclarationChildControl
    {
        // Member variables
        #region Member variables


        private TpsResourceManager _tpsRM;
        private ListView _listView;
        private ColumnHeader _columnHeaderDescr;
        private Button _okBtn;
        private Button _cancelBtn;

        #endregion

        // Constructors
        #region Constructors
        public PosListPanel()
        {
            _tpsRM = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));

            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Selected position to show repair at
        /// IRC5CDispense enum:
        ///		None		=	0x00,
        ///		Safe		=	0x01,
        ///		Service		=	0x02,
        ///		All			=	0xFF
        ///	</summary>
        public byte SelectedPosition
        {
            get
            {
                byte retval = 0;
                // Every branch reads items by index, so the item order built in
                // InitializeComponent must not change.
                const byte Safe = (byte)ValidPositions.ShowAtSafe;
                const byte Service = (byte)ValidPositions.ShowAtService;
                const byte All = (byte)ValidPositions.ShowAlways;

                // Always is tested first and overrides the other checks; with nothing checked the
                // result stays 0.
                if (_listView.Items[2].Checked)
                {
                    retval = All;
                }
                else if (_listView.Items[0].Checked && _listView.Items[1].Checked)
                {
                    // Safe and Service both checked give the two flags ORed together.
                    retval = Safe | Service;
                }
                else if (_listView.Items[0].Checked)
                {
                    retval = Safe;
                }
                else if (_listView.Items[1].Checked)
                {
                    retval = Service;
                }

                return retval;
            }
            set
            {
                const byte Safe = (byte)ValidPositions.ShowAtSafe;
                const byte Service = (byte)ValidPositions.ShowAtService;
                const byte All = (byte)ValidPositions.ShowAlways;

                // Precedence matches the getter: when all bits of ShowAlways are present, only
                // Always is checked and the other bits are ignored.
                if ((value & All) == All)
                {
                    _listView.Items[2].Checked = true;
                    return;
                }

                // The setter only checks items and never unchecks any, so assigning twice combines
                // the checks; Init does not clear them either.
                if ((value & Service) == Service)
                {
                    _listView.Items[1].Checked = true;
                }

                if ((value & Safe) == Safe)
                {
                    _listView.Items[0].Checked = true;
                }
            }
        }


        #endregion

        #region Protected operations

        protected override void Dispose(bool disposing)
        {

            try
            {
                // Repeated Dispose calls are skipped by the IsDisposed check.
                if (!IsDisposed)
                {

                    if (disposing)
                    {
                        if (_listView != null)
                        {
                            _listView.Dispose();
                            _listView = null;
                        }
                        if (_columnHeaderDescr != null)
                        {
                            _columnHeaderDescr = null;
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
                        // Disposes any child controls not held in the fields above.
                        foreach (Control c in this.Controls)
                        {
                            if (c != null)
                            {
                                c.Dispose();
                            }
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "Dispose", ex);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (_okBtn != null)
            {
                // With 30-pixel buttons dy is 6, placing OK and Cancel at Height - 37, centered in
                // a 43-pixel bottom strip.
                int dy = (43 - _okBtn.Height) / 2;
                _okBtn.Top = Height - 43 + dy;
                _cancelBtn.Top = _okBtn.Top;
            }
        }


        #endregion



        #region Public methods

        /// <summary>
        /// OK stays disabled until an item activation leaves at least one item checked.
        /// </summary>
        public void Init()
        {
            _okBtn.Enabled = false;
        }


        #endregion




        #region Private operations

		/// <summary>
		/// Builds the three items in the index order the other members depend on and lays out the
		/// list at 230 by 222 pixels with the buttons under it. It then calls OnResize so the
		/// buttons follow the current Height.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			_listView = new ListView();
			_listView.ForeColor = Color.Black;
			_listView.View = View.Details;
			_listView.CheckBoxes = true;
			_listView.MultiSelect = true;
			_listView.Font = TpsFont.Font13;
			_listView.Bounds = new Rectangle(0, 0, 230, 222);
			_listView.ShowSelection = false;
			_listView.ItemActivate += new EventHandler(_listView_ItemClick);
			ListViewItem lvItem = new ListViewItem(_tpsRM.GetString("OPTGAP_SHOWATSAFE"));
			lvItem.Checked = false;
			_listView.Items.Add(lvItem);
			lvItem = new ListViewItem(_tpsRM.GetString("OPTGAP_SHOWATSERVICE"));
			lvItem.Checked = false;
			_listView.Items.Add(lvItem);
			lvItem = new ListViewItem(_tpsRM.GetString("OPTGAP_SHOWALWAYS"));
			lvItem.Checked = false;
			_listView.Items.Add(lvItem);
			_columnHeaderDescr = new ColumnHeader();
			_columnHeaderDescr.Width = _listView.Width;
			_columnHeaderDescr.Text = _tpsRM.GetString("OPTGAP_VALIDPOS");
			_listView.Columns.Add(_columnHeaderDescr);
			_okBtn = new Button();
			_okBtn.Font = TpsFont.Font13;
			_okBtn.Bounds = new Rectangle(15, 225, 90, 30);
			_okBtn.Text = _tpsRM.GetString("COMMON_TXT_OK");
			_okBtn.Click += new EventHandler(_okBtn_Click);
			_cancelBtn = new Button();
			_cancelBtn.Font = TpsFont.Font13;
			_cancelBtn.Bounds = new Rectangle(120, 225, 90, 30);
			_cancelBtn.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");
			_cancelBtn.Click += new EventHandler(_cancelBtn_Click);
			this.Controls.Add(_okBtn);
			this.Controls.Add(_cancelBtn);
			this.Controls.Add(_listView);
			OnResize(EventArgs.Empty);
			this.ResumeLayout();
		}


        #endregion

        #region Event handlers


        private void _cancelBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // DialogResult is set before CloseMe so the owner can tell which button closed the
                // panel.
                this.DialogResult = DialogResult.Cancel;
                CloseMe();
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "_cancelBtn_Click", ex);
            }
        }

        private void _okBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // DialogResult is set before CloseMe so the owner can tell OK from Cancel; errors
                // go to ExceptionHelp.HandleException.
                this.DialogResult = DialogResult.OK;
                CloseMe();
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "_okBtn_Click", ex);
            }
        }

        private void _listView_ItemClick(object sender, EventArgs e)
        {
            // Keeps Always exclusive: checking Always clears Safe and Service, and checking Safe
            // or Service clears Always, while unchecking an item changes nothing else. For
            // example, with Safe checked, checking Always leaves only Always checked.
            if (_listView.SelectedItem == _listView.Items[2])
            {
                // Always select item
                if (_listView.Items[2].Checked)
                {
                    _listView.Items[0].Checked = false;
                    _listView.Items[1].Checked = false;
                }
            }
            else
            {
                // Safe select item
                if (_listView.SelectedItem == _listView.Items[0])
                {
                    if (_listView.Items[0].Checked)
                    {
                        _listView.Items[2].Checked = false;
                    }
                }
                // Service select item
                if (_listView.SelectedItem == _listView.Items[1])
                {
                    if (_listView.Items[1].Checked)
                    {
                        _listView.Items[2].Checked = false;
                    }
                }
            }

            // Check if any of the items are checked, then enabled the OK button
            bool enable = false;
            // OK is enabled when at least one of the three items is still checked after the
            // changes above.
            foreach (ListViewItem lvItem in _listView.Items)
            {
                enable |= lvItem.Checked;
            }
            _okBtn.Enabled = enable;
        }

        #endregion
    }
}
