// The example host: a stand-in for the car-PC front end that loads the plug-in, which can't be had here.
// It fills the host's settings, embeds the TV plug-in in its main window below a bar with the host's
// Setup, Pause and Show, and closes the plug-in on exit. Run it from its own folder (bin/).
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using centrafuse.Plugins;

public static class Host
{
	[STAThread]
	public static void Main()
	{
		Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
		CFPlugin.hostSettings[CF_ConfigSettings.SKIN] = "Onyx WS Night";
		CFPlugin.hostSettings[CF_ConfigSettings.LANGUAGE] = "English";
		CFPlugin.hostSettings[CF_ConfigSettings.CFMAIN_PLUGIN_X] = "0";
		CFPlugin.hostSettings[CF_ConfigSettings.CFMAIN_PLUGIN_Y] = "60";

		Form main = new Form { Text = "Host", ClientSize = new Size(800, 600), BackColor = Color.DimGray, StartPosition = FormStartPosition.Manual, Location = Point.Empty };
		TvPlugin tv = new TvPlugin();
		tv.MainForm = main;
		tv.CF_pluginInit();
		tv.TopLevel = false;
		main.Controls.Add(tv);
		tv.CF_pluginShow();

		FlowLayoutPanel bar = new FlowLayoutPanel { Bounds = new Rectangle(0, 0, 800, 60) };
		Button setup = new Button { Text = "Setup", Size = new Size(120, 50) };
		// Back from its setup screen, the host shows the plug-in again.
		setup.Click += delegate { tv.CF_pluginShowSetup(); tv.CF_pluginShow(); };
		Button pause = new Button { Text = "Pause", Size = new Size(120, 50) };
		pause.Click += delegate { tv.CF_pluginPause(); };
		Button show = new Button { Text = "Show", Size = new Size(120, 50) };
		show.Click += delegate { tv.CF_pluginShow(); };
		bar.Controls.AddRange(new Control[] { setup, pause, show });
		main.Controls.Add(bar);
		main.FormClosing += delegate { tv.CF_pluginClose(); };
		Application.Run(main);
	}
}
