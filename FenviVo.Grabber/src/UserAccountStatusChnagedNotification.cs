/*
 * Immutable notice carrying a user account status and an optional description, which stays empty
 * when the one-argument constructor is used.
 */
using FenviVo.Common;

namespace FenviVo.Grabber
{
	public class UserAccountStatusChnagedNotification
	{
		private eUserAccountStatus	_status = eUserAccountStatus.sValid;
		private string				_description = "";

		public UserAccountStatusChnagedNotification(eUserAccountStatus status)
		{
			this._status = status;
		}
		public UserAccountStatusChnagedNotification(eUserAccountStatus status, string description)
		{
			this._status = status;
			this._description = description;
		}

		public eUserAccountStatus Status { get { return this._status; } }
		public string Description { get { return this._description; } }
	}
}
