using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Taf;

namespace DRAVEVIO.Robotics.Processes.Gap.Example
{
    /// <summary>
    /// The host's part: shows the view in a 640x480 window and, as the pendant's launch service,
    /// opens the views it asks for.
    /// </summary>
    public class HostForm : Form, ITpsViewLaunchServices
    {
        private TpsViewGapUI _view;

        public HostForm()
        {
            Text = "Production Manager";
            ClientSize = new System.Drawing.Size(640, 480);
            _view = new TpsViewGapUI();
            _view.Size = ClientSize;
            Controls.Add(_view);
            _view.Install(this, null);
            _view.Activate();
        }

        /// <summary>
        /// An add-on view: loads the named dll from the host's folder, creates the class and shows it.
        /// </summary>
        public bool LaunchView(string assemblyName, string typeName, object initData, bool cached, out object viewObject)
        {
            viewObject = null;
            try
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName));
                Type type = assembly.GetType(typeName, true);
                Control control = (Control)Activator.CreateInstance(type);
                Form form = new Form();
                form.Text = typeName;
                form.ClientSize = ClientSize;
                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
                form.Show(this);
                viewObject = control;
                Console.WriteLine("host: launched {0} from {1}", typeName, assemblyName);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("host: cannot launch {0} from {1}: {2}", typeName, assemblyName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A standard pendant view: only reports what it was asked to open.
        /// </summary>
        public bool LaunchView(FpStandardView view, object initData, bool cached, out object viewObject)
        {
            viewObject = null;
            Console.WriteLine("host: open {0} at {1}", view, initData);
            return true;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _view.Deactivate();
            _view.Uninstall();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Each line typed on standard input as "TASK: text" is emitted as an interpreter message
        /// of that task by the stand-in controller.
        /// </summary>
        private static void ReadMessages()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    Tpx.Emit(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
            }
        }

        [STAThread]
        public static void Main()
        {
            Thread reader = new Thread(ReadMessages);
            reader.IsBackground = true;
            reader.Start();
            Application.Run(new HostForm());
        }
    }
}
