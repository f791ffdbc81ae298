/*
 * Maps service types to Yield settings, loaded when the object is built from an XML document at a
 * URL or file path. LoadPolicy keeps each yield child of the root element, keyed by its
 * service_type attribute. If loading or parsing throws, it falls back to the three fixed entries
 * from CreateDefaultPolicy. Save writes the entries back under a service_list root, and GetYield
 * reads one entry, returning a fresh Yield if the lookup throws.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Runtime;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// Service policy definition.
	/// </summary>
	public class ServicePolicy
	{			
		//--------------------------------------- 
		// Member 
		//--------------------------------------- 

		private SortedList _serviceTypes = new SortedList();
		private string _url = "http://policy-host.example/sys/service_policy.xml";
		
		//--------------------------------------- 
		// Constructors / Destructor 
		//--------------------------------------- 
		public ServicePolicy(string url)
		{
			// A null or empty url keeps the built-in default location.
			if (url != null && !url.Equals(""))
				_url = url;

			LoadPolicy();
		}
	
		public ServicePolicy()
		{			
			LoadPolicy();
		}

		//--------------------------------------- 
		// Methods
		//--------------------------------------- 
		private void LoadPolicy()						
		{
			_serviceTypes.Clear();

			try
			{				
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				// XmlDocument.Load accepts either a URL or a local file path here.
				doc.Load(_url);							
 
				foreach(XmlNode node in doc.DocumentElement.ChildNodes)
				{
					if (node.Name.Equals("yield"))
					{
						int type = Util.GetXmlNodeAttributeValue(node, "service_type", 0);							
						Yield yield = new Yield(node.OuterXml);
						// SortedList.Add throws on a duplicate key. That sends control to the
						// catch, which replaces everything read so far with the defaults.
						_serviceTypes.Add(type, yield); 
					}
				}				
			}
			catch (Exception e)
			{
				// CreateDefaultPolicy clears the list first, so entries added before the failure
				// do not survive alongside the defaults.
				CreateDefaultPolicy();
				Logger.WriteLog(e.Message, 1);
				Logger.WriteLog(e.StackTrace, 1);
			}
		}

		private void CreateDefaultPolicy()
		{
			_serviceTypes.Clear();
			_serviceTypes.Add(UserInfo.eServiceType.sBasic, new Yield(1,  1, 56,  10, 30, 1.99f)); 
			_serviceTypes.Add(UserInfo.eServiceType.sAdvanced, new Yield(2, 2, 100, 20, 60, 3.99f)); 
			_serviceTypes.Add(UserInfo.eServiceType.sPremium, new Yield(5, 5, 150, 30, 70, 5.99f)); 		
		}

		public bool Save (string file) 
		{
			bool success = false;

			try
			{
				 XmlDocument doc = new XmlDocument();
				 doc.LoadXml("<service_list></service_list>");

				foreach (int type in _serviceTypes.Keys)
				{	
					((Yield)_serviceTypes.GetByIndex(type)).ToXmlNode(doc, doc.DocumentElement, (UserInfo.eServiceType)type);
				}

				XmlTextWriter writer = new XmlTextWriter(file, Encoding.UTF8);
				doc.Save(writer);
				writer.Close();
				// success becomes true only after the document is saved and the writer closed. Any
				// exception is logged and leaves it false.
				success = true;
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, 1);
				Logger.WriteLog(e.StackTrace, 1);
			}
			
			return success;
		}
		
		//--------------------------------------- 
		// Properties 
		//--------------------------------------- 
		public Yield GetYield(UserInfo.eServiceType serviceType)
		{
			try
			{
				return (Yield)_serviceTypes.GetByIndex((int)serviceType);
			}
			catch (Exception)
			{
				// A failed lookup returns a new default Yield instead of throwing.
				return new Yield();
			}
		}

		public SortedList ServiceTypes
		{
			get { return _serviceTypes; }
			// The setter replaces the whole table, and Save and GetYield then work on whatever
			// list was set.
			set { _serviceTypes = value; }
		}
		
	}
}
