/*
 * Shows live video from a capture device through the DirectX.Capture library inside a Centrafuse
 * plugin panel. An overlaid slider shows the current channel or source name. loadSettings is the
 * hub: it reconciles skin and language with the host, reads device, source, tuner and channel
 * settings from plugins/TV/config.xml, rebuilds the capture object and the sorted channel list
 * from channels.xml, then lays out the skin. Channel and source changes write their new index back
 * to config.xml straight away, so the next load restores them. CF_pluginInit must create the
 * slider, panel and timer before loadSettings uses them, and the setup dialog or a resume from
 * sleep reloads the settings and may rebuild everything.
 */
using System;
using System.Xml;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using System.Web;
using centrafuse;
using centrafuse.Plugins;
using System.IO;

public class TvPlugin : CFPlugin
{
	/// <summary>
	/// Setup dialog, held only while CF_pluginShowSetup has it open and null otherwise.
	/// </summary>
	private setup mysetup;
	/// <summary>
	/// Borderless, topmost black form sized to the plugin area; a click on it hides it again.
	/// </summary>
	public Form darkenscreen;
	
	/// <summary>
	/// Default frame width and height; loadSettings overwrites both from WIDTH and HEIGHT before
	/// setting capture.FrameSize.
	/// </summary>
	private int framewidth = 160;
	private int frameheight = 120;
	/// <summary>
	/// Device and source indexes read from config.xml; loadSettings range-checks each before use,
	/// and a video device index out of range means no capture object is created at all.
	/// </summary>
	private int audiodevice=0;
	private int videodevice=0;
	private int audiosource=0;
	private int videosource=0;
	private int tunesource=0;
	/// <summary>
	/// Frames per second, read from FRAMERATE.
	/// </summary>
	private double framerate=15;
	/// <summary>
	/// Channel file document, loaded again on every loadSettings that finds a valid video device.
	/// </summary>
	private XmlDocument channelXML = new XmlDocument();
	/// <summary>
	/// Position in channels, not a channel number, saved as CURRENTCHANNEL; with channels
	/// "2","4","7", a value of 1 means channel 4.
	/// </summary>
	private int currentchannel = 0;
	//Filters class instance
	private DirectX.Capture.Filters filters = new DirectX.Capture.Filters();

	/// <summary>
	/// Source that changeSource steps from; it is always taken from capture.VideoSource after a
	/// change.
	/// </summary>
	DirectX.Capture.Source currentsource = null;
	/// <summary>
	/// Channel numbers as strings, sorted in numeric order because the sort is done on ints before
	/// conversion.
	/// </summary>
	private ArrayList channels = new ArrayList();
	/// <summary>
	/// In-memory config.xml; edits are saved at once, and loadSettings replaces the whole document.
	/// </summary>
	private XmlDocument configxml = new XmlDocument();
	/// <summary>
	/// Source names in the same order as capture.VideoSources, so a position found by name also
	/// indexes that list.
	/// </summary>
	ArrayList videoSources = new ArrayList();
	
	// Capture instance
	public DirectX.Capture.Capture capture = null;
	
	/// <summary>
	/// Overlay with the title, shown and hidden by toggleControl and hideTimer.
	/// </summary>
	private tvslider mainslider;
	private System.Windows.Forms.Panel panelVideo;
	/// <summary>
	/// Hides the slider after the interval set in CF_pluginInit.
	/// </summary>
	public System.Windows.Forms.Timer hideTimer;

	/// <summary>
	/// Asks the host to pause audio while this plugin is used and marks it as a GUI plugin.
	/// </summary>
	public TvPlugin()
	{
		this.CF_pluginPauseAudioFlag = true; // pause audio when this app used
		this.CF_pluginName = "TV"; // the name of this plugin

		// turn on in case GUI					
		this.CF_pluginIsGUI = true;
	}

