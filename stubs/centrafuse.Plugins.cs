// Stand-in for the host's plugin SDK: the car-PC front end that loads this plug-in can't be had here.
// It holds only the members the plug-in calls, doing the plain work a host does for them (files,
// bounds, setup screen, dialogs, error log); the host's skinning engine is not rebuilt.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using centrafuse.Plugins.CFControls;

namespace centrafuse.Plugins
{
	public enum CF_Actions { KEY_VISUAL }
	public enum CF_ConfigSettings { SKIN, LANGUAGE, CFMAIN_PLUGIN_X, CFMAIN_PLUGIN_Y }
	public enum CF_Dialogs { UNIVERSALLIST, UNIVERSALKEYBOARD, UNIVERSALTEXTBOX }
	public enum SetupButtons { BUTTON1, BUTTON2, BUTTON3, BUTTON4, BUTTON5, BUTTON6, BUTTON7, BUTTON8 }

	/// <summary>An XML file of the plug-in's, read by XPath.</summary>
	public class CFPluginFile
	{
		private XmlDocument document = new XmlDocument();

		public CFPluginFile(string path) {
			document.Load(path);
		}

		/// <summary>The HTML-decoded text of the node, or "" where there is none.</summary>
		public string readPluginField(string xpath) {
			XmlNode node = document.SelectSingleNode(xpath);
			return node == null ? "" : HttpUtility.HtmlDecode(node.InnerText);
		}
	}

	/// <summary>The host's own language strings, from hostlanguage.xml beside the host.</summary>
	public static class LanguageReader
	{
		public static string getText(string xpath) {
			return new CFPluginFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hostlanguage.xml")).readPluginField(xpath);
		}
	}

	/// <summary>The host's error log, written to standard error.</summary>
	public static class CFTools
	{
		public static void writeError(string message, string stack) {
			Console.Error.WriteLine("CF error: " + message + Environment.NewLine + stack);
		}
	}

	/// <summary>What the host's plug-in and setup forms share: the main window and the plug-in's files.</summary>
	public class CFBaseForm : Form
	{
		public Form MainForm;
		public CFPluginFile pluginConfig;
		public CFPluginFile pluginLang;

		public void CF_loadConfig(string path) {
			pluginConfig = new CFPluginFile(path);
		}

		public void CF_loadLang(string path) {
			pluginLang = new CFPluginFile(path);
		}
	}

	/// <summary>A plug-in's form, which the host embeds in its main window.</summary>
	public class CFPlugin : CFBaseForm
	{
		/// <summary>The host's own settings, filled by the host before it loads a plug-in.</summary>
		public static Dictionary<CF_ConfigSettings, string> hostSettings = new Dictionary<CF_ConfigSettings, string>();

		public string CF_pluginName;
		public string CF_pluginDisplayName;
		public bool CF_pluginIsGUI;
		public bool CF_pluginPauseAudioFlag;
		public string currentSkin;
		public int pluginDisplay = 1;
		public event PowerModeChangedEventHandler CF_Event_powerModeChanged;

		public CFPlugin() {
			FormBorderStyle = FormBorderStyle.None;
			SystemEvents.PowerModeChanged += systemPowerModeChanged;
		}

		private void systemPowerModeChanged(object sender, PowerModeChangedEventArgs e) {
			if (CF_Event_powerModeChanged != null) {
				CF_Event_powerModeChanged(this, e);
			}
		}

		protected override void Dispose(bool disposing) {
			SystemEvents.PowerModeChanged -= systemPowerModeChanged;
			base.Dispose(disposing);
		}

		public string CF_getConfigSetting(CF_ConfigSettings setting) {
			return hostSettings[setting];
		}

		/// <summary>Sets the bounds from the skin file's element named after the plug-in, in the host window's coordinates.</summary>
		public void CF_initSkin(string path) {
			XmlDocument skin = new XmlDocument();
			skin.Load(path);
			XmlElement e = (XmlElement)skin.SelectSingleNode("SKIN/" + CF_pluginName);
			Bounds = new Rectangle(int.Parse(e.GetAttribute("X")), int.Parse(e.GetAttribute("Y")),
				int.Parse(e.GetAttribute("WIDTH")), int.Parse(e.GetAttribute("HEIGHT")));
		}

		/// <summary>The stand-in makes no skin controls of its own, so there is nothing to clear.</summary>
		public void CF_clearControls() {
		}

		/// <summary>The host's answer to a system command (a key's visual feedback) is not rebuilt.</summary>
		public void CF_systemCommand(CF_Actions action) {
		}

		public virtual void CF_pluginInit() {
		}

		public virtual void CF_localskinsetup() {
		}

		public virtual void CF_pluginShow() {
		}

		public virtual void CF_pluginPause() {
		}

		public virtual void CF_pluginClose() {
		}

		public virtual DialogResult CF_pluginShowSetup() {
			return DialogResult.None;
		}

		public virtual void CF_pluginUpdateLanguageSkin(string language, string skin) {
		}
	}

	/// <summary>
	/// The host's setup screen: a title, eight rows of label and button (5 to 8 switch on and off),
	/// the page text, back and forward, OK and Cancel. Each raises its event; none closes the screen.
	/// </summary>
	public class CFSetup : CFBaseForm
	{
		/// <summary>Where a test sets it, it answers the dialogs instead of a person: it gets the
		/// dialog and its items and returns the chosen item (the typed text for the keyboard), or null for Cancel.</summary>
		public static Func<CF_Dialogs, skinListboxItem[], skinListboxItem> dialogAnswer;

