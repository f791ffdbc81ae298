/*
 * Shows a panel with two groups: one registers a new account and one signs in an existing user.
 * The constructor fills the fields from the main frame's user settings. Register or Login, started
 * by a button click or by Enter, writes the typed values back into those settings. Each then
 * raises a Register or SignIn event on the main frame and disables the whole panel. The panel
 * stays disabled until SetEnabledMode(true) is called, and InitAuthInfo refills the sign-in fields
 * from settings.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FenviVo.Events;
using FenviVo.Common;

namespace FenviVo.Grabber
{
	public class RegistrationPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Reads every initial value from mainFrame, so mainFrame and its settings must already be
		/// set up. InitializeComponent runs first because the fields used below are created there.
		/// </summary>
		public RegistrationPanel(MainFrame mainFrame)
		{
			InitializeComponent();

			_mainFrame = mainFrame;
            _txtLogin.Text = _mainFrame.BareLogin;
            _txtFirstName.Text = _mainFrame.Control.Settings.User.FirstName;
            _txtLastName.Text = _mainFrame.Control.Settings.User.LastName;
            _txtEmail.Text = _mainFrame.Control.Settings.User.Email;
			_cmbAccessType.Items.AddRange(new object[] { "Private", "Public" });
			// A stored value outside 0..1 makes SelectedIndex throw ArgumentOutOfRangeException
			// while the panel is being built.
			_cmbAccessType.SelectedIndex = (int)_mainFrame.Control.Settings.User.AccessType;

			_cmbGender.Items.AddRange(new object[] { "Unspecified", "Male", "Female" });
			_cmbGender.SelectedIndex = (int)_mainFrame.Control.Settings.User.Gender;

			CountryListResolver resolver = new CountryListResolver();
			// The resolver's list is copied into a string array. The combo is sorted, so the items
			// are reordered alphabetically as they are added.
			_cmbCountry.Items.AddRange((string[])resolver.CountryList.ToArray(typeof(string)));
			// The list is sorted, so index 0 is the alphabetically first country. An empty country
			// list would throw here.
			_cmbCountry.SelectedIndex = 0;

			// Both login boxes start with the same bare login, without any domain suffix.
			_txtAuthLogin.Text = _mainFrame.BareLogin;
		}
		/// <summary>
		/// The access type, email, gender and country controls are created with Visible false, so
		/// they never show. Their values still reach the settings through Register and the
		/// constructor's defaults.
		/// </summary>
		private void InitializeComponent()
		{
			this._groupBoxRegistration = new System.Windows.Forms.GroupBox();
			this._cmbCountry = new System.Windows.Forms.ComboBox();
			this._cmbGender = new System.Windows.Forms.ComboBox();
			this._lblCountry = new System.Windows.Forms.Label();
			this._lblGender = new System.Windows.Forms.Label();
			this._txtEmail = new System.Windows.Forms.TextBox();
			this._lblEmail = new System.Windows.Forms.Label();
			this._txtLastName = new System.Windows.Forms.TextBox();
			this._lblLastName = new System.Windows.Forms.Label();
			this._txtFirstName = new System.Windows.Forms.TextBox();
			this._lblFirstName = new System.Windows.Forms.Label();
			this._txtPasswordConfirm = new System.Windows.Forms.TextBox();
			this._lblPasswordConfirm = new System.Windows.Forms.Label();
			this._txtPassword = new System.Windows.Forms.TextBox();
			this._lblPassword = new System.Windows.Forms.Label();
			this._txtLogin = new System.Windows.Forms.TextBox();
			this._lblLogin = new System.Windows.Forms.Label();
			this._cmbAccessType = new System.Windows.Forms.ComboBox();
			this._btnRegister = new System.Windows.Forms.Button();
			this._btnLogin = new System.Windows.Forms.Button();
			this._groupBoxLogin = new System.Windows.Forms.GroupBox();
			this._txtAuthPassword = new System.Windows.Forms.TextBox();
			this._lblAuthPassword = new System.Windows.Forms.Label();
			this._txtAuthLogin = new System.Windows.Forms.TextBox();
			this._lblAuthLogin = new System.Windows.Forms.Label();
			this._groupBoxRegistration.SuspendLayout();
			this._groupBoxLogin.SuspendLayout();
			this.SuspendLayout();
			// 
			// _groupBoxRegistration
			// 
			this._groupBoxRegistration.BackColor = System.Drawing.SystemColors.Control;
			this._groupBoxRegistration.Controls.Add(this._cmbCountry);
			this._groupBoxRegistration.Controls.Add(this._cmbGender);
			this._groupBoxRegistration.Controls.Add(this._lblCountry);
			this._groupBoxRegistration.Controls.Add(this._lblGender);
			this._groupBoxRegistration.Controls.Add(this._txtEmail);
			this._groupBoxRegistration.Controls.Add(this._lblEmail);
			this._groupBoxRegistration.Controls.Add(this._txtLastName);
			this._groupBoxRegistration.Controls.Add(this._lblLastName);
			this._groupBoxRegistration.Controls.Add(this._txtFirstName);
			this._groupBoxRegistration.Controls.Add(this._lblFirstName);
			this._groupBoxRegistration.Controls.Add(this._txtPasswordConfirm);
			this._groupBoxRegistration.Controls.Add(this._lblPasswordConfirm);
			this._groupBoxRegistration.Controls.Add(this._txtPassword);
			this._groupBoxRegistration.Controls.Add(this._lblPassword);
			this._groupBoxRegistration.Controls.Add(this._txtLogin);
			this._groupBoxRegistration.Controls.Add(this._lblLogin);
			this._groupBoxRegistration.Controls.Add(this._cmbAccessType);
			this._groupBoxRegistration.Controls.Add(this._btnRegister);
			this._groupBoxRegistration.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._groupBoxRegistration.Location = new System.Drawing.Point(14, 8);
			this._groupBoxRegistration.Name = "_groupBoxRegistration";
			this._groupBoxRegistration.Size = new System.Drawing.Size(410, 179);
			this._groupBoxRegistration.TabIndex = 0;
			this._groupBoxRegistration.TabStop = false;
			this._groupBoxRegistration.Text = "New User";
			// 
			// _cmbCountry
			// 
			this._cmbCountry.BackColor = System.Drawing.SystemColors.Window;
			this._cmbCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbCountry.ItemHeight = 13;
			this._cmbCountry.Location = new System.Drawing.Point(18, 160);
			this._cmbCountry.Name = "_cmbCountry";
			this._cmbCountry.Size = new System.Drawing.Size(197, 21);
			this._cmbCountry.Sorted = true;
			this._cmbCountry.TabIndex = 8;
			this._cmbCountry.Visible = false;
			this._cmbCountry.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _cmbGender
			// 
			this._cmbGender.BackColor = System.Drawing.SystemColors.Window;
			this._cmbGender.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbGender.Location = new System.Drawing.Point(26, 158);
			this._cmbGender.Name = "_cmbGender";
			this._cmbGender.Size = new System.Drawing.Size(197, 21);
			this._cmbGender.TabIndex = 7;
			this._cmbGender.Visible = false;
			this._cmbGender.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblCountry
			// 
			this._lblCountry.BackColor = System.Drawing.SystemColors.Control;
			this._lblCountry.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblCountry.Location = new System.Drawing.Point(17, 145);
			this._lblCountry.Name = "_lblCountry";
			this._lblCountry.Size = new System.Drawing.Size(159, 20);
			this._lblCountry.TabIndex = 14;
			this._lblCountry.Text = "Country";
			this._lblCountry.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._lblCountry.Visible = false;
			// 
			// _lblGender
			// 
			this._lblGender.BackColor = System.Drawing.SystemColors.Control;
			this._lblGender.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblGender.Location = new System.Drawing.Point(29, 147);
			this._lblGender.Name = "_lblGender";
			this._lblGender.Size = new System.Drawing.Size(159, 20);
			this._lblGender.TabIndex = 12;
			this._lblGender.Text = "Gender";
			this._lblGender.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._lblGender.Visible = false;
			// 
			// _txtEmail
			// 
			this._txtEmail.BackColor = System.Drawing.SystemColors.Window;
			this._txtEmail.Location = new System.Drawing.Point(26, 162);
			this._txtEmail.Name = "_txtEmail";
			this._txtEmail.Size = new System.Drawing.Size(197, 20);
			this._txtEmail.TabIndex = 6;
			this._txtEmail.Text = "";
			this._txtEmail.Visible = false;
			this._txtEmail.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblEmail
			// 
			this._lblEmail.BackColor = System.Drawing.SystemColors.Control;
			this._lblEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblEmail.Location = new System.Drawing.Point(32, 145);
			this._lblEmail.Name = "_lblEmail";
			this._lblEmail.Size = new System.Drawing.Size(159, 20);
			this._lblEmail.TabIndex = 10;
			this._lblEmail.Text = "Email";
			this._lblEmail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._lblEmail.Visible = false;
			// 
			// _txtLastName
			// 
			this._txtLastName.BackColor = System.Drawing.SystemColors.Window;
			this._txtLastName.Location = new System.Drawing.Point(190, 113);
			this._txtLastName.Name = "_txtLastName";
			this._txtLastName.Size = new System.Drawing.Size(197, 20);
			this._txtLastName.TabIndex = 5;
			this._txtLastName.Text = "";
			this._txtLastName.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblLastName
			// 
			this._lblLastName.BackColor = System.Drawing.SystemColors.Control;
			this._lblLastName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblLastName.Location = new System.Drawing.Point(17, 113);
			this._lblLastName.Name = "_lblLastName";
			this._lblLastName.Size = new System.Drawing.Size(159, 20);
			this._lblLastName.TabIndex = 8;
			this._lblLastName.Text = "Last Name";
			this._lblLastName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtFirstName
			// 
			this._txtFirstName.BackColor = System.Drawing.SystemColors.Window;
			this._txtFirstName.Location = new System.Drawing.Point(190, 91);
			this._txtFirstName.Name = "_txtFirstName";
			this._txtFirstName.Size = new System.Drawing.Size(197, 20);
			this._txtFirstName.TabIndex = 4;
			this._txtFirstName.Text = "";
			this._txtFirstName.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblFirstName
			// 
			this._lblFirstName.BackColor = System.Drawing.SystemColors.Control;
			this._lblFirstName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblFirstName.Location = new System.Drawing.Point(17, 91);
			this._lblFirstName.Name = "_lblFirstName";
			this._lblFirstName.Size = new System.Drawing.Size(159, 20);
			this._lblFirstName.TabIndex = 6;
			this._lblFirstName.Text = "First Name";
			this._lblFirstName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtPasswordConfirm
			// 
			this._txtPasswordConfirm.BackColor = System.Drawing.SystemColors.Window;
			this._txtPasswordConfirm.Location = new System.Drawing.Point(190, 69);
			this._txtPasswordConfirm.Name = "_txtPasswordConfirm";
			this._txtPasswordConfirm.PasswordChar = '*';
			this._txtPasswordConfirm.Size = new System.Drawing.Size(197, 20);
			this._txtPasswordConfirm.TabIndex = 2;
			this._txtPasswordConfirm.Text = "";
			this._txtPasswordConfirm.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblPasswordConfirm
			// 
			this._lblPasswordConfirm.BackColor = System.Drawing.SystemColors.Control;
			this._lblPasswordConfirm.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblPasswordConfirm.Location = new System.Drawing.Point(17, 69);
			this._lblPasswordConfirm.Name = "_lblPasswordConfirm";
			this._lblPasswordConfirm.Size = new System.Drawing.Size(159, 20);
			this._lblPasswordConfirm.TabIndex = 4;
			this._lblPasswordConfirm.Text = "Password Confirmation";
			this._lblPasswordConfirm.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtPassword
			// 
			this._txtPassword.BackColor = System.Drawing.SystemColors.Window;
			this._txtPassword.Location = new System.Drawing.Point(190, 47);
			this._txtPassword.Name = "_txtPassword";
			this._txtPassword.PasswordChar = '*';
			this._txtPassword.Size = new System.Drawing.Size(197, 20);
			this._txtPassword.TabIndex = 1;
			this._txtPassword.Text = "";
			this._txtPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblPassword
			// 
			this._lblPassword.BackColor = System.Drawing.SystemColors.Control;
			this._lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblPassword.Location = new System.Drawing.Point(17, 47);
			this._lblPassword.Name = "_lblPassword";
			this._lblPassword.Size = new System.Drawing.Size(159, 20);
			this._lblPassword.TabIndex = 2;
			this._lblPassword.Text = "Password";
			this._lblPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtLogin
			// 
			this._txtLogin.BackColor = System.Drawing.SystemColors.Window;
			this._txtLogin.Location = new System.Drawing.Point(190, 25);
			this._txtLogin.Name = "_txtLogin";
			this._txtLogin.Size = new System.Drawing.Size(197, 20);
			this._txtLogin.TabIndex = 0;
			this._txtLogin.Text = "";
			this._txtLogin.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblLogin
			// 
			this._lblLogin.BackColor = System.Drawing.SystemColors.Control;
			this._lblLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblLogin.Location = new System.Drawing.Point(17, 25);
			this._lblLogin.Name = "_lblLogin";
			this._lblLogin.Size = new System.Drawing.Size(159, 20);
			this._lblLogin.TabIndex = 0;
			this._lblLogin.Text = "Login (Email Address)";
			this._lblLogin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _cmbAccessType
			// 
			this._cmbAccessType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbAccessType.Enabled = false;
			this._cmbAccessType.Location = new System.Drawing.Point(13, 160);
			this._cmbAccessType.Name = "_cmbAccessType";
			this._cmbAccessType.Size = new System.Drawing.Size(197, 21);
			this._cmbAccessType.Sorted = true;
			this._cmbAccessType.TabIndex = 3;
			this._cmbAccessType.Visible = false;
			this._cmbAccessType.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _btnRegister
			// 
			this._btnRegister.BackColor = System.Drawing.SystemColors.Control;
			this._btnRegister.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnRegister.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnRegister.Location = new System.Drawing.Point(312, 144);
			this._btnRegister.Name = "_btnRegister";
			this._btnRegister.TabIndex = 9;
			this._btnRegister.Text = "&Register";
			this._btnRegister.Click += new System.EventHandler(this.OnBtnRegister);
			this._btnRegister.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _btnLogin
			// 
			this._btnLogin.BackColor = System.Drawing.SystemColors.Control;
			this._btnLogin.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnLogin.Location = new System.Drawing.Point(312, 79);
			this._btnLogin.Name = "_btnLogin";
			this._btnLogin.TabIndex = 2;
			this._btnLogin.Text = "Sign &in";
			this._btnLogin.Click += new System.EventHandler(this.OnBtnLogin);
			this._btnLogin.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _groupBoxLogin
			// 
			this._groupBoxLogin.Controls.Add(this._txtAuthPassword);
			this._groupBoxLogin.Controls.Add(this._lblAuthPassword);
			this._groupBoxLogin.Controls.Add(this._txtAuthLogin);
			this._groupBoxLogin.Controls.Add(this._lblAuthLogin);
			this._groupBoxLogin.Controls.Add(this._btnLogin);
			this._groupBoxLogin.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._groupBoxLogin.Location = new System.Drawing.Point(14, 202);
			this._groupBoxLogin.Name = "_groupBoxLogin";
			this._groupBoxLogin.Size = new System.Drawing.Size(410, 116);
			this._groupBoxLogin.TabIndex = 1;
			this._groupBoxLogin.TabStop = false;
			this._groupBoxLogin.Text = "Existing User";
			// 
			// _txtAuthPassword
			// 
			this._txtAuthPassword.BackColor = System.Drawing.SystemColors.Window;
			this._txtAuthPassword.Location = new System.Drawing.Point(190, 49);
			this._txtAuthPassword.Name = "_txtAuthPassword";
			this._txtAuthPassword.PasswordChar = '*';
			this._txtAuthPassword.Size = new System.Drawing.Size(197, 20);
			this._txtAuthPassword.TabIndex = 1;
			this._txtAuthPassword.Text = "";
			this._txtAuthPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblAuthPassword
			// 
			this._lblAuthPassword.BackColor = System.Drawing.SystemColors.Control;
			this._lblAuthPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblAuthPassword.Location = new System.Drawing.Point(17, 49);
			this._lblAuthPassword.Name = "_lblAuthPassword";
			this._lblAuthPassword.Size = new System.Drawing.Size(159, 20);
			this._lblAuthPassword.TabIndex = 19;
			this._lblAuthPassword.Text = "Password";
			this._lblAuthPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtAuthLogin
			// 
			this._txtAuthLogin.BackColor = System.Drawing.SystemColors.Window;
			this._txtAuthLogin.Location = new System.Drawing.Point(190, 27);
			this._txtAuthLogin.Name = "_txtAuthLogin";
			this._txtAuthLogin.Size = new System.Drawing.Size(197, 20);
			this._txtAuthLogin.TabIndex = 0;
			this._txtAuthLogin.Text = "";
			this._txtAuthLogin.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblAuthLogin
			// 
			this._lblAuthLogin.BackColor = System.Drawing.SystemColors.Control;
			this._lblAuthLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblAuthLogin.Location = new System.Drawing.Point(17, 28);
			this._lblAuthLogin.Name = "_lblAuthLogin";
			this._lblAuthLogin.Size = new System.Drawing.Size(159, 20);
			this._lblAuthLogin.TabIndex = 17;
			this._lblAuthLogin.Text = "Login";
			this._lblAuthLogin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// RegistrationPanel
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this._groupBoxLogin);
			this.Controls.Add(this._groupBoxRegistration);
			this.Name = "RegistrationPanel";
			this.Size = new System.Drawing.Size(437, 335);
			this._groupBoxRegistration.ResumeLayout(false);
			this._groupBoxLogin.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#region Main Frame
		/// <summary>
		/// Any exception thrown while disposing is caught and discarded, so Dispose always returns
		/// normally.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if( disposing )
				{
					if(components != null)
					{
						components.Dispose();
					}
				}
				base.Dispose( disposing );
			}
			catch(Exception)
			{
			}
		}
		private void OnBtnRegister(object sender, System.EventArgs e)
		{
			Register();
		}
		/// <summary>
		/// This refills the sign-in fields from settings, including the stored password.
		/// The login is shown without the domain that Login() adds, as the credentials dialog does.
		/// </summary>
		public void InitAuthInfo()
		{
			_txtAuthLogin.Text = _mainFrame.BareLogin;
			_txtAuthPassword.Text = _mainFrame.Control.Settings.User.Password;
		}
		/// <summary>
		/// _btnLogin and _cmbAccessType have no line of their own. They follow only the Enabled
		/// state of their group boxes.
		/// </summary>
		public void SetEnabledMode(bool enable)
		{
			// Disabling a group box already greys out its children. The per-control lines also set
			// each child's own Enabled flag, so it holds even if a child is moved out of the
			// group.
			_groupBoxRegistration.Enabled = enable;
			_lblLogin.Enabled = enable;
			_txtLogin.Enabled = enable;
			_txtPassword.Enabled = enable;
			_lblPassword.Enabled = enable;
			_txtPasswordConfirm.Enabled = enable;
			_lblPasswordConfirm.Enabled = enable;
			_txtFirstName.Enabled = enable;
			_lblFirstName.Enabled = enable;
			_txtLastName.Enabled = enable;
			_lblLastName.Enabled = enable;
			_txtEmail.Enabled = enable;
			_lblEmail.Enabled = enable;
			_lblGender.Enabled = enable;
			_lblCountry.Enabled = enable;
			_cmbGender.Enabled = enable;
			_cmbCountry.Enabled = enable;
			_btnRegister.Enabled = enable;
			_groupBoxLogin.Enabled = enable;
			_lblAuthLogin.Enabled = enable;
			_txtAuthLogin.Enabled = enable;
			_txtAuthPassword.Enabled = enable;
			_lblAuthPassword.Enabled = enable;
		}
		/// <summary>
		/// The same handler is attached to every input and button, so one Enter key release maps to
		/// exactly one action.
		/// </summary>
		private void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if( Keys.Enter == e.KeyCode )
			{
				// Enter in any control of the sign-in group starts Login. Enter anywhere else,
				// including the registration fields, starts Register.
				if( sender.Equals(_txtAuthLogin) || sender.Equals(_txtAuthPassword) || sender.Equals(_btnLogin) )
				{
					Login();
				}
				else
				{
					Register();
				}
			}
		}
		private void OnBtnLogin(object sender, System.EventArgs e)
		{
			Login();
		}
		#endregion			
		#region Private methods
		private void Register()
		{
			// Ordinal, case-sensitive comparison. Two empty boxes count as a match, so an empty
			// password still goes through.
			if( _txtPassword.Text.Equals( _txtPasswordConfirm.Text ) )
			{
				// Copies the settings-level Guid into the user record before any other field is
				// set.
				_mainFrame.Control.Settings.User.Guid = _mainFrame.Control.Settings.Guid;
				// The typed login gets a fixed domain suffix here; Login() adds the same suffix,
				// so both paths store the full address.
				_mainFrame.Control.Settings.User.Login = _txtLogin.Text+"@camhost.example";
				_mainFrame.Control.Settings.User.Password = _txtPassword.Text;
				// The SelectedIndex is cast straight to the enum, so the item order must match the
				// enum values. The list is sorted, and "Private" < "Public" keeps the order set in
				// the constructor.
				_mainFrame.Control.Settings.User.AccessType = (UserInfo.eAccessType)_cmbAccessType.SelectedIndex;
				_mainFrame.Control.Settings.User.FirstName = _txtFirstName.Text;
				_mainFrame.Control.Settings.User.LastName = _txtLastName.Text;
				// Email gets the bare login text, without the suffix added to Login.
				_mainFrame.Control.Settings.User.Email = _txtLogin.Text;
				// This list is unsorted, so items 0..2 ("Unspecified", "Male", "Female") map
				// one-to-one onto eGender values 0..2.
				_mainFrame.Control.Settings.User.Gender = (UserInfo.eGender)_cmbGender.SelectedIndex;
				_mainFrame.Control.Settings.User.Country = (string)_cmbCountry.SelectedItem;
				// The main frame is told first, then the form is locked. Only a later
				// SetEnabledMode(true) unlocks it again.
				_mainFrame.HandleUIEvent(this, new UIEventArgs(UIEventArgs.eType.Register));
				SetEnabledMode(false);
			}
			else
			{
				// Nothing is written to settings and the panel stays enabled, so the user can
				// correct the passwords and try again.
				MessageBox.Show( "Invalid password confirmation", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}
		private void Login()
		{
			_mainFrame.Control.Settings.User.Login = _txtAuthLogin.Text+"@camhost.example";
			_mainFrame.Control.Settings.User.Password = _txtAuthPassword.Text;
			_mainFrame.HandleUIEvent( this, new UIEventArgs(UIEventArgs.eType.SignIn) );
			SetEnabledMode(false);
		}
		#endregion			
		#region Private members
		private System.Windows.Forms.Label _lblLogin;
		private System.Windows.Forms.TextBox _txtLogin;
		private System.Windows.Forms.TextBox _txtPassword;
		private System.Windows.Forms.Label _lblPassword;
		private System.Windows.Forms.TextBox _txtPasswordConfirm;
		private System.Windows.Forms.Label _lblPasswordConfirm;
		private System.Windows.Forms.TextBox _txtFirstName;
		private System.Windows.Forms.Label _lblFirstName;
		private System.Windows.Forms.TextBox _txtLastName;
		private System.Windows.Forms.Label _lblLastName;
		private System.Windows.Forms.Label _lblEmail;
		private System.Windows.Forms.Label _lblGender;
		private System.Windows.Forms.Label _lblCountry;
		private System.Windows.Forms.ComboBox _cmbGender;
		private System.Windows.Forms.Button _btnRegister;
		private System.Windows.Forms.ComboBox _cmbAccessType;
		private System.Windows.Forms.Button _btnLogin;
		private System.Windows.Forms.GroupBox _groupBoxRegistration;
		private System.Windows.Forms.GroupBox _groupBoxLogin;
		private System.Windows.Forms.TextBox _txtAuthPassword;
		private System.Windows.Forms.TextBox _txtAuthLogin;
		private System.Windows.Forms.Label _lblAuthPassword;
		private System.Windows.Forms.Label _lblAuthLogin;
		private System.Windows.Forms.ComboBox _cmbCountry;
		private System.Windows.Forms.TextBox _txtEmail;
		/// <summary>
		/// Holds the settings that the constructor reads and that Register and Login write. It also
		/// receives the UI events that they raise.
		/// </summary>
		private MainFrame _mainFrame;
		private System.ComponentModel.Container components = null;
		#endregion
	}
}