	/// <summary>
	/// Sends the visual key command first, then flips the slider; the timer runs only while the
	/// slider is shown, so a shown slider hides itself again.
	/// </summary>
	public void toggleControl() {
		CF_systemCommand(CF_Actions.KEY_VISUAL);
		if (this.mainslider.Visible == true) {
			this.hideTimer.Enabled = false;
			this.mainslider.hideSlider();
		} else {
			this.hideTimer.Enabled = true;
			this.mainslider.showSlider();
		}
	}
	
	/// <summary>
	/// Moves to the next list entry and wraps from the last to the first; tried counts attempts so
	/// the recursion stops once every entry has been tried. Example: with channels 2, 4, 7 and
	/// index 2, it tunes channel 2 and sets the index to 0.
	/// </summary>
	public void channelUp(int tried = 1) {
		if (capture != null)
			if ((capture.Tuner != null) && (channels.Count > 0))
				{
					if ((currentchannel + 1 < channels.Count)) {
						capture.Tuner.Channel = int.Parse(channels[currentchannel + 1].ToString());
						currentchannel += 1;
					} else {
						capture.Tuner.Channel = int.Parse(channels[0].ToString());
						currentchannel = 0;
					}
					// The tuner may not take the requested number; if the channel it reports
					// differs, this steps on to the next entry instead of showing a number that is
					// not tuned, until every entry has been tried once.
					if (int.Parse(channels[currentchannel].ToString()) != capture.Tuner.Channel) {
						if (tried < channels.Count) {
							channelUp(tried + 1);
						}
					} else {
						mainslider.updateMainTitle(channels[currentchannel].ToString(), true);
					}
					// The index is saved even when no entry was accepted by the tuner.
					configxml.SelectSingleNode("APPCONFIG/CURRENTCHANNEL").InnerText = currentchannel.ToString();
					configxml.Save("plugins/TV/config.xml");
				}
	}
	
	/// <summary>
	/// Mirror of channelUp: moves to the previous entry and wraps from the first to the last.
	/// </summary>
	public void channelDown(int tried = 1) {
		if (capture != null)
			if ((capture.Tuner != null) && (channels.Count > 0))
				{
					if (currentchannel - 1 >= 0) {
						capture.Tuner.Channel = int.Parse(channels[currentchannel - 1].ToString());
						currentchannel -= 1;
					} else if (channels.Count > 0) {
						capture.Tuner.Channel = int.Parse(channels[channels.Count - 1].ToString());
						currentchannel = channels.Count - 1;
					}
					// Same check as in channelUp: an entry the tuner does not accept is skipped by
					// moving down again, until every entry has been tried once.
					if (int.Parse(channels[currentchannel].ToString()) != capture.Tuner.Channel) {
						if (tried < channels.Count) {
							channelDown(tried + 1);
						}
					} else {
						mainslider.updateMainTitle(channels[currentchannel].ToString(), true);
					}
					configxml.SelectSingleNode("APPCONFIG/CURRENTCHANNEL").InnerText = currentchannel.ToString();
					configxml.Save("plugins/TV/config.xml");
				}
	}

	/// <summary>
	/// Clears the preview window so nothing is drawn into panelVideo; used on pause and before
	/// loadSettings disposes the capture.
	/// </summary>
	public void disableTV() {
		if (capture != null) {
			capture.PreviewWindow = null;
		}
	}

	/// <summary>
	/// Points the preview back at panelVideo and refreshes the title.
	/// </summary>
	public void enableTV() {
		if (capture != null) {
			capture.PreviewWindow = panelVideo;
			updateTitle();
		}
	}

