/*
 * Snapshot of server load figures, serialized to XML. It holds queue sizes and processing rates,
 * client handler counts, upload and download rates, user and client counts and TCP server threads.
 * It also keeps a start time, the time the snapshot was taken and a version. Values arrive through
 * the full constructor, the copy constructor or property setters. ToXmlNode writes them as text
 * children of a system_info element, with both times as Unix milliseconds and the version as a
 * nested element.
 */
using System;
using System.Reflection;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// FenviVo Server system configuration info.
	/// </summary>
	public class SystemInfo
	{
		//--------------------------------------- 
		// Member 
		//--------------------------------------- 
		protected int _inQueueSize = 0;
		protected int _inQueueProcRate = 0;
		protected int _outQueueSize = 0;
		protected int _outQueueProcRate = 0;
		protected int _totalClientHandlerCount = 0;
		protected int _activeClientHandlerCount = 0;
		protected int _uploadRate = 0;
		protected int _downloadRate = 0;
		protected int _userCount = 0;
		protected int _clientCount = 0;
		protected int _tcpServerThreads = 0;
		/// <summary>
		/// No setter or constructor argument sets this, so it always records the moment this object
		/// was created. That is how each new instance marks its own snapshot time.
		/// </summary>
		protected DateTime _timestamp = DateTime.Now;
		/// <summary>
		/// The counter constructor does not set this. A real server start time must come through
		/// the StartTime setter or the copy constructor.
		/// </summary>
		protected DateTime _startTime = DateTime.Now;
		/// <summary>
		/// Defaults to the version of the assembly containing this class. Constructors that take a
		/// Version replace it.
		/// </summary>
		protected Version _version = Assembly.GetExecutingAssembly().GetName().Version;

		/// <summary>
		/// Takes every counter and the version. The start time and snapshot time stay at the moment
		/// of construction.
		/// </summary>
		public SystemInfo(int inQueueSize, int inQueueProcRate,
						int outQueueSize, int outQueueProcRate,
						int totalClientHandlerCount, int activeClientHandlerCount,
						int uploadRate, int downloadRate,
						int userCount, int clientCount, int tcpServerThreads, Version version)
		{
			_inQueueSize = inQueueSize;
			_inQueueProcRate = inQueueProcRate;
			_outQueueSize = outQueueSize;
			_outQueueProcRate = outQueueProcRate;
			_totalClientHandlerCount = totalClientHandlerCount;
			_activeClientHandlerCount = activeClientHandlerCount;
			_uploadRate = uploadRate;
			_downloadRate = downloadRate;
			_userCount = userCount;
			_clientCount = clientCount;
			_tcpServerThreads = tcpServerThreads;
			_version = version;
		}

		/// <summary>
		/// Copies every field except the snapshot time, which stays at this object's creation. A
		/// null info throws NullReferenceException at the first property read.
		/// </summary>
		public SystemInfo(SystemInfo info)
		{
			if (!this.Equals(info))
			{
				_inQueueSize = info.InQueueSize; 
				_inQueueProcRate = info.InQueueProcRate;
				_outQueueSize = info.OutQueueSize;
				_outQueueProcRate = info.OutQueueProcRate;
				_totalClientHandlerCount = info.TotalClientHandlerCount;
				_activeClientHandlerCount = info.ActiveClientHandlerCount;
				_uploadRate = info.UploadRate;
				_downloadRate = info.DownloadRate;
				_userCount = info.UserCount; 
				_clientCount = info.ClientCount;
				_tcpServerThreads = info.TcpServerThreads;
				_startTime = info.StartTime;
				_version = info.Version;				
			}
		}

		public SystemInfo()
		{			
		}
		
		/// <summary>
		/// Sets only the version; all counters stay 0.
		/// </summary>
		public SystemInfo(Version version)
		{
			_version = version;
		}

		public SystemInfo (string xml)
		{
			FromXmlNode(xml);						
		}

		//---------------------------------------------
		// Methods
		//---------------------------------------------			
		public override string ToString()
		{
			// Returns fixed text without any of the values.
			return string.Format("SystemInfo");
		}

		/// <summary>
		/// Appends a system_info element with thirteen text children and a version child that holds
		/// only major and minor. Build and revision are not written. Any exception is logged and
		/// gives false, and nodes appended before it stay in parent.
		/// </summary>
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)		
		{
			try
			{																				
				XmlNode systemInfoNode = doc.CreateElement("system_info");		
				parent.AppendChild(systemInfoNode);		
				XmlNode node = null;

				node = doc.CreateElement("in_queue_size");		
				node.InnerText = _inQueueSize.ToString();
				systemInfoNode.AppendChild(node);
			
				node = doc.CreateElement("in_queue_proc_rate");		
				node.InnerText = _inQueueProcRate.ToString();
				systemInfoNode.AppendChild(node);

				node = doc.CreateElement("out_queue_size");		
				node.InnerText = _outQueueSize.ToString();
				systemInfoNode.AppendChild(node);

				node = doc.CreateElement("out_queue_proc_rate");
				node.InnerText = _outQueueProcRate.ToString();
				systemInfoNode.AppendChild(node);

				node = doc.CreateElement("total_client_handler_count");
				node.InnerText = _totalClientHandlerCount.ToString();
				systemInfoNode.AppendChild(node);
				
				node = doc.CreateElement("active_client_handler_count");
				node.InnerText = _activeClientHandlerCount.ToString();
				systemInfoNode.AppendChild(node);
				
				node = doc.CreateElement("upload_rate");
				node.InnerText = _uploadRate.ToString();
				systemInfoNode.AppendChild(node);
				
				node = doc.CreateElement("download_rate");
				node.InnerText = _downloadRate.ToString();
				systemInfoNode.AppendChild(node);
				
				node = doc.CreateElement("user_count");
				node.InnerText = _userCount.ToString();
				systemInfoNode.AppendChild(node);

				node = doc.CreateElement("client_count");
				node.InnerText = _clientCount.ToString();
				systemInfoNode.AppendChild(node);

				// The tag name differs from the TcpServerThreads property, so readers of this XML
				// must use this tag.
				node = doc.CreateElement("tcp_server_threads_count");
				node.InnerText = _tcpServerThreads.ToString();
				systemInfoNode.AppendChild(node);

				node = doc.CreateElement("ts");
				// ts carries the snapshot time. start_time below uses the same millisecond
				// conversion.
				node.InnerText = Util.DateTimeToUnixMilliseconds(_timestamp).ToString();
				systemInfoNode.AppendChild(node);

				node = doc.CreateElement("start_time");
				node.InnerText = Util.DateTimeToUnixMilliseconds(_startTime).ToString();
				systemInfoNode.AppendChild(node);

				XmlNode versionNode = doc.CreateElement("version");
				systemInfoNode.AppendChild(versionNode);
				
				node = doc.CreateElement("major");
				// A null _version, which the constructors or the Version setter allow, throws
				// here. By then the other children are already appended, and the method returns
				// false.
				node.InnerText = _version.Major.ToString();
				versionNode.AppendChild(node);

				node = doc.CreateElement("minor");
				node.InnerText = _version.Minor.ToString();
				versionNode.AppendChild(node);

				return true;
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
				return false;
			}			
		}

		private void FromXmlNode (string xml)
		{
		}
		//---------------------------------------------
		// Properties 
		//---------------------------------------------			
		public int InQueueSize
		{
			get { return _inQueueSize; }
			// The setters only store values. Nothing validates them, so for example a negative
			// count is kept and serialized as given.
			set { _inQueueSize = value; }
		}

		public int InQueueProcRate
		{
			get { return _inQueueProcRate; }
			set { _inQueueProcRate = value; }
		}

		public int OutQueueSize
		{
			get { return _outQueueSize; }
			set { _outQueueSize = value; }
		}

		public int OutQueueProcRate
		{
			get { return _outQueueProcRate; }
			set { _outQueueProcRate = value; }
		}

		public int TotalClientHandlerCount
		{
			get { return _totalClientHandlerCount; }
			set { _totalClientHandlerCount = value; }
		}

		public int ActiveClientHandlerCount
		{
			get { return _activeClientHandlerCount; }
			set { _activeClientHandlerCount = value; }
		}

		public int UploadRate
		{
			get { return _uploadRate; }
			set { _uploadRate = value; }
		}

		public int DownloadRate
		{
			get { return _downloadRate; }
			set { _downloadRate = value; }
		}

		public int UserCount
		{
			get { return _userCount; }
			set { _userCount = value; }
		}

		public int ClientCount
		{
			get { return _clientCount; }
			set { _clientCount = value; }
		}

		public int TcpServerThreads 
		{ 
			get { return _tcpServerThreads; }
			set { _tcpServerThreads = value; }
		}

		public DateTime StartTime
		{
			get { return _startTime; }
			// Besides the copy constructor, this setter is the only way to give the object a start
			// time other than its own creation time.
			set { _startTime = value; }
		}

		public Version Version 
		{ 
			get { return _version; }
			set { _version = value; }
		}
	}
}
