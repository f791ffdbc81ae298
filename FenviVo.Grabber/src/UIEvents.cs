using System;

namespace FenviVo.Events
{
	/// <summary>
	/// Handler for requests from the state machine and the panels to the main window.
	/// </summary>
	public delegate void UICallbackEventHandler(object sender, UICallbackEventArgs e);

	/// <summary>
	/// A user action passed from the window to GrabControl.OnUIEvent.
	/// </summary>
	public class UIEventArgs : EventArgs
	{
		public enum eType
		{
			/// <summary>File > Sign out.</summary>
			SignOut,
			/// <summary>Register a new account from the registration panel.</summary>
			Register,
			/// <summary>Sign in an existing account from the registration panel.</summary>
			SignIn,
			/// <summary>Sign in again with the credentials entered in the credentials dialog.</summary>
			RetrySignIn
		};

		private eType _type;

		public UIEventArgs(eType type)
		{
			_type = type;
		}

		public eType Type { get { return _type; } }

		public override string ToString()
		{
			return _type.ToString();
		}
	}

	/// <summary>
	/// A request to the main window; Data carries the payload and may be null.
	/// </summary>
	public class UICallbackEventArgs : EventArgs
	{
		public enum eType
		{
			/// <summary>Application state changed; Data is (byte)GrabControl.eState.</summary>
			state,
			/// <summary>Status-bar text; Data is a string.</summary>
			info,
			/// <summary>Pop-up notification; Data is a Notification.</summary>
			notification,
			/// <summary>Hide the pop-up notification.</summary>
			notificationHide,
			/// <summary>Credentials are needed; the window asks for them.</summary>
			authRequire,
			/// <summary>Uploading state; Data is a byte read as eMode (0 = a grabber is running).</summary>
			mode,
			/// <summary>Scheduler state; Data is a byte (0 = scheduler on, 1 = off).</summary>
			schedulerState,
			/// <summary>Registration or sign-in failed; the registration panel is shown and usable again.</summary>
			waitReg
		};

		private eType _type;
		private object _data = null;

		public UICallbackEventArgs(eType type)
		{
			_type = type;
		}

		public UICallbackEventArgs(eType type, object data)
		{
			_type = type;
			_data = data;
		}

		public eType Type { get { return _type; } }
		public object Data { get { return _data; } }

		public override string ToString()
		{
			return String.Format("{0}/{1}", _type, _data);
		}
	}
}