	/// <summary>
	/// Cycles to the next video source by matching the current source name. Example: with sources
	/// A, B, C and current B, video becomes 2 and C is chosen; with current C, video is 3 and the
	/// source wraps to A. An unmatched name leaves video at -1 and the source unchanged.
	/// </summary>
	public void changeSource() {
		try {
			//Find current video filter name in list of all names
			int video = - 1;
			
			for (int i = 0; i < videoSources.Count; i++) {
				if (this.currentsource.Name == videoSources[i].ToString()) {
					video = i + 1;
					// Setting i to the count ends the loop at the first match.
					i = videoSources.Count;
				}
			}
			
			//assign new video filter
			if (capture != null) {
				
				if ((video != - 1) && (video < videoSources.Count)) {
					capture.VideoSource = capture.VideoSources[video];
				} else if ((video != - 1) && (video >= videoSources.Count) && (videoSources.Count > 0)) {
					capture.VideoSource = capture.VideoSources[0];
				}
				this.currentsource = capture.VideoSource;
			}
			this.updateTitle();
			// The wrap case saves 0, matching the selection of VideoSources[0] above.
			if ((video != - 1) && (video < videoSources.Count)) {
				configxml.SelectSingleNode("APPCONFIG/VIDEOSOURCE").InnerText = video.ToString();
			} else {
				configxml.SelectSingleNode("APPCONFIG/VIDEOSOURCE").InnerText = "0";
			}
			configxml.Save("plugins/TV/config.xml");
		} catch (Exception ex) {
			centrafuse.Plugins.CFTools.writeError(ex.Message, ex.StackTrace);
		}
	}

	/// <summary>
	/// Writes either the channel number or a source or device name into the slider title.
	/// </summary>
	public void updateTitle() {
		if (capture != null) {
			// Any source whose name contains "TUNER", in any case, shows the channel number with
			// the tuner flag set while the list holds the current channel; other sources, and a
			// tuner with no channel to show, show their own name.
			if ((capture.VideoSource != null) && (capture.VideoSource.Name.ToUpper().IndexOf("TUNER") != - 1) && (currentchannel < channels.Count)) {
				mainslider.updateMainTitle(channels[currentchannel].ToString(), true);
			} else if (capture.VideoSource != null) {
				mainslider.updateMainTitle(capture.VideoSource.Name, false);
			} else {
				// With no source selected, the device name is shown instead.
				mainslider.updateMainTitle(capture.VideoDevice.Name, false);
			}
		}
	}

	/// <summary>
	/// Turning Enabled off and on restarts the countdown, giving the full interval from now.
	/// </summary>
	public void resetTimer() {
		this.hideTimer.Enabled = false;
		this.hideTimer.Enabled = true;
	}

	#region Darken Screen
	/// <summary>
	/// Any click on the dark form hides it.
	/// </summary>
	private void darkenscreen_Click(object sender, System.EventArgs e) {
		darkenscreen.Visible = false;
	}
	#endregion

	/// <summary>
	/// Undoes what CF_pluginInit built and unhooks the same handlers it attached, so a following
	/// CF_pluginInit does not subscribe them twice. The capture is stopped here but not disposed;
	/// loadSettings disposes it when it rebuilds.
	/// </summary>
	private void cleanPlugin()
	{
		try {
			this.Controls.Clear();
			this.panelVideo.Dispose();
			
			if (this.darkenscreen != null) {
				// Removing with a new delegate instance works because delegates compare equal by
				// target and method.
				this.darkenscreen.Click -= new System.EventHandler(darkenscreen_Click);
				this.darkenscreen.Dispose();
				this.darkenscreen = null;
			}
			
			if (this.mainslider != null) {
				this.mainslider.Click -= new System.EventHandler(mainslider_Click);
				this.mainslider.DoubleClick -= new System.EventHandler(mainslider_Click);
				this.mainslider.Dispose();
				this.mainslider = null;
			}
			
			if (this.hideTimer != null) {
				this.hideTimer.Tick -= new System.EventHandler(hideTimer_Tick);
				this.hideTimer.Dispose();
				this.hideTimer = null;
			}

			//unwire power mode change
			CF_Event_powerModeChanged -= new PowerModeChangedEventHandler(tv_CF_Event_powerModeChanged);
			
			if (capture != null) {
				capture.Stop();
			}
			
		} catch (Exception ex) {
			centrafuse.Plugins.CFTools.writeError(ex.Message, ex.StackTrace);
		}
	}
	
