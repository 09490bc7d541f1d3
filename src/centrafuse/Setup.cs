/*
 * Runs a three-page settings screen for a TV capture plugin on top of the CFSetup base. The
 * constructor wires the button events and loads the plugin's config and language files twice: once
 * through the base loaders, which supply label text, and once into two XmlDocuments that the
 * handlers edit in memory. setupSection draws the first page. loadSetupPage then enables the
 * buttons for currentpage and calls readConfig, which fills labels and button texts from
 * configxml; forward and back keep currentpage within 1 to totalpages. Most choices stay in memory
 * until OK saves both documents whole. A new video device is handled differently: it is written to
 * disk at once and the plugin is reloaded, and its earlier values are kept so that cancel can
 * write them back.
 */
using System;
using System.Web;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using DirectX.Capture;
using centrafuse.Plugins;
using centrafuse.Plugins.CFControls;
using System.Collections.Generic;
namespace centrafuse
{
    /// <summary>
    /// Holds the page number and the working config and language documents that every handler
    /// shares. The constructor only wires events and loads files; setupSection is what builds and
    /// shows the first page.
    /// </summary>
    public class setup : CFSetup
    {

        #region "Variables / Constructor"

        /// <summary>
        /// Owning plugin. Its capture object supplies the video and audio source lists, and its
        /// reloadSettings applies device changes. capture may be null; every source lookup then
        /// shows NONE or skips its dialog.
        /// </summary>
        private TvPlugin tvForm = null;
        /// <summary>
        /// Upper bound used by the forward handler. Only pages 1 to 3 have cases in loadSetupPage,
        /// readConfig and the button handlers, so a new page needs a case in each of them.
        /// </summary>
        private int totalpages = 3; //Total pages to display
        /// <summary>
        /// Page number, starting at 1. It selects which branch runs in loadSetupPage, readConfig
        /// and every button handler.
        /// </summary>
        private int currentpage = 1; //Current page displayed
        /// <summary>
        /// Device enumeration. A device's position in VideoInputDevices or AudioInputDevices is the
        /// number stored in VIDEODEVICE or AUDIODEVICE.
        /// </summary>
        private Filters filters = new Filters();
        /// <summary>
        /// Set once a new video device has been written to disk. The cancel handler checks it to
        /// decide whether those on-disk values must be restored.
        /// </summary>
        private bool devicechange = false;
        /// <summary>
        /// Decoded VIDEODEVICE text as it was before the first video device change in this session.
        /// It stays null if no change was made.
        /// </summary>
        private string oldvideodevice = null;
        /// <summary>
        /// VIDEOSOURCE value from before the first device change. It is needed because a device
        /// change also resets this field to "0".
        /// </summary>
        private string oldvideosource = null;
        /// <summary>
        /// AUDIOSOURCE value from before the first device change. It is needed because a device
        /// change also resets this field to "0".
        /// </summary>
        private string oldaudiosource = null; 
        /// <summary>
        /// Working copy of config.xml. Handlers write into it, readConfig reads from it, OK saves
        /// it whole, and saveDeviceSettings copies only three of its fields to disk early.
        /// </summary>
        private XmlDocument configxml = new XmlDocument();
        /// <summary>
        /// Working copy of the language file. The only field setup edits is the TV display name,
        /// and OK saves it back.
        /// </summary>
        private XmlDocument languagexml = new XmlDocument();

        /// <summary>
        /// Event wiring comes first, then the base loaders, then the two editable copies. The
        /// language path is built from the APPLANG field read through pluginConfig; for example,
        /// APPLANG "English" gives plugins/TV/languages/English.xml. All paths are relative to the
        /// working directory.
        /// </summary>
        public setup(TvPlugin pForm)
        {
            tvForm = pForm;
            buildControls();
            CF_loadConfig("plugins/TV/config.xml");
            CF_loadLang("plugins/TV/languages/" + pluginConfig.readPluginField("/APPCONFIG/APPLANG") + ".xml");
            // The same files are loaded again into editable documents, so that handlers change
            // these copies rather than the pluginConfig and pluginLang readers used for label
            // text.
            configxml.Load("plugins/TV/config.xml");
            languagexml.Load("plugins/TV/languages/" + pluginConfig.readPluginField("/APPCONFIG/APPLANG") + ".xml");
        }
        #endregion

        /// <summary>
        /// Builds the base setup UI, shows the current page and relabels the OK and Cancel buttons
        /// as save and cancel using language text.
        /// </summary>
        public void setupSection()
        {
            //Build buttons and build controls
            buildSetup();
            loadSetupPage();
            CF_updateButtonText("OK", LanguageReader.getText("APPLANG/BUTTONS/SAVE"));
            CF_updateButtonText("CANCEL", LanguageReader.getText("APPLANG/BUTTONS/CANCEL"));

            //Set Title
            CF_updateText("TITLE", pluginLang.readPluginField("/APPLANG/SETUP/HEADER"));
        }

