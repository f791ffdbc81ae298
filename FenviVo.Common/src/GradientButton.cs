/*
 * A button-like user control that paints itself: a vertical gradient fill, a dark border when no
 * custom colour is set, an inner border while hovered, and the Text drawn to the right of an image
 * holder. Mouse handlers on the control and on both child controls change the hover and pressed
 * flags and call Refresh, which repaints through OnPaint. The label serves as the font source, and
 * the text is drawn by OnPaint rather than by the label. Enabled changes swap the holder between
 * the normal and disabled images.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace FenviVo.Common
{
	public class GradientButton : System.Windows.Forms.UserControl
	{
		private bool _isActive = false;
		private bool _isPressed = false;

		private Label _lblText = null;
		private System.Windows.Forms.PictureBox _imageHolder = null;
		private System.Drawing.Image _image = null;
		private System.Drawing.Image _disabledImage = null;

		private Color _bgColor = Color.Empty;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GradientButton()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// These style bits make OnPaint draw the whole surface in one buffered pass, so each
			// Refresh after a state change repaints without flicker.
			EnableDoubleBuffering();
		}

		public GradientButton(string text)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.Text = text;
			EnableDoubleBuffering();
			if ((this.Text == null) || this.Text.Equals(""))
				Controls.Remove(_lblText);
		}

		public GradientButton(string text, Color bgColor)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.Text = text;
			EnableDoubleBuffering();
			if ((this.Text == null) || this.Text.Equals(""))
				Controls.Remove(_lblText);
			// Leaving _bgColor as Color.Empty selects system colours and the drawn outer border.
			_bgColor = bgColor;
		}

		private void EnableDoubleBuffering() 
		{
			// Set the value of the double-buffering style bits to true.
			SetStyle(ControlStyles.DoubleBuffer 
				| ControlStyles.UserPaint 
				| ControlStyles.AllPaintingInWmPaint,
				true);
			UpdateStyles();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					if(components != null)
						components.Dispose();
				}
				base.Dispose( disposing );
			} 
			catch (Exception)
			{
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._lblText = new System.Windows.Forms.Label();
			this._imageHolder = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// _lblText
			// 
			this._lblText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this._lblText.BackColor = System.Drawing.Color.Transparent;
			this._lblText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblText.Location = new System.Drawing.Point(66, 14);
			this._lblText.Name = "_lblText";
			this._lblText.Size = new System.Drawing.Size(297, 23);
			this._lblText.TabIndex = 0;
			this._lblText.Text = "text";
			this._lblText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._lblText.Click += new System.EventHandler(this.OnChildControlClick);
			this._lblText.MouseEnter += new System.EventHandler(this.OnMouseEnter);
			this._lblText.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			this._lblText.MouseLeave += new System.EventHandler(this.OnMouseLeave);
			this._lblText.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			// 
			// _imageHolder
			// 
			this._imageHolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this._imageHolder.BackColor = System.Drawing.Color.Transparent;
			this._imageHolder.Location = new System.Drawing.Point(8, 5);
			this._imageHolder.Name = "_imageHolder";
			this._imageHolder.Size = new System.Drawing.Size(16, 16);
			this._imageHolder.TabIndex = 1;
			this._imageHolder.TabStop = false;
			this._imageHolder.Click += new System.EventHandler(this.OnChildControlClick);
			this._imageHolder.MouseEnter += new System.EventHandler(this.OnMouseEnter);
			this._imageHolder.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			this._imageHolder.MouseLeave += new System.EventHandler(this.OnMouseLeave);
			this._imageHolder.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.Controls.Add(_imageHolder);
			this.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Name = "GradientButton";
			this.Size = new System.Drawing.Size(79, 26);
			this.EnabledChanged += new System.EventHandler(this.OnEnabledChanged);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
			this.MouseEnter += new System.EventHandler(this.OnMouseEnter);
			this.MouseLeave += new System.EventHandler(this.OnMouseLeave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.ResumeLayout(false);

		}
		#endregion

		private void OnPaint(object sender, PaintEventArgs e) 
		{
				Color cStart, cEnd;
				Color cStartDisabled, cEndDisabled;

				// With a custom colour, start and end are equal and the gradient is a flat fill;
				// otherwise it runs from ControlLightLight at the top to Control at the bottom.
				cStart = Color.Empty != _bgColor? _bgColor : Color.FromKnownColor(System.Drawing.KnownColor.ControlLightLight);
				cEnd = Color.Empty != _bgColor? _bgColor : Color.FromKnownColor(System.Drawing.KnownColor.Control);

				cStartDisabled = Color.Empty != _bgColor? _bgColor : Color.FromKnownColor(System.Drawing.KnownColor.Control);
				cEndDisabled = Color.Empty != _bgColor? _bgColor : Color.FromKnownColor(System.Drawing.KnownColor.Control);

				Color c2s, c2e;

				if(Enabled)
				{
					c2s = cStart;
					c2e = cEnd;
				}
				else
				{
					c2s = cStartDisabled;
					c2e = cEndDisabled;
				}
				// The pressed state overrides the enabled look with the disabled colours, which
				// without a custom colour is a flat Control fill.
				if (_isPressed) 
				{
					c2s = cStartDisabled;
					c2e = cEndDisabled;
				}

				//fill gradient:
				using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Point(Width/2, 0), new Point(Width/2, Height), c2s, c2e)) e.Graphics.FillRectangle(brush, 0, 0, Width, Height);

				if (Color.Empty == _bgColor)
				{
					//draw border:
					e.Graphics.DrawRectangle(SystemPens.ControlDarkDark, 0, 0, Width-1, Height-1);
				}
				// Inset by 2 pixels on each side: with Width 79 the rectangle starts at x 2 and is
				// 74 wide, ending at x 76.
				if (_isActive)
				{
					//draw active border:
					e.Graphics.DrawRectangle(SystemPens.InactiveCaption, 2, 2, Width-5, Height-5);
				}

                // Text starts 10 pixels past the image holder (8 + 16 + 10 = 34 with the default
                // holder) and is centred vertically by the font height.
                if (Text != null && Text.Length > 0)
                {
                    //draw text:
                    e.Graphics.DrawString(Text, _lblText.Font, Enabled ? SystemBrushes.ControlText : SystemBrushes.ControlDark, _imageHolder.Location.X + _imageHolder.Width + 10, (Height - _lblText.Font.Height) / 2);
                }
		}

		private void OnMouseEnter(object sender, System.EventArgs e) 
		{
			if (!_isActive) 
			{
				_isActive = true;
				Refresh();
			}
		}

		private void OnMouseLeave(object sender, System.EventArgs e) 
		{
			// Leaving also clears the pressed flag, so releasing the mouse outside the control
			// does not keep the pressed look.
			if (_isActive || _isPressed) 
			{
				_isPressed = false;
				_isActive = false;
				Refresh();
			}
		}

		private void OnEnabledChanged(object sender, System.EventArgs e) 
		{
			// The holder is sized from the normal image even while the disabled image is shown.
			_imageHolder.Image = Enabled? _image : _disabledImage;
			if (_image != null)
				_imageHolder.Size = _image.Size;
			Refresh();
		}

		private void OnChildControlClick(object sender, System.EventArgs e) 
		{
			// Clicks on the label or image holder are raised as this control's Click.
			this.OnClick(e);
		}

		private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) 
		{
			if (!_isPressed) {
				_isPressed = true;
				Refresh();
			}
		}

		private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) 
		{
			if (_isPressed) 
			{
				_isPressed = false;
				Refresh();
			}
		}

		public Image Image
		{
			get 
			{
				return _image;
			}
			set 
			{
				_image = value;
				_imageHolder.Image = value;
				// Reapplies the enabled-or-disabled choice, so while disabled the holder shows the
				// disabled image instead of the value just assigned.
				OnEnabledChanged(this, new EventArgs());
				Refresh();
			}
		}

		public Image DisabledImage
		{
			get 
			{
				return _disabledImage;
			}
			set 
			{
				_disabledImage = value;
				// The holder is not updated here; a new disabled image shows on the next Enabled
				// change or Image assignment.
				Refresh();
			}
		}
	}
}