	/// <summary>
	/// Everything in here gets called once when the plugin is loaded.
	/// </summary>
	public override void CF_pluginInit()
	{
		// The controls are built before loadSettings because it lays them out through
		// CF_localskinsetup and writes the slider title.
		try {
			#region initialization of objects
			// Layout is suspended while controls are added and resumed at the end without forcing
			// a layout pass.
			SuspendLayout();
			
			#region setting up video panel
			this.panelVideo = new System.Windows.Forms.Panel();
			this.panelVideo.BackColor = System.Drawing.Color.Black;
			#endregion
			
			#region setting up darkscreen
			
			//init darken screen form
			this.darkenscreen = new System.Windows.Forms.Form();
			this.darkenscreen.ShowInTaskbar = false;
			this.darkenscreen.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.darkenscreen.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.darkenscreen.TopMost = true;
			this.darkenscreen.Visible = false;
			this.darkenscreen.Click += new System.EventHandler(this.darkenscreen_Click);
			this.darkenscreen.BackColor = System.Drawing.Color.Black;
			#endregion
			
			#region settings up mainslider
			// The slider receives this plugin so it can call back into it.
			this.mainslider = new tvslider(this);
			this.mainslider.MainForm = this.MainForm;
			// A form must have TopLevel set to false before it can be added to Controls as a
			// child.
			this.mainslider.TopLevel = false;
			this.mainslider.Click+=new System.EventHandler(this.mainslider_Click);
			this.mainslider.DoubleClick+=new System.EventHandler(this.mainslider_Click);
			#endregion
			
			#region setting up hide timer
			this.hideTimer = new System.Windows.Forms.Timer();
			this.hideTimer.Enabled = true;
			// Ten seconds, in milliseconds.
			this.hideTimer.Interval = 10000;
			this.hideTimer.Tick+=new System.EventHandler(this.hideTimer_Tick);
			#endregion
			#endregion
			
			// load the settings from the config.xml file
			loadSettings();

			// power mode change event
			this.CF_Event_powerModeChanged += new PowerModeChangedEventHandler(tv_CF_Event_powerModeChanged);

			//add media controls to the user control
			this.Controls.Add(this.mainslider);
			// Added after the slider, so the slider stays in front of the video in the z-order.
			this.Controls.Add(this.panelVideo);
			ResumeLayout(false);

		}
		catch (Exception ex) {
			centrafuse.Plugins.CFTools.writeError(ex.Message, ex.StackTrace);
		}
	}

	/// <summary>
	/// Clears and reloads the skin, then offsets each control by the host's plugin origin. A plugin
	/// placed exactly at that origin gets a panel at 0,0.
	/// </summary>
	public override void CF_localskinsetup() {
		try {
			#region clear controls
			CF_clearControls();					// very important, clears all the controls - resets the skin
			#endregion

			CF_initSkin("plugins/TV/skins/" + this.currentSkin + "/skin.xml"); //load the skin for this plugin
			
			#region movement
			
			#region video panel
			this.panelVideo.Bounds = new System.Drawing.Rectangle(
					this.Bounds.X - int.Parse(CF_getConfigSetting(CF_ConfigSettings.CFMAIN_PLUGIN_X)),
					this.Bounds.Y - int.Parse(CF_getConfigSetting(CF_ConfigSettings.CFMAIN_PLUGIN_Y)),
					this.Bounds.Width,
					this.Bounds.Height);
			this.darkenscreen.Bounds = new System.Drawing.Rectangle(
					this.Bounds.X - int.Parse(CF_getConfigSetting(CF_ConfigSettings.CFMAIN_PLUGIN_X)),
					this.Bounds.Y - int.Parse(CF_getConfigSetting(CF_ConfigSettings.CFMAIN_PLUGIN_Y)),
					this.Bounds.Width,
					this.Bounds.Height);
			#endregion
			
			#region mainslider
			// The slider loads its own settings first; the origin offset is applied to whatever
			// Bounds it has afterwards.
			this.mainslider.loadSettings();
			this.mainslider.Bounds = new System.Drawing.Rectangle(
					this.mainslider.Bounds.X - int.Parse(CF_getConfigSetting(CF_ConfigSettings.CFMAIN_PLUGIN_X)),
					this.mainslider.Bounds.Y - int.Parse(CF_getConfigSetting(CF_ConfigSettings.CFMAIN_PLUGIN_Y)),
					this.mainslider.Bounds.Width,
					this.mainslider.Bounds.Height);
			#endregion
			#endregion
		}
		catch (Exception ex) {
			centrafuse.Plugins.CFTools.writeError(ex.Message, ex.StackTrace);
		}
	}

