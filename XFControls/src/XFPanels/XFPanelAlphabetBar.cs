/*
 * Shows a vertical A–Z strip that a parent control paints and forwards touches to, and reports the
 * letter picked. The constructor loads the strip image bytes once, and PaintAlphaBar draws them
 * along with a popup box for the letter under the finger. PanelMouseDown and PanelMouseMove map
 * the touch height to a letter and ask the parent to repaint. PanelMouseUp raises LetterChanged
 * with that letter and clears the selection, so the handlers need the down–move–up order to work
 * as intended.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using XFControls.Utils;
using XFControls.XFPanels.XFPanelItems;

namespace XFControls.XFPanels {
	public class TextInputEventArgs : EventArgs {
		public TextInputEventArgs(string text) {
			TextEntered = text;
		}

		public string TextEntered { get; set; }
	}


	public class XFPanelAlphabetBar : Panel {
		public delegate void LetterChangedEventHandler(char newLetter);
		public event LetterChangedEventHandler LetterChanged;

		public int Width { get; set; }
		public int XOffset { get; set; }
		
		private const int _padding = 15;
		private readonly char[] _letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

		public Color BackgroundStart = Color.Navy;
		public Color BackgroundEnd = Color.Blue;
		public Color BackgroundBorder = Color.FromArgb(20, 20, 20);
		public int BackgroundBorderSize = 5;

		/// <summary>
		/// A space means no letter is selected, and paint then skips the popup.
		/// </summary>
		private char _selLetter;
		/// <summary>
		/// The popup box is placed only by PanelMouseDown, so moves keep the box from the initial
		/// touch.
		/// </summary>
		private Rectangle _number;
		private byte[] buffer;
		/// <summary>
		/// Set once, on the first paint while still empty, so the image keeps that paint's position
		/// and size.
		/// </summary>
		private Rectangle rec;

		IContainer components = null;

		public XFPanelAlphabetBar() {
			InitializeComponent();
			// This Width is the strip's own width (25 on QVGA, 50 otherwise), not the panel's
			// size.
			Width = XFGraphics.GetScreenResolutionNotRotated() == ScreenResolution.QVGA ? 25 : 50;
			_selLetter = ' ';

			//load the image data
			var asm = GetType().Assembly;
			var asmName = asm.GetName().Name;
			const string imgFile = "alphabar.png";
			var path = asmName + ".Resources." + imgFile;
			// An entry in the image cache is read from disk first; embedded resources are only the
			// fallback.
			if (XFGraphics.ImageCache.Keys.Any(k => k.StartsWith("alphabar"))) {
				var res = XFGraphics.ImageCache.Keys.First(k => k.StartsWith("alphabar"));
				using (var fs = File.OpenRead(XFGraphics.ImageCache[res])) {
					buffer = new byte[fs.Length];
					fs.Read(buffer, 0, (int)fs.Length);
				}
			} else {
				var stream = XFGraphics.ResourceStream(asm, path);
				if (stream == null) {
					//load from the executing assembly
					asm = Assembly.GetExecutingAssembly();
					asmName = asm.GetName().Name;
					stream = XFGraphics.ResourceStream(asm, path);
					// If neither assembly has the resource, buffer stays null and paint draws only
					// the gray strip.
					if (stream == null) return;
				}
				buffer = stream.GetBuffer();
			}
		}


		public void PaintAlphaBar(Graphics g) {
			if (rec == Rectangle.Empty)
				rec = new Rectangle(XOffset - Width, 0, Width, Height);

			using (var brush = new SolidBrush(Color.DarkGray)) {
				g.FillRectangle(brush, XOffset - Width, 0, Width, Height);
			}

			if (buffer != null)
				XFGraphics.DrawMemoryStream(g, rec, buffer, false);

			if (_selLetter == ' ') return;

			//draw number background
			g.DrawRoundedRectangleBorderGradiantFill(BackgroundStart, BackgroundEnd, BackgroundBorder, _number, 10, BackgroundBorderSize);
			
			//draw number
			using (var font = new Font(FontFamily.GenericMonospace, 24, FontStyle.Bold))
			using (var brush = new SolidBrush(Color.White))
				g.DrawString(_selLetter.ToString(), font, brush, _number.X + _padding, _number.Y + _padding);
		}

		public void PanelMouseDown(MouseEventArgs e) {
			// Each letter gets an equal band; with Height 260 a band is 10, so Y=35 stops the loop
			// at i=3, giving 'D'.
			var heightPerNumber = (double)Height / _letters.Length;
			var i = 0;
			while ((i + 1) * heightPerNumber < e.Y) {
				i++;
			}

			// A touch below the last band is clamped to 'Z', as in PanelMouseMove.
			_selLetter = i >= _letters.Length ? _letters.Last() : _letters[i];

			// The popup is centered across the screen's working area and around a fixed height of
			// 200.
			var xPos = Screen.PrimaryScreen.WorkingArea.Width >> 1;
			var yPos = 200;
			using (var font = new Font(FontFamily.GenericMonospace, 24, FontStyle.Bold)) {
				var size = font.MeasureString(_selLetter.ToString(), _number);
				xPos -= size.Width >> 1;
				yPos -= size.Height >> 1;
				_number = new Rectangle(xPos - _padding, yPos - _padding, size.Width + (_padding*2), size.Height + (_padding*2));
			}

			if (Parent != null)
				Parent.Invalidate();
		}

		public void PanelMouseMove(MouseEventArgs e) {
			var heightPerNumber = (double)Height / _letters.Length;
			var i = 0;
			while ((i + 1) * heightPerNumber < e.Y) {
				i++;
			}

			if (i >= _letters.Length)
				_selLetter = _letters.Last();
			else
				_selLetter = _letters[i];
			if (Parent != null)
				Parent.Invalidate();
		}

		public void PanelMouseUp(MouseEventArgs e) {
			if (LetterChanged != null) {
				// Handlers receive the letter before it is cleared below.
				LetterChanged(_selLetter);
			}

			_selLetter = ' ';
			if (Parent != null)
				Parent.Invalidate();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}

	}
}
