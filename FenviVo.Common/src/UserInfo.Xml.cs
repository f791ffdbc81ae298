/*
 * Fills the private fields of a UserInfo from an XML string, reading each one from a child of the
 * document element through the Util readers. Text fields become "" when their element is missing.
 * Typed fields fall back to a default, mostly the field's current value, when their element is
 * missing or does not parse.
 */
using System;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// Reading side of UserInfo.ToXmlNode.
	/// </summary>
	public partial class UserInfo
	{
		/// <summary>
		/// Reads the user_inf element that ToXmlNode writes. On an error it is logged and the
		/// fields not yet read keep their defaults.
		/// </summary>
		private void FromXmlNode(string xml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				XmlNode root = doc.DocumentElement;

				_login = Util.GetXmlNodeData(root, "login");
				_password = Util.GetXmlNodeData(root, "psw");
				// Enums are read through byte, so text that byte.Parse rejects, such as 300 or a
				// name, keeps the current level.
				_level = (eLevel)Util.GetXmlNodeData(root, "level", (byte)_level);
				_accessType = (eAccessType)Util.GetXmlNodeData(root, "access_type", (byte)_accessType);
				_serviceType = (eServiceType)Util.GetXmlNodeData(root, "service_type", (byte)_serviceType);
				_sessionCount = Util.GetXmlNodeData(root, "sessions_count", _sessionCount);
				// A missing guid yields "", which new Guid rejects; the catch logs it, and imei
				// and every field after it keep their previous values.
				_guid = new Guid(Util.GetXmlNodeData(root, "guid"));
				_imei = Util.GetXmlNodeData(root, "imei");
				// Times are held as Unix milliseconds; "0" becomes 1970-01-01 UTC, shown as local
				// time.
				_registrationDate = Util.UnixMillisecondsToDateTime(Util.GetXmlNodeData(root, "reg_date", Util.DateTimeToUnixMilliseconds(_registrationDate)));
				_activationDate = Util.UnixMillisecondsToDateTime(Util.GetXmlNodeData(root, "act_date", Util.DateTimeToUnixMilliseconds(_activationDate)));
				_servicePeriod = TimeSpan.FromMilliseconds(Util.GetXmlNodeData(root, "serv_per", (long)_servicePeriod.TotalMilliseconds));
				_accountStatus = (eUserAccountStatus)Util.GetXmlNodeData(root, "account_status", (byte)_accountStatus);
				_firstName = Util.GetXmlNodeData(root, "f_name");
				_lastName = Util.GetXmlNodeData(root, "l_name");
				_gender = (eGender)Util.GetXmlNodeData(root, "gender", (byte)_gender);
				_email = Util.GetXmlNodeData(root, "email");
				_country = Util.GetXmlNodeData(root, "country");
				// Unlike the other typed fields, online falls back to false, not its current
				// value.
				_online = Util.GetXmlNodeData(root, "online", false);
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}
		}
	}
}