	/// <summary>
	/// Releases the capture and the timer, then disposes this control; errors are only logged.
	/// </summary>
	public override void CF_pluginClose() {
		try {
			if (capture != null) {
				capture.Dispose();
			}
			if (this.hideTimer != null) {
				this.hideTimer.Dispose();
			}
			
			this.Dispose();
		} catch (Exception ex) {
			centrafuse.Plugins.CFTools.writeError(ex.Message, ex.StackTrace);
		}
	}

	/// <summary>
	/// Restarts the hide countdown, shows the slider and reattaches the video preview.
	/// </summary>
	public override void CF_pluginShow() {
		this.resetTimer();
		this.Visible = true;
		this.mainslider.showSlider();
		this.enableTV();
	}

	/// <summary>
	/// Saves the host's language or skin only when the plugin has a matching file or folder; the
	/// following loadSettings then reconciles them again and also rebuilds the capture.
	/// </summary>
	public override void CF_pluginUpdateLanguageSkin(string language, string skin) {

		if (System.IO.File.Exists("plugins/TV/languages/" + language + ".xml") == true) {
			configxml.SelectSingleNode("/APPCONFIG/APPLANG").InnerText = HttpUtility.HtmlEncode(language);
			configxml.Save("plugins/TV/config.xml");
		}

		if (System.IO.Directory.Exists("plugins/TV/skins/" + skin) == true) {
			configxml.SelectSingleNode("/APPCONFIG/SKIN").InnerText = HttpUtility.HtmlEncode(skin);
			configxml.Save("plugins/TV/config.xml");
		}

		this.loadSettings();
	}

	/// <summary>
	/// called when settings are saved.
	/// </summary>
	public void reloadSettings() {
		// Remembers the old device so it can tell whether loadSettings switched to a different
		// one; if so, the whole plugin is torn down and built again.
		try {
			DirectX.Capture.Filter currentVideoDevice = null;
			if (capture != null) {
				currentVideoDevice = capture.VideoDevice;
			}

			loadSettings();
			//allows reinitialization if the video device needs to change.
			//only need to reinitialize if the source video device number has changed
			if ((capture != null) && (currentVideoDevice != capture.VideoDevice)) {
				cleanPlugin();
				CF_pluginInit();
			}

		} catch (Exception ex) {
			centrafuse.Plugins.CFTools.writeError(ex.Message, ex.StackTrace);
		}
	}
	
	/// <summary>
	/// Called when the plugins setup is double clicked by the user. Use this to pop up a form to setup the plugin
	/// </summary>
	public override DialogResult CF_pluginShowSetup(){
		// Cancel is returned if the dialog throws.
		DialogResult dr = DialogResult.Cancel;
		try {
			mysetup = new setup(this);
			mysetup.MainForm = this.MainForm;
			mysetup.setupSection();
			dr = mysetup.ShowDialog();
			if (dr == DialogResult.OK) {
				this.reloadSettings();
			}
			mysetup.Close();
			mysetup = null;
		} catch (Exception ex) {
			centrafuse.Plugins.CFTools.writeError(ex.Message, ex.StackTrace);
		}
		return dr;
	}

	/// <summary>
	/// Pausing only detaches the preview.
	/// </summary>
	public override void CF_pluginPause() {
		this.disableTV();
	}

	#region Media Specific

