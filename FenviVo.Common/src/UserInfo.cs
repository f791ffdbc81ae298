/*
 * Account record for one user. It holds credentials, level, access and service type, identifiers,
 * dates, account status, personal details and an online flag, plus a session count and optional
 * statistics. Most property setters store the value and raise the Modified event; Online and
 * Statistics do not, and Country ignores null or empty values. ToXmlNode writes the record as a
 * user_inf element. The copy constructor and Update take values from another instance, and the
 * static string arrays give display names indexed by enum value.
 */
using System;
using System.Text;
using System.Xml;
using System.Runtime.CompilerServices;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// User information.
	/// </summary>
	public partial class UserInfo
	{
		//---------------------------------------------
		// Types
		//---------------------------------------------	
		public enum eLevel
		{
			lRestricted = 0,
			lClientAdmin = 1,
			lSystemAdmin = 2			
		}

		public enum eGender
		{
			gUnspecified = 0,
			gMale = 1,
			gFemale = 2
		}

		public static string[] Levels
		{
			// Index i names eLevel value i. For example, Levels[(int)eLevel.lSystemAdmin] is
			// "System Administrator". Each read builds a new array, so a caller that modifies it
			// affects no one else.
			get { return new string[] { "Restricted", "Client Administrator", "System Administrator" }; }
		}

		public static string[] Genders
		{
			get { return new string[] { "Unspecified", "Male", "Female" }; }
		}

		public enum eServiceType 
		{
			sBasic = 0,
			sAdvanced = 1,
			sPremium = 2
		};
		
		public static string[] ServiceTypes
		{
			// Indexed by eServiceType the same way: (int)sPremium is 2, which gives "Premium".
			get { return new string[] { "Basic", "Advanced", "Premium" }; }
		}

		public enum eAccessType 
		{
			aPrivate = 0,
			aPublic = 1
		};

		public static string[] AccessTypes
		{
			get { return new string[] { "Private", "Public" }; }
		}

		public static string[] AccountStatuses
		{
			get { return new string[] { "NotRegistered", "Valid", "About to Expire", "Expired", "Disabled" }; }
		}


		//---------------------------------------------
		// Member
		//---------------------------------------------		
		private string _login = "";
		private string _password = "";
		private eLevel _level = eLevel.lClientAdmin;
		private eAccessType _accessType = eAccessType.aPrivate;
		private eServiceType _serviceType = eServiceType.sBasic;
		private Guid _guid = Guid.Empty;	
		private string _imei = "";
		private DateTime _registrationDate = DateTime.Now;
		private DateTime _activationDate = DateTime.Now;
		private TimeSpan _servicePeriod = TimeSpan.FromSeconds(0);
		private eUserAccountStatus _accountStatus = eUserAccountStatus.sNotRegistered;
		private string _firstName = "";
		private string _lastName = "";
		private string _email = "";
		private eGender _gender = eGender.gUnspecified;
		private string _country = "";		
		private bool _online = false;	
		
		//---------------------------------------------
		// Event related members
		//---------------------------------------------
		private EventHandler OnModifiedEvent = null;
		
		//---------------------------------------------
		// Properties
		//---------------------------------------------
						

		/// <summary>
		/// Retreives user event handlers.
		/// </summary>
		public event EventHandler Modified
		{
			// Synchronized locks the add and remove accessors on this instance, so concurrent
			// subscribe and unsubscribe calls do not lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				OnModifiedEvent += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				OnModifiedEvent -= value;
			}			
		}

		private void NotifyModifiedEventListeners()
		{			
			// Raises Modified with this instance as sender and empty event args. Handlers run
			// synchronously on the caller's thread, before the calling setter returns.
			if (OnModifiedEvent != null)
				OnModifiedEvent(this, new EventArgs());				
		}
		
		//---------------------------------------------
		// Constructors / Destructors
		//---------------------------------------------
		public UserInfo(string login, string password, eLevel level, eAccessType accessType, eServiceType serviceType, Guid guid, string imei, DateTime activationDate, TimeSpan servicePeriod, string firstName, string lastName, string email, eGender gender, string country)
		{
			// The login is stored lower-cased here, and a null login throws
			// NullReferenceException. The three-argument constructor stores it as given, but the
			// Login getter and ToXmlNode lower-case it on read.
			_login = login.ToLower();
			_password = password;
			_level = level;
			_accessType = accessType;
			_serviceType = serviceType;
			_guid = guid;
			_imei = imei;
			_activationDate = activationDate;
			_servicePeriod = servicePeriod;
			_firstName = firstName;
			_lastName = lastName;
			_email = email;
			_gender = gender;
			_country = country;
		}

		public UserInfo()
		{}	
					
		/// <summary>
		/// Copies every field, including registration date, account status and online flag. The
		/// session count and statistics are not copied and stay at 0 and null. Fields are assigned
		/// directly, so no Modified event is raised.
		/// </summary>
		public UserInfo (UserInfo user)
		{
			if (!this.Equals(user))
			{
				_login = user.Login;
				_password = user.Password;
				_level = user.Level;
				_accessType = user.AccessType;
				_serviceType = user.ServiceType;
				_guid = user.Guid;
				_imei = user.IMEI;
				_registrationDate = user.RegistrationDate;
				_activationDate = user.ActivationDate;
				_servicePeriod = user.ServicePeriod;
				_accountStatus = user.AccountStatus;
				_firstName = user.FirstName;
				_lastName = user.LastName;
				_email = user.Email;
				_gender = user.Gender;
				_country = user.Country;
				_online = user.Online;			
			}
		}
					
		/// <summary>
		/// Sets only login, password and guid. The other fields keep their defaults: level
		/// lClientAdmin, access aPrivate, service sBasic, status sNotRegistered, and both dates at
		/// construction time.
		/// </summary>
		public UserInfo (string login, string password, Guid guid)
		{
			_login = login;
			_password = password;
			_guid = guid;
		}
						
		public UserInfo (string xml)
		{
			FromXmlNode(xml);						
		}
	
		//---------------------------------------------
		// Methods
		//---------------------------------------------			
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)		
		{
			// Builds a user_inf element with one text child per field. Enums are written as byte
			// values (for example lSystemAdmin as 2), dates as Unix milliseconds via Util, and
			// online as "True" or "False". Statistics are not written.
			try
			{
				XmlNode userInfoNode = doc.CreateElement("user_inf");		
				parent.AppendChild(userInfoNode);		
				XmlNode node = null;

				node = doc.CreateElement("login");		
				node.InnerText = _login.ToLower();
				userInfoNode.AppendChild(node);
			
				node = doc.CreateElement("psw");		
				node.InnerText = _password;
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("level");
				node.InnerText = ((byte)_level).ToString();
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("access_type");
				node.InnerText = ((byte)_accessType).ToString();
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("service_type");
				node.InnerText = ((byte)_serviceType).ToString();
				userInfoNode.AppendChild(node);
				
				node = doc.CreateElement("sessions_count");
				node.InnerText = _sessionCount.ToString();
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("guid");
				node.InnerText = _guid.ToString();
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("imei");
				node.InnerText = _imei.ToString();
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("reg_date");
				node.InnerText = Util.DateTimeToUnixMilliseconds(_registrationDate).ToString();
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("act_date");
				node.InnerText = Util.DateTimeToUnixMilliseconds(_activationDate).ToString();
				userInfoNode.AppendChild(node);
			
				node = doc.CreateElement("serv_per");
				// The cast to long drops fractional milliseconds. For example, 1.5 ms becomes 1,
				// and a 30-day period becomes 2592000000.
				node.InnerText = ((long)_servicePeriod.TotalMilliseconds).ToString();
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("account_status");
				node.InnerText = ((byte)_accountStatus).ToString();
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("f_name");
				node.InnerText = _firstName;
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("l_name");
				node.InnerText = _lastName;
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("gender");
				node.InnerText = ((byte)_gender).ToString();
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("email");
				node.InnerText = _email;
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("country");
				node.InnerText = _country;
				userInfoNode.AppendChild(node);

				node = doc.CreateElement("online");
				node.InnerText = _online.ToString();
				userInfoNode.AppendChild(node);			

				return true;
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
				// Any exception, such as a null string field, is logged and gives false, and
				// children appended before it stay in parent.
				return false;
			}			
		}

		
		//---------------------------------------------
		// Properties 
		//---------------------------------------------
		public string Login 
		{ 
			get 
			{ 
				// Lower-cased on every read, so a login stored as "User1" reads as "user1".
				return _login.ToLower(); 
			}			
			set 
			{ 
				// Stored as given. Nick and ToString read _login directly and so see the original
				// case.
				_login = value;
				NotifyModifiedEventListeners();
			}
		}

		public string Password 
		{ 
			get { return _password; }
			set 
			{ 
				_password = value;
				NotifyModifiedEventListeners();
			}
		}

		public eLevel Level
		{ 
			get  { return _level; }
			set 
			{ 
				_level = value;
				NotifyModifiedEventListeners();
			}						
		}

		public eAccessType AccessType
		{ 
			get { return _accessType; }
			set 
			{ 
				_accessType = value;
				NotifyModifiedEventListeners();
			}
		}

		public eServiceType ServiceType
		{ 
			get { return _serviceType; }
			set 
			{ 
				_serviceType = value;
				NotifyModifiedEventListeners();
			}
		}

		public Guid Guid
		{ 
			get { return _guid; }
			set 
			{ 
				_guid = value;
				NotifyModifiedEventListeners();
			}
		}
		
		public string IMEI
		{ 
			get { return _imei; }
			set 
			{ 
				_imei = value;
				NotifyModifiedEventListeners();
			}
		}	

		public DateTime ActivationDate
		{ 
			get { return _activationDate; }
			set 
			{ 
				_activationDate = value;
				NotifyModifiedEventListeners();
			}
		}
		
		public DateTime RegistrationDate
		{ 
			get { return _registrationDate; }
			set 
			{ 
				_registrationDate = value;
				NotifyModifiedEventListeners();
			}
		}

		public TimeSpan ServicePeriod
		{ 
			get { return _servicePeriod; }
			set 
			{ 
				_servicePeriod = value;
				NotifyModifiedEventListeners();
			}
		}

		public eUserAccountStatus AccountStatus
		{ 
			get { return _accountStatus; }
			set 
			{ 
				_accountStatus = value;
				NotifyModifiedEventListeners();
			}
		}

		public string Nick 
		{ 
			get 
			{
				// With an empty first name, the nick falls back to the login passed through
				// Util.UndecorateLogin, in its stored case.
				if (_firstName.Length <= 0)
					return Util.UndecorateLogin(_login);
				else
					return _firstName;
			}
		}

		public string FirstName
		{
			get { return _firstName; }
			set 
			{ 
				_firstName = value;
				NotifyModifiedEventListeners();
			}
		}

		public string LastName
		{
			get { return _lastName; }
			set 
			{ 
				_lastName = value;
				NotifyModifiedEventListeners();
			}
		}

		public string Email
		{
			get { return _email; }
			set 
			{ 
				_email = value;
				NotifyModifiedEventListeners();
			}
		}

		public eGender Gender
		{
			get { return _gender; }
			set 
			{ 
				_gender = value;
				NotifyModifiedEventListeners();
			}
		}

		public string Country
		{
			get { return _country; }
			set
			{ 
				// Null or empty values are ignored without raising Modified, so this property can
				// never clear the country.
				if (value != null && value.Length > 0)
				{
					_country = value;
					NotifyModifiedEventListeners();
				}
			}
		}	

		public ulong SessionCount
		{
			get { return _sessionCount; }
			set
			{ 
				_sessionCount = value;
				NotifyModifiedEventListeners();
			}
		}

		public Statistics Statistics
		{
			get { return _statistics; }
			// Neither this setter nor the Online setter raises Modified.
			set 
			{ 
				_statistics = value; 
			}
		}

		public bool Online
		{
			get { return _online; }
			set 
			{ 
				_online = value;
			}
		}
	
		private Statistics _statistics = null;
		/// <summary>
		/// Written to XML as sessions_count, but neither the copy constructor nor Update carries it
		/// over.
		/// </summary>
		private ulong _sessionCount = 0;
		
		//---------------------------------------------
		// Util 
		//---------------------------------------------		
		
		public bool Update(UserInfo user)
		{					
			// Copies every field except login, session count and statistics. It returns false
			// without changes when Equals reports user equal to this instance.
			if (!this.Equals(user))
			{
				_password = user.Password;
				_level = user.Level;
				_accessType = user.AccessType;
				_serviceType = user.ServiceType;
				_guid = user.Guid;
				_imei = user.IMEI;
				_registrationDate = user.RegistrationDate;
				_activationDate = user.ActivationDate;
				_servicePeriod = user.ServicePeriod;
				_accountStatus = user.AccountStatus;
				_firstName = user.FirstName;
				_lastName = user.LastName;
				_email = user.Email;
				_gender = user.Gender;
				_country = user.Country;
				_online = user.Online;
				// Raises one notification after all fields are copied, so handlers see the
				// complete new record rather than one event per field.
				NotifyModifiedEventListeners();

				return true;
			}

			return false;
		}
												
		public override string ToString()
		{
			StringBuilder b = new StringBuilder();
			// Returns the login as stored, without the lower-casing the Login getter applies.
			b.Append(_login);			
			return b.ToString();
		}		
	}
}
