using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using centrafuse.Plugins;
using Xunit;

/// <summary>
/// Joins the plug-in as the example host does, in a fresh copy of plugins/TV as the working
/// directory; what the plug-in writes to the host's error log fails the test.
/// </summary>
public sealed class TestHost : IDisposable
{
	public readonly Form main = new Form { StartPosition = FormStartPosition.Manual, Location = System.Drawing.Point.Empty, ClientSize = new System.Drawing.Size(800, 600) };
	public readonly TvPlugin tv = new TvPlugin();
	private readonly string home = Environment.CurrentDirectory;
	private readonly StringWriter errors = new StringWriter();

	/// <param name="settings">NAME=value lines written to config.xml before the plug-in loads.</param>
	public TestHost(params string[] settings)
	{
		string dir = Path.Combine(Path.GetTempPath(), "tvtest-" + Guid.NewGuid());
		foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins"), "*", SearchOption.AllDirectories)) {
			string copy = dir + file.Substring(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/').Length);
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		Environment.CurrentDirectory = dir;
		foreach (string setting in settings) {
			SetConfig(setting.Split('=')[0], setting.Split('=')[1]);
		}
		Console.SetError(errors);
		CFSetup.dialogAnswer = null;
		CFPlugin.hostSettings[CF_ConfigSettings.SKIN] = "Onyx WS Night";
		CFPlugin.hostSettings[CF_ConfigSettings.LANGUAGE] = "English";
		CFPlugin.hostSettings[CF_ConfigSettings.CFMAIN_PLUGIN_X] = "0";
		CFPlugin.hostSettings[CF_ConfigSettings.CFMAIN_PLUGIN_Y] = "60";
		tv.MainForm = main;
		tv.CF_pluginInit();
		tv.TopLevel = false;
		main.Controls.Add(tv);
		main.Show();
		tv.CF_pluginShow();
		Application.DoEvents();
	}

	public tvslider Slider { get { return tv.Controls.OfType<tvslider>().Single(); } }
	public Panel VideoPanel { get { return tv.Controls.OfType<Panel>().Single(); } }
	public string Title { get { return Slider.Controls.OfType<Label>().Single().Text; } }

	public static string Config(string name)
	{
		XmlDocument config = new XmlDocument();
		config.Load("plugins/TV/config.xml");
		return config.SelectSingleNode("APPCONFIG/" + name).InnerText;
	}

	public static void SetConfig(string name, string value)
	{
		XmlDocument config = new XmlDocument();
		config.Load("plugins/TV/config.xml");
		config.SelectSingleNode("APPCONFIG/" + name).InnerText = value;
		config.Save("plugins/TV/config.xml");
	}

	/// <summary>Clicks the visible button of that name on the newest open form that has one.</summary>
	public static void Press(string name)
	{
		((Button)Application.OpenForms.Cast<Form>().Reverse().SelectMany(f => f.Controls.Find(name, true)).First(c => c.Visible)).PerformClick();
	}

	/// <summary>Types into the text box of the newest open form.</summary>
	public static void Type(string text)
	{
		Application.OpenForms.Cast<Form>().Last().Controls.OfType<TextBox>().Single().Text = text;
	}

	/// <summary>
	/// Calls open, which shows a modal screen, and runs the steps one a timer tick inside it, as a
	/// person would. A screen still open when the steps are done is aborted, so a test never hangs.
	/// Each step is posted rather than run in the tick, since Mono's timer does not tick again while
	/// a tick handler waits in a screen that the step opened.
	/// </summary>
	public static DialogResult Modal(Func<DialogResult> open, params Action[] steps)
	{
		Queue<Action> queue = new Queue<Action>(steps);
		Exception failure = null;
		SynchronizationContext context = SynchronizationContext.Current;
		using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 20 }) {
			timer.Tick += delegate {
				try {
					if (queue.Count > 0 && failure == null) {
						Action step = queue.Dequeue();
						context.Post(delegate {
							try {
								step();
							} catch (Exception e) {
								failure = failure ?? e;
							}
						}, null);
					} else {
						Form screen = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.DialogResult == DialogResult.None);
						if (screen != null) {
							screen.DialogResult = DialogResult.Abort;
						}
					}
				} catch (Exception e) {
					failure = failure ?? e;
				}
			};
			timer.Start();
			DialogResult result = open();
			Assert.Null(failure);
			return result;
		}
	}

	/// <summary>Raises the host's power-mode event, as the host does when the system reports one.</summary>
	public void PowerModeChanged(Microsoft.Win32.PowerModes mode)
	{
		Delegate handler = (Delegate)typeof(CFPlugin).GetField("CF_Event_powerModeChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tv);
		handler.DynamicInvoke(tv, new Microsoft.Win32.PowerModeChangedEventArgs(mode));
	}

	/// <summary>Delivers a window message to the plug-in, as the host's window system does.</summary>
	public void Message(int msg)
	{
		typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tv, new object[] { System.Windows.Forms.Message.Create(tv.Handle, msg, IntPtr.Zero, IntPtr.Zero) });
	}

	public void Dispose()
	{
		tv.CF_pluginClose();
		main.Dispose();
		Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
		string dir = Environment.CurrentDirectory;
		Environment.CurrentDirectory = home;
		Directory.Delete(dir, true);
		Assert.Equal("", errors.ToString());
	}
}