	/// <summary>
	/// Reconciles skin and language with the host, reads the numeric settings, rebuilds the capture
	/// and channel list, then lays out the display.
	/// </summary>
	public void loadSettings() {
		this.CF_loadConfig("plugins/TV/config.xml");

		//Initialize the config.xml document with the given one
		configxml = new XmlDocument();
		configxml.Load("plugins/TV/config.xml");

		//check skin settings
		if (this.CF_getConfigSetting(CF_ConfigSettings.SKIN).Trim().ToUpper() != this.pluginConfig.readPluginField("/APPCONFIG/SKIN").Trim().ToUpper()) {
			if (System.IO.Directory.Exists("plugins/TV/skins/" + this.CF_getConfigSetting(CF_ConfigSettings.SKIN))) {
				configxml.SelectSingleNode("/APPCONFIG/SKIN").InnerText = HttpUtility.HtmlEncode(this.CF_getConfigSetting(CF_ConfigSettings.SKIN));
				configxml.Save("plugins/TV/config.xml");
			} else if (System.IO.Directory.Exists("plugins/TV/skins/" + this.pluginConfig.readPluginField("/APPCONFIG/SKIN")) == false) {
				configxml.SelectSingleNode("/APPCONFIG/SKIN").InnerText = HttpUtility.HtmlEncode("Onyx WS Night");
				configxml.Save("plugins/TV/config.xml");
			}
			this.CF_loadConfig("plugins/TV/config.xml");
		} else {
			if (System.IO.Directory.Exists("plugins/TV/skins/" + this.pluginConfig.readPluginField("/APPCONFIG/SKIN")) == false) {
				configxml.SelectSingleNode("/APPCONFIG/SKIN").InnerText = HttpUtility.HtmlEncode("Onyx WS Night");
				configxml.Save("plugins/TV/config.xml");
				this.CF_loadConfig("plugins/TV/config.xml");
			}
		}
		this.currentSkin = this.pluginConfig.readPluginField("/APPCONFIG/SKIN");

		//check language setting
		if (this.CF_getConfigSetting(CF_ConfigSettings.LANGUAGE).Trim().ToUpper() != this.pluginConfig.readPluginField("/APPCONFIG/APPLANG").Trim().ToUpper()) {
			if (System.IO.File.Exists("plugins/TV/languages/" + this.CF_getConfigSetting(CF_ConfigSettings.LANGUAGE) + ".xml")) {
				configxml.SelectSingleNode("/APPCONFIG/APPLANG").InnerText = HttpUtility.HtmlEncode(this.CF_getConfigSetting(CF_ConfigSettings.LANGUAGE));
				configxml.Save("plugins/TV/config.xml");
			} else if (System.IO.File.Exists("plugins/TV/languages/" + this.pluginConfig.readPluginField("/APPCONFIG/APPLANG") + ".xml") == false) {
				configxml.SelectSingleNode("/APPCONFIG/APPLANG").InnerText = HttpUtility.HtmlEncode("English");
				configxml.Save("plugins/TV/config.xml");
			}
			this.CF_loadConfig("plugins/TV/config.xml");
		} else {
			if (System.IO.File.Exists("plugins/TV/languages/" + this.pluginConfig.readPluginField("/APPCONFIG/APPLANG") + ".xml") == false) {
				configxml.SelectSingleNode("/APPCONFIG/APPLANG").InnerText = HttpUtility.HtmlEncode("English");
				configxml.Save("plugins/TV/config.xml");
				this.CF_loadConfig("plugins/TV/config.xml");
			}
		}
		this.CF_loadLang("plugins/TV/languages/" + this.pluginConfig.readPluginField("/APPCONFIG/APPLANG") + ".xml");

		this.CF_pluginDisplayName = this.pluginLang.readPluginField("/APPLANG/TV/DISPLAYNAME");

		// A missing or non-numeric field throws here, outside the inner try, so the exception
		// reaches the caller's handler before any capture is rebuilt.
		framewidth = int.Parse(this.pluginConfig.readPluginField("/APPCONFIG/WIDTH"));
		frameheight = int.Parse(this.pluginConfig.readPluginField("/APPCONFIG/HEIGHT"));
		framerate = double.Parse(this.pluginConfig.readPluginField("/APPCONFIG/FRAMERATE"));
		audiodevice = int.Parse(this.pluginConfig.readPluginField("/APPCONFIG/AUDIODEVICE"));
		videodevice = int.Parse(this.pluginConfig.readPluginField("/APPCONFIG/VIDEODEVICE"));
		audiosource = int.Parse(this.pluginConfig.readPluginField("/APPCONFIG/AUDIOSOURCE"));
		videosource = int.Parse(this.pluginConfig.readPluginField("/APPCONFIG/VIDEOSOURCE"));
		tunesource = int.Parse(this.pluginConfig.readPluginField("/APPCONFIG/TUNESOURCE"));
		currentchannel = int.Parse(this.pluginConfig.readPluginField("/APPCONFIG/CURRENTCHANNEL"));

		//release previous capture instance if it exists
		try {
			if (capture != null) {
				this.disableTV();

				capture.Dispose();
				capture = null;
			}

			// A negative audio index still passes this check and gives a capture without audio.
			if ((videodevice >= 0) && (videodevice < this.filters.VideoInputDevices.Count) && (audiodevice < this.filters.AudioInputDevices.Count)) {
				int compressor = -1;
				// The first compressor whose name matches, in any case, is used; with no match the
				// library default stays.
				for (int i = 0; i < this.filters.VideoCompressors.Count; i++) {
					if (this.filters.VideoCompressors[i].Name.ToUpper() == "MICROSOFT VIDEO 1") {
						compressor = i;
						break;
					}
				}

				if ((audiodevice >= 0) && (audiodevice < this.filters.AudioInputDevices.Count)) {
					capture = new DirectX.Capture.Capture(this.filters.VideoInputDevices[videodevice], this.filters.AudioInputDevices[audiodevice]);
				} else {
					capture = new DirectX.Capture.Capture(this.filters.VideoInputDevices[videodevice], null);
				}
				if (compressor >= 0) {
					capture.VideoCompressor = this.filters.VideoCompressors[compressor];
				}

				//collect information on all devices and all source
				videoSources.Clear();
				for (int i = 0; i < capture.VideoSources.Count; i++) {
					videoSources.Add(capture.VideoSources[i].Name);
				}
				channels.Clear();
				//load channel file
				channelXML.Load("plugins/TV/channels.xml");
				XmlNodeList nodes = channelXML.SelectNodes("CHANNELS/CHANNEL");
				// Example: a file listing 7, 2, 4 gives channels "2","4","7"; duplicates are kept.
				int[] sortedchannels = new int[nodes.Count];
				for (int i = 0; i < sortedchannels.Length; i++) {
					sortedchannels[i] = int.Parse(nodes[i].SelectSingleNode("@NUM").Value);
				}
				Array.Sort(sortedchannels);
				for (int i = 0; i < sortedchannels.Length; i++) {
					channels.Add(sortedchannels[i].ToString());
				}
				// A saved index outside the list, as after channels were removed, falls back to
				// the first channel.
				if ((currentchannel < 0) || (currentchannel >= channels.Count)) {
					currentchannel = 0;
				}

				//set preview window
				capture.FrameSize = new Size(framewidth, frameheight);
				capture.FrameRate = framerate;
				// Saved sources outside the available range leave the device's own default
				// selected.
				if ((videosource >= 0) && (videosource < capture.VideoSources.Count)) {
					capture.VideoSource = capture.VideoSources[videosource];
				}
				if ((audiosource >= 0) && (audiosource < capture.AudioSources.Count)) {
					capture.AudioSource = capture.AudioSources[audiosource];
				}
				this.currentsource = capture.VideoSource;
				// The saved input type is applied only when it falls inside the enum's value
				// count, and the saved channel, if the list has one, is tuned with it.
				if ((capture.Tuner != null) && (tunesource >= 0) && (tunesource < Enum.GetValues(typeof(DirectX.Capture.TunerInputType)).Length)) {
					capture.Tuner.InputType = (DirectX.Capture.TunerInputType)tunesource;
					if (channels.Count > 0) {
						capture.Tuner.Channel = int.Parse(channels[currentchannel].ToString());
					}
				}
			}

		}
		catch (Exception ex) {
			centrafuse.Plugins.CFTools.writeError(ex.Message, ex.StackTrace);
		}
		
		#region set the plugin display
		try {
			// The display number is 1-based and falls back to 1 when missing, not a number or
			// not a connected screen; WndProc subtracts 1 to index the screen list.
			pluginDisplay = int.Parse(pluginConfig.readPluginField("/APPCONFIG/DISPLAY"));
			if ((pluginDisplay < 1) || (pluginDisplay > Screen.AllScreens.Length)) {
				pluginDisplay = 1;
			}
		} catch {
			pluginDisplay = 1;
		}
		#endregion
		
		// Layout runs after the skin has been reconciled, so it uses the chosen skin.
		this.CF_localskinsetup();

		if (this.mainslider != null) {
			// Blanks the title first; when there is no capture, updateTitle does nothing and the
			// title stays blank.
			this.mainslider.updateMainTitle("", true);
		}

		this.updateTitle();
	}

