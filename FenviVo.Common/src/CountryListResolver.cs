/*
 * Loads a list of country strings from an XML document at a URL, once, while the object is being
 * constructed. The URL is a built-in default unless a non-empty one is passed in. Resolve clears
 * the list, loads the document with DTD processing prohibited and adds the inner text of each
 * child of the country_list node. On failure it logs the error, returns false and keeps whatever
 * entries it added before the failure.
 */
using System;
using System.Collections;
using System.Xml;
using FenviVo.Generic;
using System.IO;

namespace FenviVo.Common
{
    /// <summary>
    /// Summary description for CountryListResolver.
    /// </summary>
    public class CountryListResolver
    {
        protected const string NODE_COUNTRY_LIST = "country_list";
        protected const string NODE_COUNTRY = "country";

        protected string _url = "http://fenvivo.net/sys/countries.xml";
        protected ArrayList _countryList = new ArrayList();

        public CountryListResolver(string url)
        {
            // A null or empty url keeps the default address.
            if (url != null && !url.Equals(""))
            {
                this._url = url;
            }

            Resolve();
        }

        public CountryListResolver()
        {
            Resolve();
        }

        #region public methods

        protected bool Resolve()
        {
            bool retval = false;

            this._countryList.Clear();

            try
            {
                XmlDocument doc = new XmlDocument();
                XmlReaderSettings settings = new XmlReaderSettings();
                // With DTDs prohibited, a document containing a DOCTYPE makes loading throw, which
                // the catch below logs, leaving the list empty.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                using (XmlReader reader = XmlReader.Create(this._url, settings))
                {
                    doc.Load(reader);
                }
                XmlNode countryListNode = Util.GetXmlNode(doc, NODE_COUNTRY_LIST);
                // Every child node is taken, whatever its element name, in document order.
                foreach (XmlNode node in countryListNode.ChildNodes)
                {
                    this._countryList.Add(node.InnerText);
                }
                Logger.WriteLog(string.Format("CountryList resolver found {0} countries", this._countryList.Count), Logger.LOG_INTERNAL);

                retval = true;
            }
            catch (Exception exc)
            {
                Logger.WriteLog(exc.Message, Logger.LOG_ERROR);
                Logger.WriteLog(exc.StackTrace, Logger.LOG_ERROR);
            }

            return retval;
        }

        #endregion

        #region properties

        /// <summary>
        /// Returns the list itself, so changes a caller makes also change this resolver's list.
        /// </summary>
        public ArrayList CountryList
        {
            get
            {
                return this._countryList;
            }
        }

        #endregion
    }
}
