using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using centrafuse.Plugins;

/// <summary>
/// The overlay over the video panel: the title (channel or source), channel down and up, the next
/// source and the darken screen. Each button also restarts the timer that hides the overlay.
/// </summary>
public class tvslider : CFPlugin
{
	private TvPlugin tvForm;
	private Label title = new Label();
	private List<Button> buttons = new List<Button>();

	public tvslider(TvPlugin pForm)
	{
		tvForm = pForm;
		// The slider's bounds are its own element in the plug-in's skin file.
		this.CF_pluginName = "TVSLIDER";
		this.BackColor = Color.FromArgb(40, 40, 40);
		this.title.ForeColor = Color.White;
		this.title.TextAlign = ContentAlignment.MiddleCenter;
		this.title.Font = new Font(FontFamily.GenericSansSerif, 18);
		this.title.Click += delegate { this.OnClick(EventArgs.Empty); };
		this.Controls.Add(this.title);
		addButton("CHANNELDOWN", delegate { tvForm.channelDown(); });
		addButton("CHANNELUP", delegate { tvForm.channelUp(); });
		addButton("SOURCE", delegate { tvForm.changeSource(); });
		addButton("DARKEN", delegate { tvForm.darkenscreen.Visible = true; });
	}

	private void addButton(string name, EventHandler action) {
		Button button = new Button();
		button.Name = name;
		button.BackColor = Color.Gray;
		button.Click += action;
		button.Click += delegate { tvForm.resetTimer(); };
		buttons.Add(button);
		this.Controls.Add(button);
	}

	/// <summary>
	/// Reads the slider's bounds from the current skin, in the same coordinates as the plug-in's, lays
	/// out the title above the four buttons and takes the captions from the plug-in's language file.
	/// </summary>
	public void loadSettings() {
		CF_initSkin("plugins/TV/skins/" + tvForm.currentSkin + "/skin.xml");
		int top = this.Height / 3;
		this.title.Bounds = new Rectangle(0, 0, this.Width, top);
		for (int i = 0; i < buttons.Count; i++) {
			buttons[i].Bounds = new Rectangle(i * this.Width / buttons.Count, top, this.Width / buttons.Count, this.Height - top);
			buttons[i].Text = tvForm.pluginLang.readPluginField("/APPLANG/SLIDER/" + buttons[i].Name);
		}
	}

	public void showSlider() {
		this.Visible = true;
		this.BringToFront();
	}

	public void hideSlider() {
		this.Visible = false;
	}

	/// <summary>Shows the text; the channel buttons work only while it is a tuner channel.</summary>
	public void updateMainTitle(string text, bool isChannel) {
		this.title.Text = text;
		buttons[0].Enabled = isChannel;
		buttons[1].Enabled = isChannel;
	}
}