	#region mainslider
	/// <summary>
	/// When the interval elapses, only the slider is hidden.
	/// </summary>
	private void hideTimer_Tick(object sender, System.EventArgs e) {
		this.mainslider.hideSlider();
	}

	/// <summary>
	/// Clicks on the slider restart the countdown instead of hiding it.
	/// </summary>
	private void mainslider_Click(object sender, System.EventArgs e) {
		this.resetTimer();
	}
	#endregion

	#region event handlers
	/// <summary>
	/// Anything that the user does that is outside of the buttons and Timer controls is handled here. Needed for non-Centrafuse buttons or keyboard input.
	/// </summary>
	protected override void WndProc(ref System.Windows.Forms.Message m) {
		// Converts the cursor to coordinates relative to the plugin's screen and checks whether it
		// lies outside the slider rectangle offset by the plugin origin. Only outside it do the
		// three listed messages toggle the slider, and they are then not passed on; everything
		// else goes to the base handler.
		if ((Cursor.Position.X-Screen.AllScreens[pluginDisplay-1].Bounds.X < (this.mainslider.Bounds.X + int.Parse(CF_getConfigSetting(CF_ConfigSettings.CFMAIN_PLUGIN_X)))) || (Cursor.Position.X - Screen.AllScreens[pluginDisplay - 1].Bounds.X > (this.mainslider.Bounds.X + int.Parse(CF_getConfigSetting(CF_ConfigSettings.CFMAIN_PLUGIN_X)) + mainslider.Bounds.Width)) || ((Cursor.Position.Y - Screen.AllScreens[pluginDisplay - 1].Bounds.Y < (this.mainslider.Bounds.Y + int.Parse(CF_getConfigSetting(CF_ConfigSettings.CFMAIN_PLUGIN_Y)))) || (Cursor.Position.Y - Screen.AllScreens[pluginDisplay - 1].Bounds.Y > (this.mainslider.Bounds.Y + int.Parse(CF_getConfigSetting(CF_ConfigSettings.CFMAIN_PLUGIN_Y)) + mainslider.Bounds.Height)))) {
			if ((m.Msg == 0x0021) || (m.Msg == 0x0201) || (m.Msg == 0x0203)) {
				this.toggleControl();
				return;
			}
		}
		base.WndProc(ref m);
	}

	/// <summary>
	/// Only a resume triggers a reload, which rebuilds the capture after sleep.
	/// </summary>
	private void tv_CF_Event_powerModeChanged(object sender, PowerModeChangedEventArgs e) {
		if (e.Mode == PowerModes.Resume) {
			this.reloadSettings();
		}
	}
	#endregion
	#endregion

}