        /// <summary>
        /// Enables buttons 1 to 4 on pages 1 and 2, and only buttons 1 and 2 on page 3. Buttons 5
        /// to 8 are never enabled. For a page outside 1 to 3 the button states are left unchanged,
        /// but the texts are still refreshed.
        /// </summary>
        private void loadSetupPage()
        {
            switch (currentpage)
            {
                case 1:
                    CF_setupButtons(SetupButtons.BUTTON1, true);
                    CF_setupButtons(SetupButtons.BUTTON2, true);
                    CF_setupButtons(SetupButtons.BUTTON3, true);
                    CF_setupButtons(SetupButtons.BUTTON4, true);
                    CF_setupButtons(SetupButtons.BUTTON5, false);
                    CF_setupButtons(SetupButtons.BUTTON6, false);
                    CF_setupButtons(SetupButtons.BUTTON7, false);
                    CF_setupButtons(SetupButtons.BUTTON8, false);
                    break;
                case 2:
                    CF_setupButtons(SetupButtons.BUTTON1, true);
                    CF_setupButtons(SetupButtons.BUTTON2, true);
                    CF_setupButtons(SetupButtons.BUTTON3, true);
                    CF_setupButtons(SetupButtons.BUTTON4, true);
                    CF_setupButtons(SetupButtons.BUTTON5, false);
                    CF_setupButtons(SetupButtons.BUTTON6, false);
                    CF_setupButtons(SetupButtons.BUTTON7, false);
                    CF_setupButtons(SetupButtons.BUTTON8, false);
                    break;
                case 3:
                    // Page 3 has only two settings: the display to use and the resolution.
                    CF_setupButtons(SetupButtons.BUTTON1, true);
                    CF_setupButtons(SetupButtons.BUTTON2, true);
                    CF_setupButtons(SetupButtons.BUTTON3, false);
                    CF_setupButtons(SetupButtons.BUTTON4, false);
                    CF_setupButtons(SetupButtons.BUTTON5, false);
                    CF_setupButtons(SetupButtons.BUTTON6, false);
                    CF_setupButtons(SetupButtons.BUTTON7, false);
                    CF_setupButtons(SetupButtons.BUTTON8, false);
                    break;
            }

            // Button texts are filled after the buttons are enabled, so each page redraws with its
            // own values.
            readConfig();
            // Shows the page counter; for example, page 2 gives the page prefix followed by "
            // 2/3".
            CF_updateText("PAGE", LanguageReader.getText("APPLANG/GENERIC/PAGE") + " " + currentpage + "/" + totalpages);
            Invalidate();
        }

        /// <summary>
        /// Subscribes every handler once. It is called only from the constructor, so each event
        /// runs its handler a single time.
        /// </summary>
        private void buildControls()
        {
            this.CFSetup_ok += new System.EventHandler(this.section1_CFSetup_ok);
            this.CFSetup_cancel += new System.EventHandler(this.section1_CFSetup_cancel);
            this.CFSetup_back += new System.EventHandler(this.section1_CFSetup_back);
            this.CFSetup_forward += new System.EventHandler(this.section1_CFSetup_forward);
            this.CFSetup_button1 += new System.EventHandler(this.section1_CFSetup_button1);
            this.CFSetup_button2 += new System.EventHandler(this.section1_CFSetup_button2);
            this.CFSetup_button3 += new System.EventHandler(this.section1_CFSetup_button3);
            this.CFSetup_button4 += new System.EventHandler(this.section1_CFSetup_button4);
            this.CFSetup_button5off += new System.EventHandler(this.section1_CFSetup_button5off);
            this.CFSetup_button5on += new System.EventHandler(this.section1_CFSetup_button5on);
            this.CFSetup_button6off += new System.EventHandler(this.section1_CFSetup_button6off);
            this.CFSetup_button6on += new System.EventHandler(this.section1_CFSetup_button6on);
            this.CFSetup_button7off += new System.EventHandler(this.section1_CFSetup_button7off);
            this.CFSetup_button7on += new System.EventHandler(this.section1_CFSetup_button7on);
            this.CFSetup_button8off += new System.EventHandler(this.section1_CFSetup_button8off);
            this.CFSetup_button8on += new System.EventHandler(this.section1_CFSetup_button8on);
        }

