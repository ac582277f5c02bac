// Stand-in for the vendor SDK's GTPUOpenFileDialog: the pendant's non-blocking dialog that picks a file on the controller.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.StandIn;
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// The controller file dialog. ShowMe opens a non-modal window (form Name
    /// "GTPUOpenFileDialog") with the filter choices (combo box "FilterList"), the files of the
    /// controller's HOME directory tree that match the chosen filter (list box "FileList", one
    /// HOME-relative path per line with '/' separators, e.g. "DynParts/T_ROB1/PartMod.mod"), and
    /// buttons "OK" and "Cancel". OK with a file selected sets FileName to the controller path of
    /// that file (the HOME folder's path + "/" + the relative path) and DialogResult OK; Cancel or
    /// closing the window gives Cancel. Closed is raised after the window has closed.
    /// </summary>
    public class GTPUOpenFileDialog : Swf.Control, IPopupHost
    {
        internal const string FormName = "GTPUOpenFileDialog";
        private string _filter = string.Empty;
        private int _filterIndex;
        private string _fileName = string.Empty;
        private Swf.DialogResult _dialogResult = Swf.DialogResult.None;
        private PendantDialogForm _form;
        private Swf.ComboBox _filterList;
        private Swf.ListBox _fileList;

        public GTPUOpenFileDialog()
        {
            Size = new Size(560, 360);
        }

        /// <summary>Raised after the dialog has closed (OK or Cancel).</summary>
        public event EventHandler Closed;

        /// <summary>Windows Forms style filter: "Modules (*.mod)|*.mod|All (*.*)|*.*" (patterns separated by ';').</summary>
        public string Filter
        {
            internal get { return _filter; }
            set { _filter = value ?? string.Empty; }
        }

        /// <summary>The filter shown first: 1-based (0 is taken as the first).</summary>
        public int FilterIndex
        {
            internal get { return _filterIndex; }
            set { _filterIndex = value; }
        }

        /// <summary>The controller path of the chosen file.</summary>
        public string FileName
        {
            get { return _fileName; }
        }

        public Swf.DialogResult DialogResult
        {
            get { return _dialogResult; }
        }

        Swf.Form IPopupHost.PopupForm
        {
            get { return _form != null && !_form.IsDisposed ? _form : null; }
        }

        /// <summary>Opens the dialog over the parent's window.</summary>
        public void ShowMe(Swf.Control parent)
        {
            if (_form != null && !_form.IsDisposed)
            {
                _form.BringToFront();
                return;
            }
            _dialogResult = Swf.DialogResult.Cancel;
            List<KeyValuePair<string, string>> filters = ParseFilter(_filter);

            PendantDialogForm form = new PendantDialogForm(FormName, "Open", Size);
            _filterList = new Swf.ComboBox();
            _filterList.Name = "FilterList";
            _filterList.DropDownStyle = Swf.ComboBoxStyle.DropDownList;
            _filterList.Bounds = new Rectangle(10, 10, Width - 20, 24);
            foreach (KeyValuePair<string, string> filter in filters)
            {
                _filterList.Items.Add(filter.Key);
            }
            _fileList = new Swf.ListBox();
            _fileList.Name = "FileList";
            _fileList.IntegralHeight = false;
            _fileList.Bounds = new Rectangle(10, 42, Width - 20, Height - 100);
            _fileList.DoubleClick += delegate { Accept(); };
            form.Controls.Add(_filterList);
            form.Controls.Add(_fileList);
            form.AddButton("OK", new Rectangle(Width - 200, Height - 48, 90, 36), delegate { Accept(); });
            form.AddButton("Cancel", new Rectangle(Width - 100, Height - 48, 90, 36), delegate { form.Close(); });
            form.FormClosed += Form_FormClosed;
            _filterList.SelectedIndexChanged += delegate
            {
                FillFiles(filters[_filterList.SelectedIndex].Value);
            };
            _filterList.SelectedIndex = Math.Max(0, Math.Min(filters.Count - 1, _filterIndex - 1));
            _form = form;
            PopupSupport.ShowCentred(form, parent);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _form != null && !_form.IsDisposed)
            {
                _form.FormClosed -= Form_FormClosed;
                _form.Dispose();
            }
            _form = null;
            base.Dispose(disposing);
        }

        private void Accept()
        {
            string relative = _fileList.SelectedItem as string;
            if (relative == null || _form == null)
            {
                return;
            }
            string home = VirtualController.Current.HomeFolder.TrimEnd('/', '\\');
            _fileName = home + "/" + relative;
            _dialogResult = Swf.DialogResult.OK;
            _form.Close();
        }

        private void Form_FormClosed(object sender, Swf.FormClosedEventArgs e)
        {
            _form = null;
            _filterList = null;
            _fileList = null;
            EventHandler handler = Closed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Lists the HOME-relative paths of the files matching the patterns.</summary>
        private void FillFiles(string patterns)
        {
            string home = VirtualController.Current.HomeFolder;
            List<Regex> matchers = patterns
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim() == "*.*" ? "*" : p.Trim())
                .Select(p => new Regex("^" + Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase))
                .ToList();
            List<string> files = new List<string>();
            if (Directory.Exists(home))
            {
                string root = Path.GetFullPath(home).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    string name = Path.GetFileName(file);
                    if (matchers.Count == 0 || matchers.Any(m => m.IsMatch(name)))
                    {
                        files.Add(file.Substring(root.Length).Replace('\\', '/'));
                    }
                }
            }
            files.Sort(StringComparer.OrdinalIgnoreCase);
            _fileList.Items.Clear();
            _fileList.Items.AddRange(files.ToArray());
        }

        /// <summary>The (description, patterns) pairs of a filter; "*.*" when there is none.</summary>
        private static List<KeyValuePair<string, string>> ParseFilter(string filter)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            string[] parts = filter.Split('|');
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                result.Add(new KeyValuePair<string, string>(parts[i], parts[i + 1]));
            }
            if (result.Count == 0)
            {
                result.Add(new KeyValuePair<string, string>("*.*", "*"));
            }
            return result;
        }
    }
}
