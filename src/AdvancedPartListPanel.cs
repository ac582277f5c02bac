/*
 * Lets the user pick a partadv name for a task. It reads the persistent partadv data declared in
 * the task's system scope from the controller and lists those names with checkboxes. The user can
 * also type a further name through an AlphaPad. Each list item carries a ListViewItemTagType tag,
 * and UpdateList uses those tags to drop typed or pre-set entries, keep controller entries, and
 * check and select at most one matching item. The owner sets SelectedAdvancedPart to mark the
 * current value and calls Init to reset. After OK or Cancel it reads SelectedAdvancedPart, which
 * is empty unless the selected item is also checked.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dcl = DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Dcl.Rapid;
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
    internal class AdvancedPartListPanel : EditDeclarationChildControl
    {
        // Member variables
        #region Member variables

        private TpsResourceManager _tpsRM;
        /// <summary>
        /// Value last given to SelectedAdvancedPart; it also pre-fills the AlphaPad when New is
        /// pressed.
        /// </summary>
        private string _currentPartadv;
        /// <summary>
        /// Created on the first New click and reused afterwards, so its event handlers are attached
        /// only once.
        /// </summary>
        private AlphaPad _alphaPad;
        private ListView _listView;
        private ColumnHeader _columnHeaderDescr;
        private Button _okBtn;
        private Button _cancelBtn;
        private Button _newBtn;
        private System.Windows.Forms.Label _lblDelimiter;
        private System.Windows.Forms.Label _lblInstr;
        /// <summary>
        /// Attached to the AlphaPad's Closing event when the pad is first created. Because +=
        /// copies the delegate as it is at that moment, handlers added to this event after the
        /// first New click never reach the pad.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler AlphaPadClosing;


        /// <summary>
        /// Controller connection and RAPID data browser used by GetAdvancedPartData; Dispose
        /// releases both even when disposing is false.
        /// </summary>
        private Dcl.Controller _controller = new Dcl.Controller();
		private Dcl.Rapid.RapidDataBrowser _rdBrowser = new Dcl.Rapid.RapidDataBrowser();


        #endregion

        // Constructors
        #region Constructors
        public AdvancedPartListPanel(string taskName)
        {
            // The resource manager must exist before InitializeComponent, which reads the column
            // header and button texts from it.
            _tpsRM = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));

            InitializeComponent();
            // The list is filled once here with the controller's partadv names; later UpdateList
            // calls only add or remove typed and pre-set entries around them.
            List<string> predeclaredPartadvList = GetAdvancedPartData(taskName);
            InitListView(predeclaredPartadvList);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The getter returns the selected item's text only when that item is also checked,
        /// otherwise an empty string. The setter runs UpdateList so the given name is checked and
        /// selected, inserting it at the top tagged Current if the controller list lacks it.
        /// </summary>
        public string SelectedAdvancedPart
        {
            get
            {
                if (_listView.SelectedItem != null && _listView.SelectedItem.Checked)
                {
                    return _listView.SelectedItem.Text;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                _currentPartadv = value;
                UpdateList(_currentPartadv, null);
            }
        }
        #endregion


        #region Public methods

        /// <summary>
        /// Resets the panel. OK stays disabled until an item is activated or a name is typed, and
        /// UpdateList with no names removes every New and Current item, unchecks the rest and
        /// selects the first one.
        /// </summary>
        public void Init()
        {
            _okBtn.Enabled = false;
            UpdateList(null, null);
        }


        #endregion




        // Protected operations
        #region Protected operations

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Skips layout while the buttons are missing, such as after Dispose has set them to
            // null.
            if (_okBtn != null)
            {
                // Centers the buttons in a 43-pixel bottom strip. With 30-pixel buttons dy is 6,
                // so OK and Cancel sit at Height - 37, the delimiter line at Height - 44, and the
                // instruction label and New button at Height - 80.
                int dy = (43 - _okBtn.Height) / 2;
                _okBtn.Top = Height - 43 + dy;
                _cancelBtn.Top = _okBtn.Top;

                _lblDelimiter.Top = _okBtn.Top - dy - 1;
                _lblInstr.Top = _okBtn.Top - 43;
                _newBtn.Top = _lblInstr.Top;
            }
        }

        protected override void Dispose(bool disposing)
        {

            try
            {
                // The IsDisposed check makes repeated Dispose calls do nothing.
                if (!IsDisposed)
                {
                    // The controller objects are released on both the disposing and the finalizer
                    // path, while child controls are only released when disposing is true.
                    if (_rdBrowser != null)
                    {
                        _rdBrowser.Dispose();
                        _rdBrowser = null;
                    }
                    if (_controller != null)
                    {
                        _controller.Dispose();
                        _controller = null;
                    }

                    if (disposing)
                    {
                        if (_alphaPad != null)
                        {
                            _alphaPad.Dispose();
                            _alphaPad = null;
                        }
                        if (_listView != null)
                        {
                            _listView.Dispose();
                            _listView = null;
                        }
                        if (_columnHeaderDescr != null)
                        {
                            _columnHeaderDescr = null;
                        }
                        if (_lblDelimiter != null)
                        {
                            _lblDelimiter.Dispose();
                            _lblDelimiter = null;
                        }
                        if (_lblInstr != null)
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
                        // Disposes any remaining child controls not held in the fields above.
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
                Dcl.ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }


        #endregion

        // Private operations
        #region Private operations
        private List<string> GetAdvancedPartData(string taskName)
        {
			try
			{
			// Builds the symbol URL of the task's system scope, for example the controller name
			// followed by /RAPID/T_ROB1/#SYS for task T_ROB1, and asks the browser for data of
			// type partadv found there.
			string symUrl = _controller.Name + "/RAPID/" + taskName + "/#SYS";
			Dcl.Rapid.RapidDataInfoCollection collection = _rdBrowser.GetRapidData(symUrl, "partadv", true, true, Dcl.Rapid.SymbolSearchMethod.Locally);

			List<string> partadvNameList = new List<string>();

			foreach (RapidDataInfo rdInfo in collection)
			{
				try
				{
					rdInfo.Url.Split('/');
					// Only persistent declarations are kept and other symbol types are skipped. An
					// exception on one entry only skips that entry.
					bool isPartadv = (rdInfo.SymbolType == Dcl.Rapid.SymbolType.PersRef);
					if (isPartadv)
					{
						partadvNameList.Add(rdInfo.Name);
					}
				}
				catch (Exception)
				{
				}
			}

			// The names keep the order in which the browser returned them.
			return partadvNameList;
        }
			catch
			{
				// Any failure of the lookup, such as a task with no partadv data, gives an empty list.
				return new List<string>();
			}
		}

		/// <summary>
		/// Tags each controller name ExistInSystem, a tag UpdateList never removes.
		/// </summary>
		private void InitListView(List<string> partadvNames)
		{
			// Create a ListViewItem for each partadv and add them to the ListView

			foreach (string partadvName in partadvNames)
			{
				ListViewItem lvItem = new ListViewItem(partadvName);
				lvItem.Tag = ListViewItemTagType.ExistInSystem;
				_listView.Items.Add(lvItem);
			}

		}

		/// <summary>
		/// Rebuilds the selection state in one pass. Items tagged New are always removed, items
		/// tagged Current are removed when currentPartadv is empty, and every kept item is
		/// unchecked while the items whose text equals either name are remembered. A missing
		/// current name is inserted at the top tagged Current, and a missing new name is appended
		/// tagged New. The new item then wins over the current one for check and selection; with
		/// neither, the first item is only selected, not checked. For example, items A, B and typed
		/// X with UpdateList(null, "C") end as A, B, C with C checked and selected.
		/// </summary>
		private void UpdateList(string currentPartadv, string newPartadv)
		{
			// Go through the items in the list, and remove/update as neccessary
			_listView.EnsureVisible(0);
			_listView.SuspendLayout();
			ListViewItem currentItem = null;
			ListViewItem newItem = null;
			for (int index = 0; index < _listView.Items.Count; index++)
			{
				bool remove = false;
				ListViewItem item = _listView.Items[index];
				if (item.Tag is ListViewItemTagType)
				{
					ListViewItemTagType tagType = ((ListViewItemTagType)(item.Tag));
					if ((tagType == ListViewItemTagType.New) || ((String.IsNullOrEmpty(currentPartadv) && (tagType == ListViewItemTagType.Current))))
					{
						remove = true;
					}
				}

				if (remove)
				{
					// The item should be removed, either because it is a new item (in which case its no longer needed,
					// or because the entry field is cleared, but the currentPartadv defined a new partadv
					_listView.Items.RemoveAt(index);
					// Steps back after RemoveAt so the item that moved into this index is not
					// skipped.
					index--;
				}
				else
				{
					// The item should be kept, but make sure it is unchecked to start with
					item.Checked = false;

					if (!String.IsNullOrEmpty(currentPartadv))
					{
						if (item.Text == currentPartadv)
						{
							currentItem = item;
						}
					}

					if (!String.IsNullOrEmpty(newPartadv))
					{
						if (item.Text == newPartadv)
						{
							newItem = item;
						}
					}
				}
			}

			// Check to see if currentPartadv was found, if not a new item should be created for it
			if (!String.IsNullOrEmpty(currentPartadv) && (currentItem == null))
			{
				currentItem = new ListViewItem(currentPartadv);
				currentItem.Tag = ListViewItemTagType.Current;
				_listView.Items.Insert(0, currentItem);
			}

			// Check to see if the new item string was found, if not a new item should be created for it
			if (!String.IsNullOrEmpty(newPartadv) && (newItem == null))
			{
				newItem = new ListViewItem(newPartadv);
				newItem.Tag = ListViewItemTagType.New;
				_listView.Items.Add(newItem);
			}

			// Now check the appriate item and select it ...
			if (newItem != null)
			{
				// Select and check the newItem if its found
				_listView.SelectedIndex = _listView.Items.IndexOf(newItem);
				newItem.Checked = true;
			}
			else if (currentItem != null)
			{
				// No newItem found, so check and select the currentItem if it is found
				_listView.SelectedIndex = _listView.Items.IndexOf(currentItem);
				currentItem.Checked = true;
			}
			else if (_listView.Items.Count > 0)
			{
				// Neither currentItem or newItem found, select the first entry in the list
				_listView.SelectedIndex = 0;
			}

			_listView.ResumeLayout();
			// Scrolls to the selected item once layout resumes; the EnsureVisible(0) at the start
			// begins the pass from the top of the list.
			_listView.EnsureVisible(_listView.SelectedIndex);
		}

		/// <summary>
		/// Builds the controls with fixed bounds for a 230-pixel-wide panel, then calls OnResize
		/// once so the bottom row is placed for the current Height before layout resumes.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			_listView = new ListView();
			_listView.ForeColor = Color.Black;
			_listView.View = View.Details;
			_listView.CheckBoxes = true;
			_listView.MultiSelect = false;
			_listView.Font = TpsFont.Font13;
			_listView.Bounds = new Rectangle(0, 0, 230, 179);
			_listView.ShowSelection = false;
			_listView.ItemActivate += new EventHandler(_listView_ItemActivate);
			_columnHeaderDescr = new ColumnHeader();
			_columnHeaderDescr.Width = _listView.Width;
			_columnHeaderDescr.Text = _tpsRM.GetString("OPTGAP_CMNHDR_SELECTADVPART");
			_listView.Columns.Add(_columnHeaderDescr);

			_lblInstr = new System.Windows.Forms.Label();
			_lblInstr.Bounds = new Rectangle(15, 178, 90, 30);
			_lblInstr.Font = TpsFont.CaptionFont;
			_lblInstr.ForeColor = Color.Blue;

			_newBtn = new Button();
			_newBtn.Font = TpsFont.Font13;
			_newBtn.Bounds = new Rectangle(120, 178, 90, 30);
			_newBtn.Text = _tpsRM.GetString("COMMON_TXT_FDLGABC");
			_newBtn.Click += new EventHandler(_newBtn_Click);

			_lblDelimiter = new System.Windows.Forms.Label();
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
			this.Controls.Add(_okBtn);
			this.Controls.Add(_cancelBtn);
			this.Controls.Add(_newBtn);
			this.Controls.Add(_lblDelimiter);
			this.Controls.Add(_lblInstr);
			this.Controls.Add(_listView);
		
			OnResize(EventArgs.Empty);
			this.ResumeLayout();
		}


        #endregion


        #region Event handlers

        /// <summary>
        /// Activating any list item enables OK, which Init leaves disabled.
        /// </summary>
        private void _listView_ItemActivate(object sender, EventArgs e)
        {
            _okBtn.Enabled = true;
        }

        private void _cancelBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // DialogResult is set before CloseMe so the owner can tell Cancel from OK; errors
                // go to ExceptionHelp.HandleException.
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
                // DialogResult is set before CloseMe so the owner can tell OK from Cancel.
                this.DialogResult = DialogResult.OK;
                CloseMe();
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "_okBtn_Click", ex);
            }
        }

        private void _newBtn_Click(object sender, EventArgs e)
        {
            // The pad is created once and reused; its Closed handler applies the typed text.
            if(_alphaPad == null) 
            {
                _alphaPad = new AlphaPad();
                _alphaPad.Closing += AlphaPadClosing;
                _alphaPad.Closed += new EventHandler(_alphaPad_Closed);
            }
            _alphaPad.SelectedText = _currentPartadv;
            // The pad is shown on the sixth ancestor of this panel, so reading Parent through six
            // levels throws if any of the first five is missing.
            _alphaPad.ShowMe(this.Parent.Parent.Parent.Parent.Parent.Parent);
        }

        private void _alphaPad_Closed(object sender, EventArgs e)
        {
            // Only an OK close applies the text. UpdateList with no current name removes any
            // Current item, appends the typed name tagged New unless it matches an existing item,
            // and checks and selects it. An empty typed text checks nothing but still enables OK.
            if(_alphaPad.DialogResult == DialogResult.OK) 
            {
                UpdateList(null, _alphaPad.SelectedText);
                _okBtn.Enabled = true;
            }
        }

        #endregion
        // Private types
        #region Private types

        enum ListViewItemTagType
        {
            /// <summary>
            /// Name set through SelectedAdvancedPart that the controller list lacks; removed
            /// whenever UpdateList is called with an empty current name.
            /// </summary>
            Current,
            /// <summary>
            /// Name read from the controller; UpdateList never removes it.
            /// </summary>
            ExistInSystem,
            /// <summary>
            /// Name typed through the AlphaPad; removed on every UpdateList pass and re-added only
            /// when it is passed as the new name again.
            /// </summary>
            New
        }

        #endregion
    }
}
