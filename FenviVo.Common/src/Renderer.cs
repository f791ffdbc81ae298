using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace FenviVo.Common
{
	/// <summary>
	/// Paints the current image centred on a black background, with a one-pixel border. Each frame
	/// is composed in an off-screen bitmap first so the control does not flicker.
	/// </summary>
	public class Renderer : System.Windows.Forms.UserControl
	{
		// Private
		private System.Drawing.Bitmap		_backBuffer		=  null;
		// Used to render
		private Image						_img			= null;
		private System.ComponentModel.Container components	= null;

		public Renderer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Avoid flickering
			this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(_backBuffer != null)
				{
					_backBuffer.Dispose();
				}

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// Renderer
			// 
			this.Name = "Renderer";
			this.Size = new System.Drawing.Size(352, 288);
		}
		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			// The buffer is rebuilt whenever the control size changes. The old bitmap is disposed
			// first so its GDI memory is not held until collection.
			if(_backBuffer == null || _backBuffer.Width != Width || _backBuffer.Height != Height)
			{
				if(_backBuffer != null)
				{
					_backBuffer.Dispose();
				}

				_backBuffer = new Bitmap(Width, Height);
			}

			Graphics g = Graphics.FromImage(_backBuffer);

			g.FillRectangle(Brushes.Black, 0, 0, Width, Height);
			
			if(_img != null)
			{
				// An image larger than the control gets a negative offset, so it is clipped
				// equally on both sides. For example, width 400 in a 352-wide control gives x =
				// -24.
				g.DrawImage(_img, (Width - _img.Width) / 2, (Height - _img.Height) / 2);
				// The width and height are reduced by 1 so the one-pixel outline lies on the
				// image's own edge pixels and does not extend past them.
				g.DrawRectangle(SystemPens.ControlDarkDark, (Width - _img.Width) / 2, (Height - _img.Height) / 2, _img.Width - 1, _img.Height - 1);

			}

			g.Dispose();

			e.Graphics.DrawImageUnscaled(_backBuffer, 0, 0);
		}

		/// <summary>
		/// Left empty on purpose. OnPaint fills the whole area, so also erasing the background
		/// would cause flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		/// <summary>
		/// Only the reference is kept, not a copy. The caller must keep the image alive and
		/// undisposed while it is shown.
		/// </summary>
		public void SetImage(Image img)
		{
			_img = img;
			this.Invalidate();
		}
	}
}
