/*
 * Plain data holders for a user's usage history. Statistics pairs a login with a list of sessions.
 * Each Session carries an id, login and logout times and a list of activations, and each
 * Activation records a type, grabber, mode, bitrate and time. Nothing here fills or checks the
 * lists: callers build them, and the objects keep the references they are given.
 */
using System;
using System.Collections;

namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for Statistics.
	/// </summary>
	public class Statistics
	{
		public class Session
		{
			public class Activation
			{
				private eActivationType _type = eActivationType.local;
				private eMode _mode = eMode.on;
				private string _grabber = "";
				private int _bitrate = 0;
				private DateTime _datetime = DateTime.Now;

				/// <summary>
				/// Without a datetime argument, the activation time is the local time at which the
				/// object was constructed.
				/// </summary>
				public Activation(eActivationType type, string grabber, eMode mode, int bitrate)
				{
					_type = type;
					_grabber = grabber;
					_mode = mode;
					_bitrate = bitrate;
				}

				public Activation(eActivationType type, string grabber, eMode mode, int bitrate, DateTime datetime)
				{
					_type = type;
					_grabber = grabber;
					_mode = mode;
					_bitrate = bitrate;
					_datetime = datetime;
				}

				public string Grabber
				{
					get { return _grabber; }
				}

				public eActivationType Type
				{
					get { return _type; } 
				}

				public eMode Mode
				{
					get { return _mode; } 
				}
				
				public int Bitrate
				{
					get { return _bitrate; } 
				}

				public DateTime DateTime
				{
					get { return _datetime; } 
				}
			}

			private ulong _id = 0;
			private DateTime _login = DateTime.Now; 
			private DateTime _logout = DateTime.Now; 
			/// <summary>
			/// Starts empty. Activations returns this same list, so callers add Activation objects
			/// through it.
			/// </summary>
			private ArrayList _activations = new ArrayList();
			
			public Session(ulong id, DateTime login, DateTime logout)
			{
				_id = id;
				_login = login;
				_logout = logout;
			}

			public ArrayList Activations
			{
				get { return _activations; }
			}

			public DateTime Login
			{
				get { return _login; }
			}

			public ulong ID
			{
				get { return _id; }
			}
			
			public DateTime Logout
			{
				get { return _logout; }
			}
		}
		
		private string _userLogin = "";
		private ArrayList _sessions = null;
		
		/// <summary>
		/// The sessions list is stored by reference as given. It may be null, and Sessions then
		/// returns null.
		/// </summary>
		public Statistics(string userLogin, ArrayList sessions)
		{
			_userLogin = userLogin;
			_sessions = sessions;
		}
		

		public ArrayList Sessions
		{
			get { return _sessions; }
		}

		public string UserLogin
		{
			get { return _userLogin; } 
		}
	}
}