		public event EventHandler CFSetup_ok, CFSetup_cancel, CFSetup_back, CFSetup_forward;
		public event EventHandler CFSetup_button1, CFSetup_button2, CFSetup_button3, CFSetup_button4;
		public event EventHandler CFSetup_button5on, CFSetup_button5off, CFSetup_button6on, CFSetup_button6off;
		public event EventHandler CFSetup_button7on, CFSetup_button7off, CFSetup_button8on, CFSetup_button8off;

		/// <summary>Builds the screen's controls and has each raise its event.</summary>
		protected void buildSetup() {
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(640, 520);
			add(new Label(), "TITLE", 10, 10, 620, 30);
			for (int i = 1; i <= 8; i++) {
				add(new Label(), "LABEL" + i, 10, 5 + 45 * i, 250, 40);
				add(i <= 4 ? new Button() : (Control)new CheckBox { Appearance = Appearance.Button }, "BUTTON" + i, 270, 5 + 45 * i, 360, 40);
			}
			add(new Label(), "PAGE", 10, 425, 150, 40);
			add(new Button { Text = "<" }, "BACK", 170, 420, 60, 40);
			add(new Button { Text = ">" }, "FORWARD", 240, 420, 60, 40);
			add(new Button(), "OK", 420, 470, 100, 40);
			add(new Button(), "CANCEL", 530, 470, 100, 40);
			raise("OK", () => CFSetup_ok);
			raise("CANCEL", () => CFSetup_cancel);
			raise("BACK", () => CFSetup_back);
			raise("FORWARD", () => CFSetup_forward);
			raise("BUTTON1", () => CFSetup_button1);
			raise("BUTTON2", () => CFSetup_button2);
			raise("BUTTON3", () => CFSetup_button3);
			raise("BUTTON4", () => CFSetup_button4);
			raise("BUTTON5", () => ((CheckBox)Controls["BUTTON5"]).Checked ? CFSetup_button5on : CFSetup_button5off);
			raise("BUTTON6", () => ((CheckBox)Controls["BUTTON6"]).Checked ? CFSetup_button6on : CFSetup_button6off);
			raise("BUTTON7", () => ((CheckBox)Controls["BUTTON7"]).Checked ? CFSetup_button7on : CFSetup_button7off);
			raise("BUTTON8", () => ((CheckBox)Controls["BUTTON8"]).Checked ? CFSetup_button8on : CFSetup_button8off);
		}

		private void add(Control control, string name, int x, int y, int width, int height) {
			control.Name = name;
			control.Bounds = new Rectangle(x, y, width, height);
			Controls.Add(control);
		}

		/// <summary>A click on the named control raises the event that handler picks at that moment.</summary>
		private void raise(string name, Func<EventHandler> handler) {
			Controls[name].Click += delegate(object sender, EventArgs e) {
				EventHandler h = handler();
				if (h != null) {
					h(this, e);
				}
			};
		}

		public void CF_updateText(string name, string text) {
			Controls[name].Text = text;
		}

		public void CF_updateButtonText(string name, string text) {
			Controls[name].Text = text;
		}

		public string CF_getButtonText(string name) {
			return Controls[name].Text;
		}

		public void CF_setupButtons(SetupButtons button, bool visible) {
			Controls[button.ToString()].Visible = visible;
		}

		/// <summary>
		/// The host's dialogs, modal: a list (value and text of the chosen item), a keyboard (the typed
		/// text, starting from the second string) or a text box (a message to confirm). What follows the
		/// items are the host's display options for its list, which the stand-in does not use.
		/// </summary>
		public DialogResult CF_systemDisplayDialog(CF_Dialogs dialog, string text, string second, string current,
			out string value, out string valueText, out object tag, skinListboxItem[] items, params object[] listOptions) {
			skinListboxItem answer = dialogAnswer != null ? dialogAnswer(dialog, items) : ask(dialog, text, second, current, items);
			value = answer == null ? null : answer.value;
			valueText = answer == null ? null : answer.text;
			tag = null;
			return answer == null ? DialogResult.Cancel : DialogResult.OK;
		}

		private skinListboxItem ask(CF_Dialogs dialog, string text, string second, string current, skinListboxItem[] items) {
			using (Form form = new Form()) {
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterParent;
				form.ClientSize = new Size(400, 330);
				ListBox list = new ListBox { Bounds = new Rectangle(10, 60, 380, 210) };
				TextBox box = new TextBox { Bounds = new Rectangle(10, 60, 380, 30), Text = second };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(190, 280, 95, 40) };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(295, 280, 95, 40) };
				form.Controls.AddRange(new Control[] { new Label { Text = text, Bounds = new Rectangle(10, 10, 380, 45) }, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if (dialog == CF_Dialogs.UNIVERSALLIST) {
					list.Items.AddRange(items);
					list.SelectedIndex = Array.FindIndex(items, item => item.text == current);
					form.Controls.Add(list);
				} else if (dialog == CF_Dialogs.UNIVERSALKEYBOARD) {
					form.Controls.Add(box);
				}
				if (form.ShowDialog(this) != DialogResult.OK) {
					return null;
				}
				if (dialog == CF_Dialogs.UNIVERSALLIST) {
					return (skinListboxItem)list.SelectedItem;
				}
				return new skinListboxItem(box.Text, box.Text);
			}
		}
	}
}

namespace centrafuse.Plugins.CFControls
{
	/// <summary>An entry of the host's list dialog: the text it shows and the value it stands for.</summary>
	public class skinListboxItem
	{
		public string text;
		public string value;

		public skinListboxItem(string text, string value) {
			this.text = text;
			this.value = value;
		}

		public override string ToString() {
			return text;
		}
	}
}
