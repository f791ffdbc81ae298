/*
 * Sends a list of UserInfo objects as UTF-8 XML after the base header. The XML has a <user_lst>
 * root with one element per user, as written by UserInfo.ToXmlNode. Serialize appends this XML to
 * the header bytes. The byte-array constructor runs DeSerialize, which turns every <user_inf>
 * child of the root back into a UserInfo. The message is valid when the XML parsed, even if no
 * users were found.
 */
using System;
using System.Xml;
using FenviVo.Common;

namespace FenviVo.Net
{
    public class UpdateUsersReq : NetMessage
    {
        /// <summary>
        /// Holds the caller's ArrayList as given. After parsing, it holds new UserInfo objects, or
        /// null if the XML could not be read.
        /// </summary>
        private System.Collections.ArrayList _userList = null;

        public UpdateUsersReq(eOriginatorType originatorType, System.Collections.ArrayList userList)
            : base(NetMessage.ID_UPDATE_USERS_REQ, originatorType)
        {
            _userList = userList;
        }

        public UpdateUsersReq(byte[] msg)
        {
            DeSerialize(msg);
        }

        #region ISerializable Members

        protected override int DeSerialize(byte[] msg)
        {
            int finger = base.DeSerialize(msg);
            // A non-positive header offset or an empty payload returns -1 and leaves the list
            // unchanged.
            if (finger > 0 && ((msg.Length - finger) > 0))
            {
                _userList = XmlToUserList(msg, finger, msg.Length - finger);
                // Invalid when the XML could not be read and the list is null.
                _isValid = (null != _userList);
                return finger;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] result = base.Serialize();
            byte[] xmlData = UserListToXml();

            // Example: a 12-byte header and 300 bytes of XML give a 312-byte array with the XML
            // starting at index 12.
            byte[] temp = new byte[result.Length + xmlData.Length];
            int finger = 0;
            Generic.Util.CopyArray(result, 0, temp, finger, result.Length);
            finger += result.Length;
            Generic.Util.CopyArray(xmlData, 0, temp, finger, xmlData.Length);
            finger += xmlData.Length;

            return temp;
        }

        #endregion

        #region Property

        public System.Collections.ArrayList UserList { get { return _userList; } }

        #endregion

        public override string ToString()
        {
            // Only the number of users is printed; a null list is shown as 0.
            return string.Format("UpdateUsersReq:{0},users={1}",
                base.ToString(),
                (null == _userList) ? 0 : _userList.Count );
        }

        #region Xml 操作

        private byte[] UserListToXml()
        {
            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();
                // The root is named user_lst, unlike the <data> root of the single-user messages.
                // XmlToUserList reads the children of this root.
                doc.LoadXml(string.Format("<{0}></{1}>", "user_lst", "user_lst"));
                
                // Each element must be a UserInfo, because foreach casts it. Users are written in
                // list order under the root.
                foreach (UserInfo user in _userList)
                {
                    user.ToXmlNode(doc, doc.DocumentElement);                   
                }                

                // An empty list still produces a document with only the root, which parses back to
                // an empty list.
                return System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);

            }
            catch (Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
                return null;
            }
        }


        public System.Collections.ArrayList XmlToUserList(byte[] raw, int index, int count)
        {
            // A failed parse returns null.
            System.Collections.ArrayList userList = new System.Collections.ArrayList();
            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, DTDs and external entities named in received XML are not
                // fetched.
                doc.XmlResolver = null;
                string xml =(System.Text.Encoding.UTF8.GetString(raw, index, count));
                doc.LoadXml(xml);

                doc.SelectNodes("/user_lst/user_lst");
                // Only direct children of the root are examined, so <user_inf> elements nested
                // deeper are not read.
                XmlNodeList nodeList =doc.DocumentElement.ChildNodes;

                foreach (XmlNode node in nodeList)
                {
                    // Children with any other name, including text and whitespace nodes, are
                    // skipped.
                    if (node.Name.Equals("user_inf"))
                    {
                        // The whole element, tags included, is given to UserInfo. The single-user
                        // messages instead pass only the inside of their root.
                        UserInfo user = new UserInfo(node.OuterXml);                                        
                        userList.Add(user);
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
                // Users parsed before the failure are discarded; the caller sees null.
                userList = null;

            }
            return userList;
        } 
        #endregion

    }
}
