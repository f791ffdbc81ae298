/*
 * Collects a login name and a masked password in a fixed-size modal form, and callers read them
 * back through Login and Password. InitializeComponent builds and places every control and wires
 * the handlers. Most handlers are empty, so OK acts only through its DialogResult, while Cancel
 * also disposes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenviVo.Common
{
	/// <summary>
	/// Enter and Escape trigger OK and Cancel through AcceptButton and CancelButton, and each
	/// button's DialogResult ends a modal ShowDialog.
	/// </summary>
	public class CredentialsDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button _btnCancel;
		private System.Windows.Forms.Button _btnOK;
		private System.Windows.Forms.TextBox _txtLogin;
		private System.Windows.Forms.Label _lblLogin;
		private System.Windows.Forms.Label _lblPassword;
		private System.Windows.Forms.TextBox _txtPassword;
		/// <summary>
		/// This box lies under the suffix label, which is added to Controls first and so is drawn
		/// on top of it.
		/// </summary>
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label _lblLoginSuffix;

		public CredentialsDlg()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this._btnCancel = new System.Windows.Forms.Button();
			this._btnOK = new System.Windows.Forms.Button();
			this._txtLogin = new System.Windows.Forms.TextBox();
			this._lblLogin = new System.Windows.Forms.Label();
			this._lblPassword = new System.Windows.Forms.Label();
			this._txtPassword = new System.Windows.Forms.TextBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this._lblLoginSuffix = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _btnCancel
			// 
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnCancel.Location = new System.Drawing.Point(229, 117);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.TabIndex = 3;
			this._btnCancel.Text = "Cancel";
			this._btnCancel.Click += new System.EventHandler(this.OnBtnCancel);
			// 
			// _btnOK
			// 
			this._btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnOK.Location = new System.Drawing.Point(150, 117);
			this._btnOK.Name = "_btnOK";
			this._btnOK.TabIndex = 2;
			this._btnOK.Text = "OK";
			this._btnOK.Click += new System.EventHandler(this.OnBtnOK);
			// 
			// _txtLogin
			// 
			this._txtLogin.Location = new System.Drawing.Point(87, 41);
			this._txtLogin.Name = "_txtLogin";
			this._txtLogin.Size = new System.Drawing.Size(123, 20);
			this._txtLogin.TabIndex = 0;
			this._txtLogin.Text = "";
			this._txtLogin.TextChanged += new System.EventHandler(this.OnTextChanged);
			this._txtLogin.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblLogin
			// 
			this._lblLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblLogin.Location = new System.Drawing.Point(12, 41);
			this._lblLogin.Name = "_lblLogin";
			this._lblLogin.Size = new System.Drawing.Size(73, 23);
			this._lblLogin.TabIndex = 4;
			this._lblLogin.Text = "Login";
			this._lblLogin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _lblPassword
			// 
			this._lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblPassword.Location = new System.Drawing.Point(12, 66);
			this._lblPassword.Name = "_lblPassword";
			this._lblPassword.Size = new System.Drawing.Size(73, 23);
			this._lblPassword.TabIndex = 6;
			this._lblPassword.Text = "Password";
			this._lblPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtPassword
			// 
			this._txtPassword.Location = new System.Drawing.Point(87, 68);
			this._txtPassword.Name = "_txtPassword";
			this._txtPassword.PasswordChar = '*';
			this._txtPassword.Size = new System.Drawing.Size(217, 20);
			this._txtPassword.TabIndex = 1;
			this._txtPassword.Text = "";
			this._txtPassword.TextChanged += new System.EventHandler(this.OnTextChanged);
			this._txtPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(208, 41);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(96, 20);
			this.textBox1.TabIndex = 7;
			this.textBox1.Text = "";
			// 
			// _lblLoginSuffix
			// 
			this._lblLoginSuffix.BackColor = System.Drawing.SystemColors.Window;
			this._lblLoginSuffix.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblLoginSuffix.Location = new System.Drawing.Point(210, 44);
			this._lblLoginSuffix.Name = "_lblLoginSuffix";
			this._lblLoginSuffix.Size = new System.Drawing.Size(90, 13);
			this._lblLoginSuffix.TabIndex = 8;
			this._lblLoginSuffix.Text = "@camhost.example";
			this._lblLoginSuffix.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// CredentialsDlg
			// 
			this.AcceptButton = this._btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 157);
			this.Controls.Add(this._lblLoginSuffix);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this._txtPassword);
			this.Controls.Add(this._txtLogin);
			this.Controls.Add(this._lblPassword);
			this.Controls.Add(this._lblLogin);
			this.Controls.Add(this._btnOK);
			this.Controls.Add(this._btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CredentialsDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Credentials";
			this.Load += new System.EventHandler(this.OnLoad);
			this.VisibleChanged += new System.EventHandler(this.OnVisibleChanged);
			this.ResumeLayout(false);
		}

		private void OnBtnOK(object sender, System.EventArgs e) 
		{
		}

		private void OnBtnCancel(object sender, System.EventArgs e) 
		{
			// Runs on a Cancel click or on Escape, and disposes the form together with its text
			// boxes.
			this.Dispose();
		}

		private void OnTextChanged(object sender, System.EventArgs e) 
		{
		}

		private void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e) 
		{
		}

		private void OnLoad(object sender, System.EventArgs e) 
		{
		}
		
		private void OnVisibleChanged(object sender, System.EventArgs e) 
		{
		}

		/// <summary>
		/// The getter appends the suffix label's text to the typed name, but the setter writes only
		/// the text box, so a value set here reads back with the suffix added.
		/// </summary>
		public string Login
		{
			get {return _txtLogin.Text + _lblLoginSuffix.Text;}
			set {_txtLogin.Text = value;}
		}

		public string Password
		{
			get {return _txtPassword.Text;}
			set {_txtPassword.Text = value;}
		}

	}
}
