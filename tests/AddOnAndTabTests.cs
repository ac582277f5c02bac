/*
 * Tests drive TpsViewGapUI against a fresh copy of the test controller. Each test rewrites
 * PROC.cfg with GAP_TASK_NAME_MAPPING and GAP_PROC_SETTINGS for T_ROB1 and T_ROB2, then installs
 * and activates the view with a recording Host and shows it in a window. It then taps controls and
 * checks button labels, host requests, pop-ups, button images or status texts. Expected texts and
 * images come from the resources of ProdMgrTexts.dll, so each check matches the language the view
 * itself shows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.StandIn;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using Xunit;
using Label = System.Windows.Forms.Label;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using TabControl = DRAVEVIO.Robotics.Tps.Windows.Forms.TabControl;

namespace DRAVEVIO.Robotics.Processes.Gap.Tests
{
	/// <summary>
	/// The add-on application button of a task menu, the buttons the task's settings hide, and
	/// the activation that follows the selected tab and the host.
	/// </summary>
	public class AddOnAndTabTests
	{
		/// <summary>
		/// Keeps both the production and the part-handler button. T_ROB2 always gets this, and
		/// T_ROB1 gets it in most tests.
		/// </summary>
		private const string Shown = "-hide_production_button \"false\" -hide_part_handler_button \"false\"";
		/// <summary>
		/// A complete add-on setting. Tapping the button should send the host "MyAddOn.dll
		/// My.Company.MyView", which is the dll plus namespace and class joined by a dot.
		/// </summary>
		private const string AddOn = "-gui_dll \"MyAddOn.dll\" -gui_namespace \"My.Company\" -gui_class \"MyView\" " +
			"-button_up_image \"GapSetupBtn96_Up.gif\" -button_down_image \"Missing.gif\" -app_name \"My add-on\"";
		/// <summary>
		/// Blanks both image settings for the theory rows that vary only the dll or the class.
		/// </summary>
		private const string Images = "-button_up_image \" \" -button_down_image \" \"";
		/// <summary>
		/// Every add-on setting is a blank " ", which the view treats as unset, so no add-on button
		/// appears.
		/// </summary>
		private const string NoAddOn = "-gui_dll \" \" -gui_namespace \" \" -gui_class \" \" " +
			"-button_up_image \" \" -button_down_image \" \" -app_name \" \"";

		/// <summary>
		/// Loaded once for the class from the SDK's folder. It supplies the expected texts and the
		/// default images.
		/// </summary>
		private static readonly TpsResourceManager Texts = new TpsResourceManager(
			"DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));

		/// <summary>Stands for the host: records the add-on requests and answers as told.</summary>
		private class Host : ITpsViewLaunchServices
		{
			/// <summary>
			/// Each request is recorded as "assembly class", in call order. It is recorded before
			/// Throw or Answer is looked at, so failed calls are counted as well.
			/// </summary>
			internal readonly List<string> Requests = new List<string>();
			internal bool Answer = true;
			/// <summary>
			/// When set, the call is still recorded and then throws. This lets a test check that an
			/// exception is handled like a false answer.
			/// </summary>
			internal bool Throw;

			public bool LaunchView(string assemblyName, string className, object initData, bool allowMultiple, out object viewObject)
			{
				viewObject = null;
				Requests.Add(assemblyName + " " + className);
				if (Throw)
				{
					throw new InvalidOperationException("no such view");
				}
				return Answer;
			}

			/// <summary>
			/// The standard-view overload is not exercised here and always reports success.
			/// </summary>
			public bool LaunchView(FpStandardView view, object initData, bool allowMultiple, out object viewObject)
			{
				viewObject = null;
				return true;
			}
		}

		/// <summary>
		/// A fresh test controller whose T_ROB1 has these GAP_TASK_NAME_MAPPING hide settings and
		/// GAP_PROC_SETTINGS; T_ROB2 keeps all buttons and has no add-on.
		/// </summary>
		private static VirtualController NewController(string rob1Hide, string rob1Settings)
		{
			// Points DRAVEVIO_CONTROLLER at the new copy, so each test's PROC.cfg stays private to
			// it.
			VirtualController controller = Harness.NewController();
			// {0} is the tab index (T_ROB1 gets 1, T_ROB2 gets 2) and {1} is the task's hide
			// settings.
			string common = "-tab_index \"{0}\" {1} -inhib_part_sel_in_auto \"false\"";
			File.WriteAllText(Path.Combine(controller.Folder, "SYSPAR", "PROC.cfg"),
				"GAP_TASK_NAME_MAPPING:\n" +
				"    -name \"T_ROB1\" -common_name \"Left cell\" " + string.Format(common, 1, rob1Hide) + "\n" +
				"    -name \"T_ROB2\" -common_name \"Right cell\" " + string.Format(common, 2, Shown) + "\n" +
				"GAP_PROC_SETTINGS:\n" +
				"    -name \"T_ROB1\" " + rob1Settings + "\n" +
				"    -name \"T_ROB2\" " + NoAddOn + "\n");
			// Reloads the folder so the returned controller sees the PROC.cfg just written.
			return VirtualController.Load(controller.Folder);
		}

		/// <summary>Installs the view for this host and shows it as the host does.</summary>
		private static Form Start(TpsViewGapUI view, Host host)
		{
			// Install must come before Activate and before showing, matching the order the host
			// uses.
			Assert.True(view.Install(host, null), "install failed");
			view.Activate();
			return Harness.Show(view);
		}

		/// <summary>The menu on the tab page of this index.</summary>
		private static TaskMenu Menu(TpsViewGapUI view, int tab)
		{
			// Assumes the menu is the page's first control. Tab 0 holds T_ROB1's menu in these
			// tests.
			return (TaskMenu)Harness.Find<TabControl>(view).TabPages[tab].Controls[0];
		}

		/// <summary>The texts under the menu's buttons, in order.</summary>
		private static string Labels(TaskMenu menu)
		{
			// Only Label controls are joined, so the result reads like "Setup|Production|...|My
			// add-on".
			return string.Join("|", menu.Controls.OfType<Label>().Select(l => l.Text));
		}

		/// <summary>The add-on button: the last button added to the menu.</summary>
		private static TpsCtrlPicButtonEx AddOnButton(TaskMenu menu)
		{
			// Relies on the add-on button being added after every other button.
			return menu.Controls.OfType<TpsCtrlPicButtonEx>().Last();
		}

		/// <summary>Lets the pendant's timers run for a while.</summary>
		private static void Wait(int milliseconds)
		{
			// Pumps the message loop every 20 ms so WinForms timers fire on the test thread.
			// Sleeping alone would never run them.
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < milliseconds)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}

		/// <summary>True when a control below root has this text, shown or in a tab not shown.</summary>
		private static bool HasText(Control root, string text)
		{
			// Does not filter on Visible, so text on hidden tab pages or in closed-over panels
			// also counts.
			foreach (Control child in root.Controls)
			{
				if (child.Text == text || HasText(child, text))
				{
					return true;
				}
			}
			return false;
		}

		private static System.Drawing.Color Pixel(System.Drawing.Image image)
		{
			// Compares one pixel at (48, 48), which is enough because the placeholder images
			// differ by colour.
			return new System.Drawing.Bitmap(image).GetPixel(48, 48);
		}

		private static string Event(string key)
		{
			// Builds the status line as "<event text>: <key text>", the form the status window is
			// expected to show.
			return Texts.GetString("OPTGAP_EVENT") + ": " + Texts.GetString(key);
		}

		[Fact]
		public void AddOnButtonAsksTheHostForTheConfiguredDllAndClass()
		{
			NewController(Shown, AddOn);
			Host host = new Host();
			TpsViewGapUI view = new TpsViewGapUI();
			Form form = Start(view, host);
			try
			{
				TaskMenu menu = Menu(view, 0);
				Assert.EndsWith("|My add-on", Labels(menu));
				Harness.Tap(AddOnButton(menu));
				Assert.Equal(new[] { "MyAddOn.dll My.Company.MyView" }, host.Requests);
				// A successful launch must not open a message box.
				Assert.Null(Harness.Popup("GTPUMessageBox"));
			}
			finally
			{
				form.Dispose();
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AddOnTheHostCannotStartShowsTheAppName(bool hostThrows)
		{
			NewController(Shown, AddOn);
			// Both a false answer and a thrown exception must lead to the same message.
			Host host = new Host { Answer = false, Throw = hostThrows };
			TpsViewGapUI view = new TpsViewGapUI();
			Form form = Start(view, host);
			try
			{
				Harness.Tap(AddOnButton(Menu(view, 0)));
				Form box = Harness.Popup("GTPUMessageBox");
				Assert.NotNull(box);
				// OPTGAP_UNABLETOSTARTAPP is a format string whose {0} is the configured app name.
				Assert.True(HasText(box, string.Format(Texts.GetString("OPTGAP_UNABLETOSTARTAPP"), "My add-on")));
				// Closes the box so it does not linger into later tests.
				Harness.Answer("GTPUMessageBox", "OK");
			}
			finally
			{
				form.Dispose();
			}
		}

		[Theory]
		// The add-on needs both a dll and a class; a blank (" ") is not set.
		[InlineData(Shown, AddOn, "OPTGAP_SETUP|OPTGAP_PRODUCTION|OPTGAP_SERVICE|OPTGAP_PARTHANDLING|My add-on")]
		[InlineData(Shown, "-gui_dll \" \" -gui_namespace \"My.Company\" -gui_class \"MyView\" -app_name \"My add-on\" " + Images,
			"OPTGAP_SETUP|OPTGAP_PRODUCTION|OPTGAP_SERVICE|OPTGAP_PARTHANDLING")]
		[InlineData(Shown, "-gui_dll \"MyAddOn.dll\" -gui_namespace \"My.Company\" -gui_class \" \" -app_name \"My add-on\" " + Images,
			"OPTGAP_SETUP|OPTGAP_PRODUCTION|OPTGAP_SERVICE|OPTGAP_PARTHANDLING")]
		// A hide setting of "true" in any case hides the button, and so does a blank.
		[InlineData("-hide_production_button \"TRUE\" -hide_part_handler_button \"false\"", NoAddOn,
			"OPTGAP_SETUP|OPTGAP_SERVICE|OPTGAP_PARTHANDLING")]
		[InlineData("-hide_production_button \"false\" -hide_part_handler_button \"true\"", NoAddOn,
			"OPTGAP_SETUP|OPTGAP_PRODUCTION|OPTGAP_SERVICE")]
		[InlineData("-hide_production_button \" \" -hide_part_handler_button \" \"", NoAddOn, "OPTGAP_SETUP|OPTGAP_SERVICE")]
		public void ButtonsFollowTheTaskSettings(string hide, string settings, string labelKeys)
		{
			NewController(hide, settings);
			TpsViewGapUI view = new TpsViewGapUI();
			Form form = Start(view, new Host());
			try
			{
				// A key with no resource text stands for itself, so "My add-on" stays as written.
				string labels = string.Join("|", labelKeys.Split('|').Select(k => Texts.GetString(k) ?? k));
				Assert.Equal(labels, Labels(Menu(view, 0)));
			}
			finally
			{
				form.Dispose();
			}
		}

		[Theory]
		// Placeholder images: every up image looks alike, every down image looks alike.
		[InlineData("GapSetupBtn96_Dn.gif", "GapSetupBtn96_Up.gif", "GapAnyBtn96_Dn.gif", "GapAnyBtn96_Up.gif")]
		[InlineData("Missing.gif", " ", "GapAnyBtn96_Up.gif", "GapAnyBtn96_Dn.gif")]
		public void AddOnButtonShowsItsImagesElseTheDefaultOnes(string up, string down, string upLike, string downLike)
		{
			NewController(Shown, "-gui_dll \"MyAddOn.dll\" -gui_namespace \"My.Company\" -gui_class \"MyView\" -app_name \"My add-on\" " +
				string.Format("-button_up_image \"{0}\" -button_down_image \"{1}\"", up, down));
			TpsViewGapUI view = new TpsViewGapUI();
			Form form = Start(view, new Host());
			try
			{
				TpsCtrlPicButtonEx button = AddOnButton(Menu(view, 0));
				// Image names are compared by look through one pixel, since the button holds its
				// own image instances.
				Assert.Equal(Pixel(Texts.GetImage(upLike)), Pixel(button.UpImage));
				Assert.Equal(Pixel(Texts.GetImage(downLike)), Pixel(button.DownImage));
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void SwitchingTabsDeactivatesTheOldTabsViewAndActivatesTheNewOnes()
		{
			// The controller is kept so the test can change task data while the view runs.
			VirtualController controller = NewController(Shown, NoAddOn);
			TpsViewGapUI view = new TpsViewGapUI();
			Form form = Start(view, new Host());
			try
			{
				TabControl tabs = Harness.Find<TabControl>(view);
				// Left cell, the first tab: the status window, which follows the production loop index.
				TaskMenu left = Menu(view, 0);
				// Button 1 is Production (the order is Setup, Production, Service, Part handling),
				// and Status Info opens the status window.
				Harness.Tap(left.Controls.OfType<TpsCtrlPicButtonEx>().ElementAt(1));
				Harness.Press(left, "Status Info");
				Wait(1000);
				Assert.True(HasText(left, Event("OPTGAP_EVTWAITINGFORORDER")));
				// Right cell: part selection for its first station.
				tabs.SelectedIndex = 1;
				Application.DoEvents();
				TaskMenu right = Menu(view, 1);
				// Button 3 is Part handling. Tapping row 0 then opens part selection for the first
				// station.
				Harness.Tap(right.Controls.OfType<TpsCtrlPicButtonEx>().ElementAt(3));
				Harness.TapRow(Harness.Find<ListView>(Harness.Find<PartHandlerDialog>(right)), 0);
				ListView parts = Harness.Find<ListView>(Harness.Find<SelectPartDialog>(right));

				// Both changes are made while tab 1 is selected, so tab 0's status window is
				// inactive when they happen.
				controller.GetTask("T_ROB1").AllData.First(d => d.Name == "nProdLoopIndex").Write("1");
				controller.GetTask("T_ROB2").GetModule("CellData").Declare("PERS", "partdata", "pdPartNew",
					"[\"PartC\",\"New part\",\"\",4,9,\"\",\"\"]", false);
				Wait(1000);
				Assert.True(HasText(left, Event("OPTGAP_EVTWAITINGFORORDER")), "the status window followed while its tab was left");
				tabs.SelectedIndex = 0;
				Wait(1000);
				// After tab 0 is selected again, its reactivated status window reads the new loop
				// index.
				Assert.True(HasText(left, Event("OPTGAP_EE_START")));
				// The part list does not pick up the declaration on its own. It is expected to
				// reload only when its tab is selected again.
				Assert.DoesNotContain(parts.Items.Cast<Tps.Windows.Forms.ListViewItem>(), i => i.SubItems[1].Text == "New part");
				tabs.SelectedIndex = 1;
				Application.DoEvents();
				// SubItems[1] is the part description column, checked for the declared "New part".
				Assert.Contains(parts.Items.Cast<Tps.Windows.Forms.ListViewItem>(), i => i.SubItems[1].Text == "New part");
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void HostDeactivateAndActivateReachTheOpenViewOfTheSelectedTab()
		{
			VirtualController controller = NewController(Shown, NoAddOn);
			TpsViewGapUI view = new TpsViewGapUI();
			Form form = Start(view, new Host());
			try
			{
				TaskMenu left = Menu(view, 0);
				Harness.Tap(left.Controls.OfType<TpsCtrlPicButtonEx>().ElementAt(1));
				Harness.Press(left, "Status Info");
				Wait(1000);
				// Simulates the host hiding the view, which should deactivate the open status
				// window.
				view.Deactivate();
				controller.GetTask("T_ROB1").AllData.First(d => d.Name == "nProdLoopIndex").Write("1");
				Wait(1000);
				Assert.True(HasText(left, Event("OPTGAP_EVTWAITINGFORORDER")), "the status window followed while the view was away");
				view.Activate();
				Wait(1000);
				// Activate from the host should reach the status window and refresh it with the
				// value written while it was away.
				Assert.True(HasText(left, Event("OPTGAP_EE_START")));
			}
			finally
			{
				form.Dispose();
			}
		}
	}
}
