/*
 * Shows a fixed-size About dialog with a banner image, the product name plus the major.minor
 * version of the executing assembly, an OK button and a homepage link. The constructor builds the
 * controls and stores the product name. The Load handler then fills the product label and may swap
 * in a logo file for the embedded image. So the label text exists only after the form has loaded,
 * never straight after construction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;


namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for AboutDlg.
	/// </summary>
	public class AboutDlg : System.Windows.Forms.Form
	{
		#region design

		private System.Windows.Forms.PictureBox _imageHolder;
		private System.Windows.Forms.Label _lblProduct;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button _btnOk;
		private System.Windows.Forms.LinkLabel _lblHomepageLink;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion

		string _product = "";

		#region constructor / destructor

		public AboutDlg( string product )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Read only in OnLoad, so changing this field after the form has loaded has no visible
			// effect.
			_product = product;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// When disposing is false the call comes from the finalizer, so managed components are
			// not touched.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutDlg));
			this._imageHolder = new System.Windows.Forms.PictureBox();
			this._lblProduct = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this._btnOk = new System.Windows.Forms.Button();
			this._lblHomepageLink = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// _imageHolder
			// 
			this._imageHolder.BackColor = System.Drawing.Color.Transparent;
			this._imageHolder.Dock = System.Windows.Forms.DockStyle.Top;
			this._imageHolder.Image = ((System.Drawing.Image)(resources.GetObject("_imageHolder.Image")));
			this._imageHolder.Location = new System.Drawing.Point(0, 0);
			this._imageHolder.Name = "_imageHolder";
			this._imageHolder.Size = new System.Drawing.Size(438, 81);
			this._imageHolder.TabIndex = 1;
			this._imageHolder.TabStop = false;
			// 
			// _lblProduct
			// 
			this._lblProduct.Location = new System.Drawing.Point(19, 116);
			this._lblProduct.Name = "_lblProduct";
			this._lblProduct.Size = new System.Drawing.Size(394, 16);
			this._lblProduct.TabIndex = 2;
			this._lblProduct.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.label3.Location = new System.Drawing.Point(19, 100);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(53, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "Product";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _btnOk
			// 
			this._btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnOk.Location = new System.Drawing.Point(341, 146);
			this._btnOk.Name = "_btnOk";
			this._btnOk.TabIndex = 5;
			this._btnOk.Text = "&OK";
			// 
			// _lblHomepageLink
			// 
			this._lblHomepageLink.BackColor = System.Drawing.SystemColors.Control;
			this._lblHomepageLink.Location = new System.Drawing.Point(342, 100);
			this._lblHomepageLink.Name = "_lblHomepageLink";
			this._lblHomepageLink.Size = new System.Drawing.Size(82, 16);
			this._lblHomepageLink.TabIndex = 6;
			this._lblHomepageLink.TabStop = true;
			this._lblHomepageLink.Text = "fenvivo.net";
			this._lblHomepageLink.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._lblHomepageLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnHomePageLinkClick);
			// 
			// AboutDlg
			// 
			this.AcceptButton = this._btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(438, 185);
			this.Controls.Add(this._lblHomepageLink);
			this.Controls.Add(this._btnOk);
			this.Controls.Add(this.label3);
			this.Controls.Add(this._lblProduct);
			this.Controls.Add(this._imageHolder);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);

		}
		#endregion

		private void OnLoad(object sender, EventArgs e)
		{
			try 
			{
				// The logo file from the working directory replaces the embedded resource image;
				// if it is missing or unreadable the exception is ignored and the embedded image
				// stays. A copy is shown, so the file is not held open.
				using (Image logo = Image.FromFile( Generic.Util.WorkingDir + "\\res\\logo.png" )) _imageHolder.Image = new Bitmap(logo);
			} 
			catch(Exception)
			{
			}

			this._lblProduct.Text = string.Format("{0} {1}.{2}", _product, Assembly.GetExecutingAssembly().GetName().Version.Major, Assembly.GetExecutingAssembly().GetName().Version.Minor);
		}

		/// <summary>
		/// Wired to LinkClicked in InitializeComponent.
		/// </summary>
		private void OnHomePageLinkClick(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try 
			{
				// A failure to start the browser is ignored and the dialog stays open.
				Process.Start("http://fenvivo.net");
			}
			catch(Exception)
			{
			}
		}


	}
}
