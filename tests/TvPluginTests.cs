/*
 * Tests drive TvPlugin through a TestHost, which runs it in a fresh copy of the plugins folder,
 * optionally with config overrides. Each test acts by pressing named buttons, sending window
 * messages or raising power events, and it answers the setup dialogs through CFSetup.dialogAnswer.
 * It then checks the capture, the slider title and the saved config and channel files. Modal
 * screens are scripted as TestHost.Modal steps, and disposing the host fails a test if anything
 * reached the error log.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using centrafuse;
using centrafuse.Plugins;
using centrafuse.Plugins.CFControls;
using Microsoft.Win32;
using Xunit;

// channels.xml as shipped lists 12, 3, 7, 140, 5; the simulated tuner is on cable (1-125), so 140 is refused.
public class TvPluginTests
{
	[Fact]
	public void LoadOpensTheConfiguredDeviceAndTunesTheSavedChannelOfTheSortedList()
	{
		// CURRENTCHANNEL is an index into the sorted list 3, 5, 7, 12, 140, so 2 selects 7.
		using (TestHost host = new TestHost("CURRENTCHANNEL=2")) {
			Assert.Equal("TV Card", host.tv.capture.VideoDevice.Name);
			Assert.Equal("Microsoft Video 1", host.tv.capture.VideoCompressor.Name);
			Assert.Equal(7, host.tv.capture.Tuner.Channel);
			Assert.Equal("7", host.Title);
			// The expected bounds come from the skin file's TVSLIDER element, read by CF_initSkin.
			Assert.Equal(new System.Drawing.Rectangle(100, 400, 600, 120), host.Slider.Bounds);
		}
	}

	[Fact]
	public void ShowAttachesThePreviewToThePanelAndPauseTakesItAway()
	{
		using (TestHost host = new TestHost()) {
			Assert.Same(host.VideoPanel, host.tv.capture.PreviewWindow);
			host.tv.CF_pluginPause();
			Assert.Null(host.tv.capture.PreviewWindow);
			host.tv.CF_pluginShow();
			Assert.Same(host.VideoPanel, host.tv.capture.PreviewWindow);
		}
	}

	[Fact]
	public void HostLanguageAndSkinAreStoredOnlyWhereTheirFileOrFolderExists()
	{
		using (TestHost host = new TestHost()) {
			// The copies make a German language file and a Day skin folder exist, so the first
			// update is accepted; Klingon and Nowhere have neither, so the config keeps German and
			// Day.
			File.Copy("plugins/TV/languages/English.xml", "plugins/TV/languages/German.xml");
			Directory.CreateDirectory("plugins/TV/skins/Day");
			File.Copy("plugins/TV/skins/Onyx WS Night/skin.xml", "plugins/TV/skins/Day/skin.xml");
			CFPlugin.hostSettings[CF_ConfigSettings.LANGUAGE] = "German";
			CFPlugin.hostSettings[CF_ConfigSettings.SKIN] = "Day";
			host.tv.CF_pluginUpdateLanguageSkin("German", "Day");
			Assert.Equal("German", TestHost.Config("APPLANG"));
			Assert.Equal("Day", host.tv.currentSkin);

			CFPlugin.hostSettings[CF_ConfigSettings.LANGUAGE] = "Klingon";
			CFPlugin.hostSettings[CF_ConfigSettings.SKIN] = "Nowhere";
			host.tv.CF_pluginUpdateLanguageSkin("Klingon", "Nowhere");
			Assert.Equal("German", TestHost.Config("APPLANG"));
			Assert.Equal("Day", TestHost.Config("SKIN"));
		}
	}

	[Fact]
	public void PowerResumeReloadsTheSettingsAndSuspendDoesNot()
	{
		using (TestHost host = new TestHost()) {
			// Only the file changes here, so the capture stays at the shipped 30 fps until a
			// resume rereads it.
			TestHost.SetConfig("FRAMERATE", "25");
			host.PowerModeChanged(PowerModes.Suspend);
			Assert.Equal(30, host.tv.capture.FrameRate);
			host.PowerModeChanged(PowerModes.Resume);
			Assert.Equal(25, host.tv.capture.FrameRate);
		}
	}

	[Fact]
	public void SetupSavesAChoiceOnlyOnceOkIsConfirmed()
	{
		using (TestHost host = new TestHost()) {
			int confirmations = 0;
			// The first confirmation is cancelled (null) and the second accepted, while list
			// dialogs pick the item with value 25.
			CFSetup.dialogAnswer = (dialog, items) => dialog == CF_Dialogs.UNIVERSALTEXTBOX
				? (++confirmations == 1 ? null : new skinListboxItem("", ""))
				: items.Single(item => item.value == "25");
			// The first OK is cancelled, so FRAMERATE must still read 30 before the second OK
			// saves 25.
			Assert.Equal(DialogResult.OK, TestHost.Modal(host.tv.CF_pluginShowSetup,
				() => TestHost.Press("FORWARD"),
				() => TestHost.Press("BUTTON2"),
				() => TestHost.Press("OK"),
				() => Assert.Equal("30", TestHost.Config("FRAMERATE")),
				() => TestHost.Press("OK")));
			Assert.Equal(2, confirmations);
			Assert.Equal("25", TestHost.Config("FRAMERATE"));
			Assert.Equal(25, host.tv.capture.FrameRate);
		}
	}

	[Fact]
	public void SetupTakesANewVideoDeviceAtOnceAndCancelPutsTheOldOneBackAndDropsOtherEdits()
	{
		using (TestHost host = new TestHost("VIDEOSOURCE=2")) {
			// A list holding "USB Camera" gets it, and any other list gets the item with value 25.
			CFSetup.dialogAnswer = (dialog, items) => items.FirstOrDefault(item => item.text == "USB Camera") ?? items.Single(item => item.value == "25");
			Assert.Equal(DialogResult.Cancel, TestHost.Modal(host.tv.CF_pluginShowSetup,
				() => TestHost.Press("FORWARD"),
				() => TestHost.Press("BUTTON2"),
				() => TestHost.Press("BACK"),
				() => TestHost.Press("BUTTON2"),
				() => Assert.Equal("USB Camera", host.tv.capture.VideoDevice.Name),
				() => Assert.Equal("0", TestHost.Config("VIDEOSOURCE")),
				() => TestHost.Press("CANCEL")));
			// After Cancel, the device, source index 2 and frame rate all return to their values
			// from before the setup, even though the device switch and source reset were applied
			// at once.
			Assert.Equal("0", TestHost.Config("VIDEODEVICE"));
			Assert.Equal("2", TestHost.Config("VIDEOSOURCE"));
			Assert.Equal("TV Card", host.tv.capture.VideoDevice.Name);
			Assert.Same(host.tv.capture.VideoSources[2], host.tv.capture.VideoSource);
			Assert.Equal("30", TestHost.Config("FRAMERATE"));
		}
	}

	[Fact]
	public void ChannelEditorFromSetupSavesTheListThatThePluginThenTunesThrough()
	{
		using (TestHost host = new TestHost()) {
			// Every dialog, including confirmations, gets an empty answer, which counts as OK.
			CFSetup.dialogAnswer = (dialog, items) => new skinListboxItem("", "");
			Assert.Equal(DialogResult.OK, TestHost.Modal(host.tv.CF_pluginShowSetup,
				() => TestHost.Press("FORWARD"),
				() => TestHost.Press("BUTTON4"),
				() => TestHost.Type("9"),
				() => TestHost.Press("ADD"),
				() => TestHost.Type("9"),
				() => TestHost.Press("ADD"),
				() => TestHost.Type("x1"),
				() => TestHost.Press("ADD"),
				() => TestHost.Type(""),
				() => TestHost.Press("ADD"),
				() => Application.OpenForms.Cast<Form>().Last().Controls.OfType<ListBox>().Single().SelectedItem = "140",
				() => TestHost.Press("REMOVE"),
				() => TestHost.Press("SAVE"),
				() => TestHost.Press("OK")));
			XmlDocument channels = new XmlDocument();
			channels.Load("plugins/TV/channels.xml");
			// 9 was added once, the second 9, "x1" and "" were refused, and 140 was removed.
			Assert.Equal(new[] { "3", "5", "7", "9", "12" }, channels.SelectNodes("CHANNELS/CHANNEL/@NUM").Cast<XmlNode>().Select(n => n.Value));
			// Starting from index 0 (3), three steps up pass 5 and 7 and land on 9.
			TestHost.Press("CHANNELUP");
			TestHost.Press("CHANNELUP");
			TestHost.Press("CHANNELUP");
			Assert.Equal("9", host.Title);
		}
	}

	[Fact]
	public void ChannelEditorClosedWithoutSavingLeavesTheFile()
	{
		using (TestHost host = new TestHost()) {
			string before = File.ReadAllText("plugins/TV/channels.xml");
			channeledit form = new channeledit();
			form.MainForm = host.main;
			form.CF_pluginInit();
			// CLOSE gives Cancel, and the file must read byte for byte as before, despite the
			// added 9.
			Assert.Equal(DialogResult.Cancel, TestHost.Modal(form.ShowDialog,
				() => TestHost.Type("9"),
				() => TestHost.Press("ADD"),
				() => TestHost.Press("CLOSE")));
			form.Close();
			Assert.Equal(before, File.ReadAllText("plugins/TV/channels.xml"));
		}
	}

	[Fact]
	public void ChannelButtonsWrapAtBothEndsSkipARefusedChannelAndSaveTheIndex()
	{
		using (TestHost host = new TestHost()) {
			// From 3, down wraps to the end, and 140 (past the cable limit of 125) is skipped, so
			// the tuner takes 12 at index 3.
			TestHost.Press("CHANNELDOWN");
			Assert.Equal("12", host.Title);
			Assert.Equal(12, host.tv.capture.Tuner.Channel);
			Assert.Equal("3", TestHost.Config("CURRENTCHANNEL"));
			// From 12, up skips 140 and wraps to 3 at index 0.
			TestHost.Press("CHANNELUP");
			Assert.Equal("3", host.Title);
			Assert.Equal("0", TestHost.Config("CURRENTCHANNEL"));
			TestHost.Press("CHANNELUP");
			Assert.Equal(5, host.tv.capture.Tuner.Channel);
		}
	}

	[Fact]
	public void ASavedIndexPastTheListTunesTheFirstAndChannelButtonsStopWhenNoEntryIsTaken()
	{
		// Index 9 lies past the five entries, so the first channel, 3, is tuned.
		using (TestHost host = new TestHost("CURRENTCHANNEL=9")) {
			Assert.Equal("3", host.Title);
			// Neither 140 nor 150 fits the cable range, so no entry is taken, and the title still
			// reads 140 after up and down.
			File.WriteAllText("plugins/TV/channels.xml", "<CHANNELS><CHANNEL NUM=\"140\" /><CHANNEL NUM=\"150\" /></CHANNELS>");
			host.tv.reloadSettings();
			TestHost.Press("CHANNELUP");
			TestHost.Press("CHANNELDOWN");
			Assert.Equal("140", host.Title);

			// With an empty list, the title falls back to the source name, and both channel calls
			// must return without throwing.
			File.WriteAllText("plugins/TV/channels.xml", "<CHANNELS />");
			host.tv.reloadSettings();
			Assert.Equal("Video Tuner", host.Title);
			host.tv.channelUp();
			host.tv.channelDown();
		}
	}

	[Fact]
	public void SourceButtonCyclesTheSourcesAndSavesTheIndex()
	{
		using (TestHost host = new TestHost()) {
			// Index 1 is Video Composite, which has no tuner, so the channel buttons are disabled;
			// two more presses wrap to index 0, where the title shows channel 3 again.
			TestHost.Press("SOURCE");
			Assert.Equal("Video Composite", host.Title);
			Assert.False(host.Slider.Controls["CHANNELUP"].Enabled);
			Assert.Equal("1", TestHost.Config("VIDEOSOURCE"));
			TestHost.Press("SOURCE");
			TestHost.Press("SOURCE");
			Assert.Equal("3", host.Title);
			Assert.True(host.Slider.Controls["CHANNELUP"].Enabled);
			Assert.Equal("0", TestHost.Config("VIDEOSOURCE"));
		}
	}

	[Fact]
	public void AClickOutsideTheSliderTogglesItAndTheTimerHidesIt()
	{
		using (TestHost host = new TestHost()) {
			Cursor.Position = new System.Drawing.Point(400, 500);
			// 0x0201 is a left-button press; the first shows the slider, the second hides it, and
			// 0x0021 (mouse activation) shows it again.
			host.Message(0x0201);
			Assert.True(host.Slider.Visible);
			Cursor.Position = new System.Drawing.Point(400, 200);
			host.Message(0x0201);
			Assert.False(host.Slider.Visible);
			host.Message(0x0021);
			Assert.True(host.Slider.Visible);

			// A 10 ms interval lets the hide timer fire within the loop's roughly one second of
			// polling.
			host.tv.hideTimer.Interval = 10;
			for (int i = 0; i < 200 && host.Slider.Visible; i++) {
				System.Threading.Thread.Sleep(5);
				Application.DoEvents();
			}
			Assert.False(host.Slider.Visible);

			TestHost.SetConfig("DISPLAY", "2");
			host.tv.reloadSettings();
			host.Message(0x0201);
			Assert.True(host.Slider.Visible);
		}
	}

	[Fact]
	public void DarkenCoversTheScreenUntilItIsClicked()
	{
		using (TestHost host = new TestHost()) {
			TestHost.Press("DARKEN");
			Assert.True(host.tv.darkenscreen.Visible);
			// OnClick is protected, so it is invoked by reflection to click the darkened cover.
			typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host.tv.darkenscreen, new object[] { EventArgs.Empty });
			Assert.False(host.tv.darkenscreen.Visible);
		}
	}
}
