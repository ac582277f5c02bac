using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Processes.Gap.Tests
{
    /// <summary>
    /// Test helpers: a fresh copy of the test controller, a host window, the controller trace, and
    /// taps on the pendant's controls and non-modal dialogs.
    /// </summary>
    internal static class Harness
    {
        /// <summary>
        /// Copies tests/controller to a new temporary folder and loads it, so a test's changes
        /// stay in its own copy.
        /// </summary>
        internal static VirtualController NewController()
        {
            string target = Path.Combine(Path.GetTempPath(), "pmtest-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controller"), target);
            Environment.SetEnvironmentVariable("DRAVEVIO_CONTROLLER", target);
            return VirtualController.Load(target);
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }

        /// <summary>Shows a view in a 640x480 window, as the host does.</summary>
        internal static Form Show(Control view)
        {
            Form form = new Form();
            form.ClientSize = new System.Drawing.Size(640, 480);
            view.Size = form.ClientSize;
            form.Controls.Add(view);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>Runs the action and returns the lines it wrote on standard output.</summary>
        internal static string Trace(Action action)
        {
            TextWriter old = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                throw new Exception(writer.ToString(), ex);
            }
            finally
            {
                Console.SetOut(old);
            }
            return writer.ToString();
        }

        /// <summary>Raises a control's Click as a tap does.</summary>
        internal static void Tap(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        /// <summary>Selects row index of a pendant list and taps it.</summary>
        internal static void TapRow(Tps.Windows.Forms.ListView list, int index)
        {
            list.SelectedIndex = index;
            Tap(list);
        }

        /// <summary>Finds the first visible control of type T below root.</summary>
        internal static T Find<T>(Control root) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                if (child is T && child.Visible)
                {
                    return (T)child;
                }
                T found = Find<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Clicks the button with this text below root (command bars, pop-ups).</summary>
        internal static void Press(Control root, string text)
        {
            Button button = FindButton(root, text);
            Assert.True(button != null, "no button " + text);
            Assert.True(button.Enabled, "button " + text + " is disabled");
            button.PerformClick();
            Application.DoEvents();
        }

        internal static Button FindButton(Control root, string text)
        {
            foreach (Control child in root.Controls)
            {
                if (child is Button && child.Text == text && child.Visible)
                {
                    return (Button)child;
                }
                Button found = FindButton(child, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>The open pop-up form of this kind (GTPUMessageBox, AlphaPad, MenuPopup ...), or null.</summary>
        internal static Form Popup(string name)
        {
            Application.DoEvents();
            foreach (Form form in Application.OpenForms)
            {
                if (form.Name == name && form.Visible)
                {
                    return form;
                }
            }
            return null;
        }

        /// <summary>Answers the open pop-up of this kind with the button of this text.</summary>
        internal static void Answer(string name, string button)
        {
            Form form = Popup(name);
            Assert.True(form != null, "no open " + name);
            Press(form, button);
        }
    }
}
