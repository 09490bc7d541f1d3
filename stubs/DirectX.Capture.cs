// Stand-in for the DirectX.Capture library and the capture hardware behind it, which can't be had here.
// It simulates a fixed set of devices: a TV card with a tuner and three video sources, a camera with
// neither, two audio inputs and two compressors. Its preview is a plain test picture that names the
// device, the source and the tuned channel; no video is rendered. A press on the picture is passed
// up to the window that holds the preview control as mouse activation (WM_MOUSEACTIVATE), as Windows
// does for a renderer's video window; Mono does not send that message itself.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DirectX.Capture
{
	public enum TunerInputType { Cable, Antenna }

	public class Source
	{
		public string Name;
	}

	public class Filter
	{
		public string Name;
		internal bool hasTuner;
		internal string[] sources;

		internal Filter(string name, bool hasTuner, params string[] sources) {
			Name = name;
			this.hasTuner = hasTuner;
			this.sources = sources;
		}
	}

	/// <summary>The devices and compressors on this machine.</summary>
	public class Filters
	{
		public List<Filter> VideoInputDevices = new List<Filter> {
			new Filter("TV Card", true, "Video Tuner", "Video Composite", "Video SVideo"),
			new Filter("USB Camera", false)
		};
		public List<Filter> AudioInputDevices = new List<Filter> {
			new Filter("TV Card Audio", false, "TV Tuner Audio", "Line In"),
			new Filter("Microphone", false, "Microphone")
		};
		public List<Filter> VideoCompressors = new List<Filter> {
			new Filter("MJPEG Compressor", false),
			new Filter("Microsoft Video 1", false)
		};
	}

	/// <summary>A tuner: it takes a channel only inside its input type's range (cable 1-125, antenna 2-69) and otherwise keeps the one it had.</summary>
	public class Tuner
	{
		private Capture capture;
		private int channel = 2;
		public TunerInputType InputType = TunerInputType.Cable;

		internal Tuner(Capture capture) {
			this.capture = capture;
		}

		public int Channel {
			get { return channel; }
			set {
				if (value >= (InputType == TunerInputType.Cable ? 1 : 2) && value <= (InputType == TunerInputType.Cable ? 125 : 69)) {
					channel = value;
				}
				capture.refresh();
			}
		}
	}

	/// <summary>A capture of one video device and one audio device (or none), previewed in a control.</summary>
	public class Capture : IDisposable
	{
		public List<Source> VideoSources;
		public List<Source> AudioSources;
		public Filter VideoDevice;
		public Filter VideoCompressor;
		public Size FrameSize;
		public double FrameRate;
		public Tuner Tuner;
		public Source AudioSource;
		private Source videoSource;
		private Control previewWindow;

		public Capture(Filter videoDevice, Filter audioDevice) {
			VideoDevice = videoDevice;
			VideoSources = videoDevice.sources.Select(name => new Source { Name = name }).ToList();
			AudioSources = audioDevice == null ? new List<Source>() : audioDevice.sources.Select(name => new Source { Name = name }).ToList();
			videoSource = VideoSources.FirstOrDefault();
			AudioSource = AudioSources.FirstOrDefault();
			if (videoDevice.hasTuner) {
				Tuner = new Tuner(this);
			}
		}

		public Source VideoSource {
			get { return videoSource; }
			set { videoSource = value; refresh(); }
		}

		/// <summary>The control the preview shows in; null stops the preview.</summary>
		public Control PreviewWindow {
			get { return previewWindow; }
			set {
				Stop();
				previewWindow = value;
				if (value != null) {
					value.Paint += paint;
					value.MouseDown += mouseActivate;
					value.Invalidate();
				}
			}
		}

		internal void refresh() {
			if (previewWindow != null) {
				previewWindow.Invalidate();
			}
		}

		private void mouseActivate(object sender, MouseEventArgs e) {
			Control owner = previewWindow.Parent;
			if (owner != null) {
				typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(owner, new object[] { Message.Create(owner.Handle, 0x0021, previewWindow.Handle, IntPtr.Zero) });
			}
		}

		private void paint(object sender, PaintEventArgs e) {
			string picture = VideoDevice.Name + "\n" + (videoSource == null ? "" : videoSource.Name)
				+ (Tuner != null && videoSource == VideoSources[0] ? "\nChannel " + Tuner.Channel : "")
				+ "\n" + FrameSize.Width + "x" + FrameSize.Height + " at " + FrameRate + " fps";
			e.Graphics.Clear(Color.FromArgb(20, 40, 90));
			using (Font font = new Font(FontFamily.GenericSansSerif, 16)) {
				e.Graphics.DrawString(picture, font, Brushes.White, 20, 20);
			}
		}

		/// <summary>Stops the preview; the control is kept and shows it again when set anew.</summary>
		public void Stop() {
			if (previewWindow != null) {
				previewWindow.Paint -= paint;
				previewWindow.MouseDown -= mouseActivate;
				previewWindow.Invalidate();
			}
		}

		public void Dispose() {
			Stop();
		}
	}
}