        /// <summary>
        /// For the current page, sets labels 1 to 8 and then the button texts from configxml. A
        /// stored device or source number is turned back into a name by scanning the current list.
        /// An exception from a missing node or a non-numeric value is logged, and the rest of the
        /// page is left unfilled.
        /// </summary>
        public void readConfig()
        {
            try
            {
                string text;
                int index;
                int i;

                switch (currentpage)
                {
                    case 1:

                        CF_updateText("LABEL1", pluginLang.readPluginField("/APPLANG/SETUP/DISPLAYNAME"));
                        CF_updateText("LABEL2", pluginLang.readPluginField("/APPLANG/SETUP/VIDEODEVICE"));
                        CF_updateText("LABEL3", pluginLang.readPluginField("/APPLANG/SETUP/AUDIODEVICE"));
                        CF_updateText("LABEL4", pluginLang.readPluginField("/APPLANG/SETUP/VIDEOSOURCE"));

                        CF_updateText("LABEL5", "");
                        CF_updateText("LABEL6", "");
                        CF_updateText("LABEL7", "");
                        CF_updateText("LABEL8", "");

                        CF_updateButtonText("BUTTON1", pluginLang.readPluginField("/APPLANG/TV/DISPLAYNAME"));

                        // NONE is the text shown when the stored number matches no list position,
                        // including the "-1" that the None choice stores.
                        text = pluginLang.readPluginField("/APPLANG/SETUP/NONE");
                        // For example, VIDEODEVICE "1" with two video devices shows the second
                        // device's name, while "-1" or "5" keeps NONE. A non-integer value throws
                        // FormatException.
                        index = int.Parse(HttpUtility.HtmlDecode(configxml.SelectSingleNode("/APPCONFIG/VIDEODEVICE").InnerText));
                        for (i = 0; i < filters.VideoInputDevices.Count; i++)
                        {
                            Filter deviceInfo = filters.VideoInputDevices[i];

                            if (index == i)
                            {
                                text = deviceInfo.Name;
                                break;
                            }
                        }

                        CF_updateButtonText("BUTTON2", text);

                        text = pluginLang.readPluginField("/APPLANG/SETUP/NONE");
                        // Same lookup for the audio device. Positions are counted in
                        // AudioInputDevices.
                        index = int.Parse(HttpUtility.HtmlDecode(configxml.SelectSingleNode("/APPCONFIG/AUDIODEVICE").InnerText));
                        for (i = 0; i < filters.AudioInputDevices.Count; i++)
                        {
                            Filter deviceInfo = filters.AudioInputDevices[i];

                            if (index == i)
                            {
                                text = deviceInfo.Name;
                                break;
                            }
                        }

                        CF_updateButtonText("BUTTON3", text);

                        text = pluginLang.readPluginField("/APPLANG/SETUP/NONE");
                        // Video source numbers are positions in the capture object's VideoSources.
                        // The index is parsed even when capture is null, so a bad value still
                        // throws.
                        index = int.Parse(HttpUtility.HtmlDecode(configxml.SelectSingleNode("/APPCONFIG/VIDEOSOURCE").InnerText));
                        // Without a capture object there is no source list, so the button shows
                        // NONE whatever number is stored.
                        if (tvForm.capture != null)
                        {
                            for (i = 0; i < tvForm.capture.VideoSources.Count; i++)
                            {
                                Source deviceInfo = tvForm.capture.VideoSources[i];

                                if (index == i)
                                {
                                    text = deviceInfo.Name;
                                    break;
                                }
                            }
                        }

                        CF_updateButtonText("BUTTON4", text);

                        break;

                    case 2:

                        CF_updateText("LABEL1", pluginLang.readPluginField("/APPLANG/SETUP/AUDIOSOURCE"));
                        CF_updateText("LABEL2", pluginLang.readPluginField("/APPLANG/SETUP/FRAMERATE"));
                        CF_updateText("LABEL3", pluginLang.readPluginField("/APPLANG/SETUP/TUNESOURCE"));
                        CF_updateText("LABEL4", pluginLang.readPluginField("/APPLANG/SETUP/SETUPCHANNELS"));

                        CF_updateText("LABEL5", "");
                        CF_updateText("LABEL6", "");
                        CF_updateText("LABEL7", "");
                        CF_updateText("LABEL8", "");

                        text = pluginLang.readPluginField("/APPLANG/SETUP/NONE");
                        // AUDIOSOURCE holds a position in capture.AudioSources, or "-1" when None
                        // was picked.
                        index = int.Parse(HttpUtility.HtmlDecode(configxml.SelectSingleNode("/APPCONFIG/AUDIOSOURCE").InnerText));
                        if (tvForm.capture != null)
                        {
                            for (i = 0; i < tvForm.capture.AudioSources.Count; i++)
                            {
                                Source deviceInfo = tvForm.capture.AudioSources[i];

                                if (index == i)
                                {
                                    text = deviceInfo.Name;
                                    break;
                                }
                            }
                        }
                        CF_updateButtonText("BUTTON1", text);

                        // Fallback text used when FRAMERATE matches none of the cases below; an
                        // unmatched value shows "30".
                        string framerate = "30";

                        // The case strings must equal the values stored by button 2 on page 2. For
                        // example, "29.997" is shown as "29.997 fps (NTSC)".
                        switch (HttpUtility.HtmlDecode(configxml.SelectSingleNode("/APPCONFIG/FRAMERATE").InnerText))
                        {
                            case "15": framerate = "15 fps";
                                break;
                            case "24": framerate = "24 fps (Film)";
                                break;
                            case "25": framerate = "25 fps (PAL)";
                                break;
                            case "29.997": framerate = "29.997 fps (NTSC)";
                                break;
                            case "30": framerate = "30 fps (~NTSC)";
                                break;
                            case "59.994": framerate = "59.994 fps (2xNTSC)";
                                break;
                        }

                        CF_updateButtonText("BUTTON2", framerate);


                        // Blank unless TUNESOURCE is "0" (cable) or "1" (antenna). The "-1" stored
                        // by the None choice also leaves it blank.
                        string tunetext = "";
                        switch (HttpUtility.HtmlDecode(configxml.SelectSingleNode("/APPCONFIG/TUNESOURCE").InnerText))
                        {
                            case "0": 
                                tunetext = pluginLang.readPluginField("/APPLANG/SETUP/CABLE"); 
                                break;
                            case "1": 
                                tunetext = pluginLang.readPluginField("/APPLANG/SETUP/ANTENNA"); 
                                break;
                        }
                        CF_updateButtonText("BUTTON3", tunetext);

                        // Button 4 on page 2 starts the channel editor instead of holding a value,
                        // so it shows a fixed prompt.
                        CF_updateButtonText("BUTTON4", pluginLang.readPluginField("/APPLANG/SETUP/CLICKTOSETUP"));
                        break;

                    case 3:
                        CF_updateText("LABEL1", pluginLang.readPluginField("/APPLANG/SETUP/TVDISPLAY"));
                        CF_updateText("LABEL2", LanguageReader.getText("APPLANG/SETUP/RESOLUTIONLBL"));

                        CF_updateText("LABEL3", "");
                        CF_updateText("LABEL4", "");
                        CF_updateText("LABEL5", "");
                        CF_updateText("LABEL6", "");
                        CF_updateText("LABEL7", "");
                        CF_updateText("LABEL8", "");

                        // For example, DISPLAY "2" shows the display prefix followed by "2". WIDTH
                        // "640" and HEIGHT "480" show as "640x480". These three fields are read
                        // without HtmlDecode.
                        CF_updateButtonText("BUTTON1", LanguageReader.getText("APPLANG/SETUP/DISPLAY") + configxml.SelectSingleNode("/APPCONFIG/DISPLAY").InnerText);
                        CF_updateButtonText("BUTTON2", configxml.SelectSingleNode("/APPCONFIG/WIDTH").InnerText + "x" + configxml.SelectSingleNode("/APPCONFIG/HEIGHT").InnerText);
                        // Buttons 3 and 4 are disabled on page 3, so their texts are cleared.
                        CF_updateButtonText("BUTTON3", "");
                        CF_updateButtonText("BUTTON4", "");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs the error and leaves the page partly filled; setup itself stays open.
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks for confirmation first. Only on OK does it save both documents whole over their
        /// files and return OK. Declining keeps the edits in memory and leaves setup open.
        /// </summary>
        private void section1_CFSetup_ok(object sender, System.EventArgs e)
        {
            object buttonTag;
            string resultvalue;
            string resulttext;

            try
            {
                if (CF_systemDisplayDialog(CF_Dialogs.UNIVERSALTEXTBOX, pluginLang.readPluginField("/APPLANG/SETUP/OVERWRITETEXT"), null, null,
                    out resultvalue, out resulttext, out buttonTag, null) == DialogResult.OK)
                {
                    // The full save also rewrites the device fields that saveDeviceSettings may
                    // already have written, using the same values.
                    configxml.Save("plugins/TV/config.xml");
                    // The file name comes from configxml's APPLANG. No handler here changes that
                    // field, so the same language file that was loaded is overwritten.
                    languagexml.Save("plugins/TV/languages/" +
                        configxml.SelectSingleNode("/APPCONFIG/APPLANG").InnerText + ".xml");
                    DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Unsaved edits are lost because configxml is never saved on this path. The only exception
        /// is a video device change that was already written to disk: it is undone here.
        /// </summary>
        private void section1_CFSetup_cancel(object sender, System.EventArgs e)
        {
            // Each old value is null until the first device change captures it, so the null checks
            // only matter if devicechange is set some other way.
            if (devicechange)
            {
                // we get here when the menu device settings are not submitted
                // so we need to restore the original settings the options menu
                // changed
                if (oldvideodevice != null)
                {
                    configxml.SelectSingleNode("/APPCONFIG/VIDEODEVICE").InnerText = oldvideodevice;
                }
                if (oldvideosource != null)
                {
                    configxml.SelectSingleNode("/APPCONFIG/VIDEOSOURCE").InnerText = oldvideosource;
                }
                if (oldaudiosource != null)
                {
                    configxml.SelectSingleNode("/APPCONFIG/AUDIOSOURCE").InnerText = oldaudiosource;
                }
                // Writes the restored values to disk before reloading the plugin, so the reload
                // happens after the file again holds the old device and sources.
                saveDeviceSettings();
                tvForm.reloadSettings();
            }

            // Returns Cancel to the caller whether or not anything was restored.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Writes the video device and the video and audio source from configxml to config.xml and
        /// leaves the rest of the file as it is, so other edits still wait for OK.
        /// </summary>
        private void saveDeviceSettings()
        {
            // Reads the file fresh from disk, so only the three fields below change and other
            // in-memory edits still wait for OK. A missing node makes SelectSingleNode return
            // null, and the assignment then throws.
            XmlDocument savedxml = new XmlDocument();
            savedxml.Load("plugins/TV/config.xml");
            // These are exactly the fields that button 2 on page 1 changes together.
            foreach (string field in new string[] { "VIDEODEVICE", "VIDEOSOURCE", "AUDIOSOURCE" })
            {
                // The in-memory text is copied as it is, without decoding or encoding, so the file
                // gets the same text that configxml holds.
                savedxml.SelectSingleNode("/APPCONFIG/" + field).InnerText = configxml.SelectSingleNode("/APPCONFIG/" + field).InnerText;
            }
            savedxml.Save("plugins/TV/config.xml");
        }

        /// <summary>
        /// On the last page nothing happens, and the page is not redrawn.
        /// </summary>
        private void section1_CFSetup_forward(object sender, System.EventArgs e)
        {
            //Move forward through setup
            if (currentpage + 1 <= totalpages)
            {
                currentpage = currentpage + 1;
                loadSetupPage();
            }
        }

        /// <summary>
        /// Stops at page 1; going back from the first page does nothing.
        /// </summary>
        private void section1_CFSetup_back(object sender, System.EventArgs e)
        {
            //Move backwards through setup
            if (currentpage - 1 > 0)
            {
                currentpage = currentpage - 1;
                loadSetupPage();
            }
        }

        /// <summary>
        /// Page 1 edits the display name in the language document, page 2 picks the audio source,
        /// and page 3 picks the monitor. Each value is kept in memory until OK.
        /// </summary>
        private void section1_CFSetup_button1(object sender, System.EventArgs e)
        {
            object buttonTag;
            string resultvalue;
            string resulttext;

            try
            {
                if (currentpage == 1)
                {
                    //This is the keyboard dialog that prompts the user to type something below
                    //GENERAL CODE: Used to display a virtual keyboard for user setup
                    if (CF_systemDisplayDialog(CF_Dialogs.UNIVERSALKEYBOARD, pluginLang.readPluginField("/APPLANG/SETUP/BUTTON1TEXT"),
                        CF_getButtonText("BUTTON1"), null, out resultvalue, out resulttext, out buttonTag, null) == DialogResult.OK)
                    {
                        // The button shows the raw text, and the language document stores it
                        // HTML-encoded.
                        CF_updateButtonText("BUTTON1", resultvalue);
                        languagexml.SelectSingleNode("/APPLANG/TV/DISPLAYNAME").InnerText = HttpUtility.HtmlEncode(resultvalue);
                    }
                }
                else if (currentpage == 2)
                {
                    // The list starts with None ("-1"), followed by each audio source with its
                    // position as its value. Without a capture object no dialog is shown.
                    List<skinListboxItem> things = new List<skinListboxItem>();
                    if (tvForm.capture != null)
                    {
                        things.Add(new skinListboxItem(pluginLang.readPluginField("/APPLANG/SETUP/NONE"), "-1"));
                        for (int i = 0; i < tvForm.capture.AudioSources.Count; i++)
                        {
                            Source deviceInfo = tvForm.capture.AudioSources[i];
                            things.Add(new skinListboxItem(deviceInfo.Name, i.ToString()));
                        }
                        //This is the listbox dialog that prompts the user to select from something in the list below
                        //GENERAL CODE: List form of virtual keyboard - Used to select a value from a list (e.g. choose a vehicle from a list of available vehicles)
                        if (CF_systemDisplayDialog(CF_Dialogs.UNIVERSALLIST, pluginLang.readPluginField("/APPLANG/SETUP/BUTTON5TEXT"),
                            pluginLang.readPluginField("/APPLANG/SETUP/AUDIOSOURCES"), CF_getButtonText("BUTTON1"), out resultvalue, out resulttext, out buttonTag,
                            things.ToArray()) == DialogResult.OK)
                        {
                            // The stored value is the source position.
                            CF_updateButtonText("BUTTON1", resulttext);
                            // For example, picking the second source stores "1". readConfig later
                            // parses this and maps it back to that source's name.
                            configxml.SelectSingleNode("/APPCONFIG/AUDIOSOURCE").InnerText = HttpUtility.HtmlEncode(resultvalue);
                        }
                    }
                }
                else if (currentpage == 3)
                {
                    // One entry per attached screen, numbered from 1. For example, two monitors
                    // give values "1" and "2". This matches the number readConfig shows after the
                    // display prefix.
                    skinListboxItem[] things = new skinListboxItem[Screen.AllScreens.Length];
                    for (int i = 0; i < Screen.AllScreens.Length; i++)
                    {
                        things[i] = new skinListboxItem(LanguageReader.getText("APPLANG/SETUP/DISPLAY") + (i + 1), (i + 1).ToString());
                    }
                    //This is the listbox dialog that prompts the user to select from something in the list below
                    //GENERAL CODE: List form of virtual keyboard - Used to select a value from a list (e.g. choose a vehicle from a list of available vehicles)
                    if (CF_systemDisplayDialog(CF_Dialogs.UNIVERSALLIST, LanguageReader.getText("APPLANG/SETUP/SELECTDISPLAYTEXT"),
                            LanguageReader.getText("APPLANG/SETUP/DISPLAYS"), CF_getButtonText("BUTTON1"), out resultvalue, out resulttext, out buttonTag,
                            things, true, true, true, false, false, false, 1) == DialogResult.OK)
                    {
                        // The shown text is the one readConfig writes, and the stored value the
                        // display number.
                        CF_updateButtonText("BUTTON1", resulttext);
                        // Encoded like the other fields, although readConfig reads DISPLAY without
                        // decoding.
                        configxml.SelectSingleNode("/APPCONFIG/DISPLAY").InnerText = HttpUtility.HtmlEncode(resultvalue);
                    }
                }
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Page 1 picks the video device, which is written to disk and applied at once. Page 2
        /// picks the frame rate and page 3 the resolution; both stay in memory until OK.
        /// </summary>
        private void section1_CFSetup_button2(object sender, System.EventArgs e)
        {
            object buttonTag;
            string resultvalue;
            string resulttext;

            try
            {
                if (currentpage == 1)
                {
                    // None ("-1") comes first, then each video input device with its position as
                    // its value. This is the number readConfig parses back into a name.
                    List<skinListboxItem> things = new List<skinListboxItem>();
                    things.Add(new skinListboxItem(pluginLang.readPluginField("/APPLANG/SETUP/NONE"), "-1"));
                    for (int i = 0; i < filters.VideoInputDevices.Count; i++)
                    {
                        Filter deviceInfo = filters.VideoInputDevices[i];
                        things.Add(new skinListboxItem(deviceInfo.Name, i.ToString()));
                    }

                    //This is the listbox dialog that prompts the user to select from something in the list below
                    //GENERAL CODE: List form of virtual keyboard - Used to select a value from a list (e.g. choose a vehicle from a list of available vehicles)
                    if (CF_systemDisplayDialog(CF_Dialogs.UNIVERSALLIST, pluginLang.readPluginField("/APPLANG/SETUP/BUTTON2TEXT"),
                        pluginLang.readPluginField("/APPLANG/SETUP/VIDEODEVICES"), CF_getButtonText("BUTTON2"), out resultvalue, out resulttext, out buttonTag,
                        things.ToArray()) == DialogResult.OK)
                    {
                        // Old values are captured only before the first change, so after several
                        // changes cancel still restores the state from before setup opened.
                        if (!devicechange)
                        {
                            oldvideodevice = HttpUtility.HtmlDecode(configxml.SelectSingleNode("/APPCONFIG/VIDEODEVICE").InnerText);
                            oldvideosource = HttpUtility.HtmlDecode(configxml.SelectSingleNode("/APPCONFIG/VIDEOSOURCE").InnerText);
                            oldaudiosource = HttpUtility.HtmlDecode(configxml.SelectSingleNode("/APPCONFIG/AUDIOSOURCE").InnerText);
                        }
                        devicechange = true;

                        CF_updateButtonText("BUTTON2", resulttext);
                        // The sources are reset to "0", the first entry, because the stored
                        // positions referred to the previous device's source lists.
                        configxml.SelectSingleNode("/APPCONFIG/VIDEODEVICE").InnerText = HttpUtility.HtmlEncode(resultvalue);
                        configxml.SelectSingleNode("/APPCONFIG/VIDEOSOURCE").InnerText = "0";
                        configxml.SelectSingleNode("/APPCONFIG/AUDIOSOURCE").InnerText = "0";
                        // Writes the three device fields to disk and reloads the plugin.
                        // readConfig then redraws page 1, so the source button reflects the new
                        // device's capture sources.
                        saveDeviceSettings();
                        tvForm.reloadSettings();
                        this.readConfig();
                    }
                }
                else if (currentpage == 2)
                {
                    // The values are the exact strings that readConfig's frame rate switch
                    // matches, so a saved choice shows the same label again.
                    skinListboxItem[] things = new skinListboxItem[]{
                        new skinListboxItem("15 fps", "15"),
                        new skinListboxItem("24 fps (Film)", "24"),
                        new skinListboxItem("25 fps (PAL)", "25"),
                        new skinListboxItem("29.997 fps (NTSC)", "29.997"),
                        new skinListboxItem("30 fps (~NTSC)", "30"),
                        new skinListboxItem("59.994 fps (2xNTSC)", "59.994")
                    };
                    //This is the listbox dialog that prompts the user to select from something in the list below
                    //GENERAL CODE: List form of virtual keyboard - Used to select a value from a list (e.g. choose a vehicle from a list of available vehicles)
                    if (CF_systemDisplayDialog(CF_Dialogs.UNIVERSALLIST, pluginLang.readPluginField("/APPLANG/SETUP/BUTTON6TEXT"),
                        pluginLang.readPluginField("/APPLANG/SETUP/FRAMERATES"), CF_getButtonText("BUTTON2"), out resultvalue, out resulttext, out buttonTag,
                        things) == DialogResult.OK)
                    {
                        CF_updateButtonText("BUTTON2", resulttext);
                        configxml.SelectSingleNode("/APPCONFIG/FRAMERATE").InnerText = HttpUtility.HtmlEncode(resultvalue);
                    }
                }
                else if (currentpage == 3)
                {
                    // The text and value are the same string, in width x height form.
                    skinListboxItem[] things = new skinListboxItem[]{
                        new skinListboxItem("160x120", "160x120"),
                        new skinListboxItem("176x144", "176x144"),
                        new skinListboxItem("320x240", "320x240"),
                        new skinListboxItem("352x288", "352x288"),
                        new skinListboxItem("640x480", "640x480"),
                        new skinListboxItem("800x600", "800x600"),
                        new skinListboxItem("1024x768", "1024x768")
                    };
                    //This is the listbox dialog that prompts the user to select from something in the list below
                    //GENERAL CODE: List form of virtual keyboard - Used to select a value from a list (e.g. choose a vehicle from a list of available vehicles)
                    if (CF_systemDisplayDialog(CF_Dialogs.UNIVERSALLIST, LanguageReader.getText("APPLANG/SETUP/RESOLUTION"),
                        LanguageReader.getText("APPLANG/SETUP/RESOLUTIONS"), CF_getButtonText("BUTTON2"),out resultvalue, out resulttext,
                        out buttonTag, things, true, false, false, false, false, false, 1) == DialogResult.OK)
                    {
                        // Splits the shown text at 'x'; for example, "640x480" stores WIDTH "640"
                        // and HEIGHT "480". The text equals the value for every entry, so using
                        // the text gives the same result.
                        string[] resolution = resulttext.Split('x');
                        CF_updateButtonText("BUTTON2", resulttext);
                        configxml.SelectSingleNode("/APPCONFIG/WIDTH").InnerText = resolution[0];
                        configxml.SelectSingleNode("/APPCONFIG/HEIGHT").InnerText = resolution[1];
                    }
                }
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Page 1 picks the audio device and page 2 the tune source. Unlike the video device,
        /// neither is written to disk before OK.
        /// </summary>
        private void section1_CFSetup_button3(object sender, System.EventArgs e)
        {
            object buttonTag;
            string resultvalue;
            string resulttext;

            try
            {
                if (currentpage == 1)
                {
                    // None ("-1") comes first, then each audio input device by position, as
                    // readConfig expects for AUDIODEVICE.
                    List<skinListboxItem> things = new List<skinListboxItem>();
                    things.Add(new skinListboxItem(pluginLang.readPluginField("/APPLANG/SETUP/NONE"), "-1"));
                    for (int i = 0; i < filters.AudioInputDevices.Count; i++)
                    {
                        Filter deviceInfo = filters.AudioInputDevices[i];
                        things.Add(new skinListboxItem(deviceInfo.Name, i.ToString()));
                    }

                    //This is the listbox dialog that prompts the user to select from something in the list below
                    //GENERAL CODE: List form of virtual keyboard - Used to select a value from a list (e.g. choose a vehicle from a list of available vehicles)
                    if (CF_systemDisplayDialog(CF_Dialogs.UNIVERSALLIST, pluginLang.readPluginField("/APPLANG/SETUP/BUTTON3TEXT"),
                        pluginLang.readPluginField("/APPLANG/SETUP/AUDIODEVICES"), CF_getButtonText("BUTTON3"),
                        out resultvalue, out resulttext, out buttonTag, things.ToArray()) == DialogResult.OK)
                    {
                        CF_updateButtonText("BUTTON3", resulttext);
                        configxml.SelectSingleNode("/APPCONFIG/AUDIODEVICE").InnerText = HttpUtility.HtmlEncode(resultvalue);
                    }
                }
                else if (currentpage == 2)
                {
                    // Values "0" and "1" match the cases in readConfig's tune switch. The None
                    // value "-1" shows a blank button after a redraw.
                    skinListboxItem[] things = new skinListboxItem[]{
                        new skinListboxItem(pluginLang.readPluginField("/APPLANG/SETUP/NONE"), "-1"),
                        new skinListboxItem(pluginLang.readPluginField("/APPLANG/SETUP/CABLE"), "0"),
                        new skinListboxItem(pluginLang.readPluginField("/APPLANG/SETUP/ANTENNA"), "1"),
                    };
                    //This is the listbox dialog that prompts the user to select from something in the list below
                    //GENERAL CODE: List form of virtual keyboard - Used to select a value from a list (e.g. choose a vehicle from a list of available vehicles)
                    if (CF_systemDisplayDialog(CF_Dialogs.UNIVERSALLIST, pluginLang.readPluginField("/APPLANG/SETUP/BUTTON7TEXT"),
                        pluginLang.readPluginField("/APPLANG/SETUP/TUNESOURCES"), CF_getButtonText("BUTTON3"), out resultvalue, out resulttext, out buttonTag,
                        things) == DialogResult.OK)
                    {
                        CF_updateButtonText("BUTTON3", resulttext);
                        configxml.SelectSingleNode("/APPCONFIG/TUNESOURCE").InnerText = HttpUtility.HtmlEncode(resultvalue);
                    }
                }
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Page 1 picks the video source of the current capture object. Page 2 opens the channel
        /// editor as a modal form.
        /// </summary>
        private void section1_CFSetup_button4(object sender, System.EventArgs e)
        {
            object buttonTag;
            string resultvalue;
            string resulttext;

            if (currentpage == 1)
            {
                // With no capture object there is no source list, and the button does nothing.
                if (tvForm.capture != null)
                {
                    List<skinListboxItem> things = new List<skinListboxItem>();
                    things.Add(new skinListboxItem(pluginLang.readPluginField("/APPLANG/SETUP/NONE"), "-1"));
                    for (int i = 0; i < tvForm.capture.VideoSources.Count; i++)
                    {
                        Source deviceInfo = tvForm.capture.VideoSources[i];
                        things.Add(new skinListboxItem(deviceInfo.Name, i.ToString()));
                    }

                    //This is the listbox dialog that prompts the user to select from something in the list below
                    //GENERAL CODE: List form of virtual keyboard - Used to select a value from a list (e.g. choose a vehicle from a list of available vehicles)
                    if (CF_systemDisplayDialog(CF_Dialogs.UNIVERSALLIST, pluginLang.readPluginField("/APPLANG/SETUP/BUTTON4TEXT"),
                        pluginLang.readPluginField("/APPLANG/SETUP/VIDEOSOURCES"), CF_getButtonText("BUTTON4"), out resultvalue, out resulttext,
                        out buttonTag, things.ToArray()) == DialogResult.OK)
                    {
                        CF_updateButtonText("BUTTON4", resulttext);
                        // Kept in memory until OK. If cancel runs after a video device change,
                        // oldvideosource is written back instead.
                        configxml.SelectSingleNode("/APPCONFIG/VIDEOSOURCE").InnerText = HttpUtility.HtmlEncode(resultvalue);
                    }
                }
            }
            else if (currentpage == 2)
            {
                 // launch form
                channeledit form = new channeledit();
                // The editor gets the same main form before its base initialisation. ShowDialog
                // blocks until the editor closes, and the form is then closed and disposed.
                form.MainForm = MainForm;
                form.CF_pluginInit(); // call base setup
                form.ShowDialog();
                form.Close();
                form.Dispose();
            }
        }



        /// <summary>
        /// Buttons 5 to 8 are never enabled by loadSetupPage. Their on and off handlers exist so
        /// that buildControls has something to subscribe, and they do nothing.
        /// </summary>
        private void section1_CFSetup_button5off(object sender, System.EventArgs e)
        {
        }

        private void section1_CFSetup_button5on(object sender, System.EventArgs e)
        {
        }

        private void section1_CFSetup_button6off(object sender, System.EventArgs e)
        {
        }

        private void section1_CFSetup_button6on(object sender, System.EventArgs e)
        {
        }

        private void section1_CFSetup_button7off(object sender, System.EventArgs e)
        {
        }

        private void section1_CFSetup_button7on(object sender, System.EventArgs e)
        {
        }

        private void section1_CFSetup_button8off(object sender, System.EventArgs e)
        {
        }

        private void section1_CFSetup_button8on(object sender, System.EventArgs e)
        {
        }
    }
}
