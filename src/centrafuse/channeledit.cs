/*
 * Loads the channel numbers from channels.xml into an int list, shows them sorted in a list box,
 * and lets Add and Remove change that list. Save rebuilds the file from the list and returns OK.
 * After every change, showChannels sorts the list and refills the box, so Remove can use the
 * selected row as a list index. CF_pluginInit must run before the form is shown, because it builds
 * every control and reads the file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using centrafuse.Plugins;

namespace centrafuse
{
    /// <summary>
    /// Channel list editor, opened from page 2 of the setup screen. The list is kept in memory and
    /// written to channels.xml only by Save; Close leaves the file as it was.
    /// </summary>
    public class channeledit : CFPlugin
    {
        /// <summary>
        /// Kept sorted by showChannels, so index i here is row i of channelList.
        /// </summary>
        private List<int> channels = new List<int>();
        private ListBox channelList = new ListBox();
        private TextBox channelBox = new TextBox();

        public override void CF_pluginInit()
        {
            // The config loads first because the language file's name comes from its APPLANG
            // field; for example, English gives plugins/TV/languages/English.xml.
            CF_loadConfig("plugins/TV/config.xml");
            CF_loadLang("plugins/TV/languages/" + pluginConfig.readPluginField("/APPCONFIG/APPLANG") + ".xml");

            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(420, 360);
            this.Controls.Add(new Label { Text = pluginLang.readPluginField("/APPLANG/CHANNELS/HEADER"), Bounds = new Rectangle(10, 10, 400, 30) });
            this.channelList.Bounds = new Rectangle(10, 50, 200, 300);
            this.channelBox.Bounds = new Rectangle(220, 50, 190, 30);
            this.Controls.Add(this.channelList);
            this.Controls.Add(this.channelBox);
            // Each name is both the control's Name, which callers find it by, and the key of its
            // caption under /APPLANG/CHANNELS/.
            addButton("ADD", 90, addChannel);
            addButton("REMOVE", 150, removeChannel);
            addButton("SAVE", 250, saveChannels);
            addButton("CLOSE", 310, delegate { this.DialogResult = DialogResult.Cancel; });

            // The same file and order as TvPlugin.loadSettings: NUM attributes sorted as numbers.
            XmlDocument channelXML = new XmlDocument();
            channelXML.Load("plugins/TV/channels.xml");
            foreach (XmlNode node in channelXML.SelectNodes("CHANNELS/CHANNEL")) {
                // A CHANNEL without NUM, or with a non-numeric one, makes init throw; duplicates
                // in the file are kept.
                channels.Add(int.Parse(node.SelectSingleNode("@NUM").Value));
            }
            showChannels();
        }

        private void addButton(string name, int y, EventHandler action)
        {
            Button button = new Button { Name = name, Text = pluginLang.readPluginField("/APPLANG/CHANNELS/" + name), Bounds = new Rectangle(220, y, 190, 40) };
            button.Click += action;
            this.Controls.Add(button);
        }

        private void showChannels()
        {
            channels.Sort();
            channelList.Items.Clear();
            foreach (int channel in channels) {
                channelList.Items.Add(channel.ToString());
            }
        }

        /// <summary>Adds the typed number; an empty or non-numeric entry, or one already listed, is not added.</summary>
        private void addChannel(object sender, EventArgs e)
        {
            int channel;
            // Trim lets " 9 " through, while "x1" and "" fail to parse and a repeated 9 is
            // skipped; in those cases the text box keeps what was typed.
            if (int.TryParse(channelBox.Text.Trim(), out channel) && !channels.Contains(channel)) {
                channels.Add(channel);
                showChannels();
                channelBox.Text = "";
            }
        }

        private void removeChannel(object sender, EventArgs e)
        {
            if (channelList.SelectedIndex >= 0) {
                // With 3, 5, 7, 12, 140 listed, selecting 140 gives index 4, which is also 140's
                // place in channels.
                channels.RemoveAt(channelList.SelectedIndex);
                showChannels();
            }
        }

        private void saveChannels(object sender, EventArgs e)
        {
            // The file is rebuilt from the list alone, in sorted order, and overwritten.
            XmlDocument channelXML = new XmlDocument();
            XmlElement root = channelXML.CreateElement("CHANNELS");
            channelXML.AppendChild(root);
            foreach (int channel in channels) {
                XmlElement node = channelXML.CreateElement("CHANNEL");
                node.SetAttribute("NUM", channel.ToString());
                root.AppendChild(node);
            }
            channelXML.Save("plugins/TV/channels.xml");
            this.DialogResult = DialogResult.OK;
        }
    }
}
