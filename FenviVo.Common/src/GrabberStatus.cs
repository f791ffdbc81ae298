using System;
using System.Net;
using System.Text;
using System.Drawing;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// Описывает состояние граббера.
	/// </summary>
	public class GrabberStatus : IBinSerializable
	{
		#region Members

		private string _owner = "";

        /// <summary>
        /// IP адрес устройства. Если не определен, то IPAddress.Any.
        /// </summary>
		private IPEndPoint _ip = new IPEndPoint(IPAddress.Any, 0);

        /// <summary>
        /// Имя хоста устройства. Если не определен, то пустая строка.
        /// </summary>
        private string _host = "";

        /// <summary>
        /// Название устройства. Если не определнно, то пустая строка.
        /// </summary>
		private string _alias = "";

        /// <summary>
        /// Название устройства.
        /// </summary>
        private string _grabber = "";


        /// <summary>
        /// Какой тип профайла используется на плате.
        /// </summary>
        private string _encoderProfile = "1";

        /// <summary>
        /// URL для публикации. Если не определен, то путсая строка.
        /// </summary>
        private string _publishingPoint = "";


        /// <summary>
        /// Сосотояние устройства.
        /// </summary>
        private eGrabberState _state = eGrabberState.idle;

        /// <summary>
        /// Режим работы устройства.
        /// </summary>
        private eGrabberMode _mode = eGrabberMode.web;

        /// <summary>
        /// Уникальный идентификатор устройства.
        /// </summary>
		private Guid _guid = Guid.Empty;
	
        /// <summary>
        /// Признак включения передачи потока.
        /// </summary>
        private bool _capture = false;

        /// <summary>
        /// Признак включения видимости устройтсва из портала.
        /// </summary>
        private bool _public = false;

        /// <summary>
        /// Последняя сообщение об ошибке от устройства. Если нет, то пустая строка.
        /// </summary>
        private string _errorDescription = "";

        /// <summary>
        /// Время последнего обновления устройства
        /// </summary>
        private DateTime _lastUpdateTime = DateTime.Now;

        /// <summary>
        /// Транспорт для передачи потока с устройства.
        /// </summary>
        private eTransport _transport = eTransport.tcp;

        /// <summary>
        /// Превью, полученное с камеры
        /// </summary>
        private System.Drawing.Image _preview = null;

        /// <summary>
        /// Имя сценария для включения. Если не установлено, то пустая строка.
        /// </summary>
        private string _on = "";

        /// <summary>
        /// Имя сценария для выключения. Если не установлено, то пустая строка.
        /// </summary>
        private string _off = "";

        /// <summary>
        /// Признак постоянной передачи потока независимо от наличия клиентов.
        /// </summary>
        private bool _alwaysOn = true;

		#endregion

        public GrabberStatus(IPEndPoint ip, 
                            string host, 
                            string alias,
                            string grabber,
                            eTransport transport, 
                            string publishingPoint, 
                            string On,
                            string Off,
                            bool alwaysOn,
                            eGrabberState state,
							eGrabberMode mode,
                            Guid guid,
							bool capture,
							bool publik,
							string errorDescription,
                            System.Drawing.Image preview)
		{
			// Arguments go straight to the fields and skip the null and empty checks the setters
			// make. LastUpdateTime is the construction time and EncoderProfile stays "1".
			_ip = ip;
            _host = host;
			_alias = alias;
            _grabber = grabber;
            _transport = transport;
            _publishingPoint = publishingPoint;
            _on = On;
            _off = Off;
            _alwaysOn = alwaysOn;
			_state = state;
			_mode = mode;
			_guid = guid;
			_capture = capture;
			_public = publik;
			_errorDescription = errorDescription;
            _preview = preview;
		}

        /// <summary>
        /// Same as the constructor above but also sets Owner, which the other leaves empty.
        /// </summary>
        public GrabberStatus(string owner, 
                            IPEndPoint ip,
                            string host,
                            string alias,
                            string grabber,
                            eTransport transport, 
                            string publishingPoint, 
                            string On,
                            string Off,
                            bool alwaysOn,
                            eGrabberState state,
                            eGrabberMode mode,
                            Guid guid,
                            bool capture,
                            bool publik,
                            string errorDescription,
                            System.Drawing.Image preview)
        {
			_owner = owner;
            _ip = ip;
            _host = host;
            _alias = alias;
            _grabber = grabber;
            _transport = transport;
            _publishingPoint = publishingPoint;
            _on = On;
            _off = Off;
            _alwaysOn = alwaysOn;
            _state = state;
            _mode = mode;
            _guid = guid;
            _capture = capture;
            _public = publik;
            _errorDescription = errorDescription;
            _preview = preview;
        }

		public GrabberStatus()
		{

		}

		public void Update(GrabberStatus gs)
		{
			// Equals is not overridden in this class, so this check only skips updating an object
			// from itself.
			if (gs.Equals(this)) return;

			// LastUpdateTime and EncoderProfile are not copied. Preview refers to the same Image
			// object as the source.
			_owner = gs.Owner;
            _ip = gs.IP;
            _host = gs.Host;
			_alias = gs.Alias;
            _grabber = gs.Grabber;
            _transport = gs.Transport;
            _publishingPoint = gs.PublishingPoint;
            _on = gs.On;
            _off = gs.Off;
            _alwaysOn = gs.AlwaysOn;
            _state = gs.State;
            _mode = gs.Mode;
			_guid = gs.Guid;
			_capture = gs.Capture;
			_public = gs.Public;
            _errorDescription = gs.ErrorDescription;
            _preview = gs.Preview;
		}

        /// <summary>
        /// Copies the same fields as Update, so LastUpdateTime is this object's creation time and
        /// EncoderProfile stays "1".
        /// </summary>
        public GrabberStatus(GrabberStatus gs)
        {
            if (gs.Equals(this)) return;

            _owner = gs.Owner;
            _ip = gs.IP;
            _host = gs.Host;
            _alias = gs.Alias;
            _grabber = gs.Grabber;
            _transport = gs.Transport;
            _publishingPoint = gs.PublishingPoint;
            _on = gs.On;
            _off = gs.Off;
            _alwaysOn = gs.AlwaysOn;
            _state = gs.State;
            _mode = gs.Mode;
            _guid = gs.Guid;
            _capture = gs.Capture;
            _public = gs.Public;
            _errorDescription = gs.ErrorDescription;
            _preview = gs.Preview;
        }

		/// <summary>
		/// The fixed part is 36 bytes: 4 address, 2 port, 16 Guid, 8 time, 2 profile, and 4 for
		/// state, mode and the two flags. Then come a length byte plus UTF-8 bytes for each of
		/// Owner, Alias and PublishingPoint, and one transport byte. Owner "ab", Alias "cam1" and
		/// an empty PublishingPoint give 40 + 2 + 4 = 46.
		/// </summary>
		public int MinSerializedLength
		{
			get {return 4+2+16+ 8 + 2 + 1*4+1+Encoding.UTF8.GetByteCount(Owner)+1+Encoding.UTF8.GetByteCount(Alias)+1+Encoding.UTF8.GetByteCount(PublishingPoint)+1;}
		}

		public byte[] Serialize()
		{
			// Field order here must match MinSerializedLength exactly. After the transport byte
			// the offset equals the buffer length.
			byte[] b = new byte[MinSerializedLength];
			int offset = 0;

			// The field is exactly 4 bytes, an IPv4 address. The default IPAddress.Any writes four
			// zeros.
			Util.CopyArray(_ip.Address.GetAddressBytes(), 0, b, offset, 4);
			offset+=4;
            // The port is cast to Int16 to fit two bytes, so ports above 32767 become negative but
            // keep the same low 16 bits. BitConverter writes in machine byte order, and so do the
            // time and profile fields.
            Util.CopyArray(BitConverter.GetBytes((Int16)_ip.Port), 0, b, offset, 2);
            offset += 2;
			Util.CopyArray(_guid.ToByteArray(), 0, b, offset, 16);
			offset += 16;
			Util.CopyArray(BitConverter.GetBytes(Util.DateTimeToUnixMilliseconds(_lastUpdateTime)), 0, b, offset, 8);
		    offset+=8;
            // EncoderProfile must parse as a 16-bit integer, or Int16.Parse throws and no buffer
            // is returned. The default "1" becomes 01 00 on little-endian machines.
            Util.CopyArray(BitConverter.GetBytes(Int16.Parse(EncoderProfile)), 0, b, offset, 2);
		    offset+=2;

			// State and mode are written as single bytes, so their enum values must fit in 0–255.
			b[offset] = (byte)_state;
			offset++;
			b[offset] = (byte)_mode;
			offset++;
			b[offset] = (byte)(_capture ? 1 : 0);
			offset++;
			b[offset] = (byte)(_public ? 1 : 0);
			offset++;

			// Each string is one length byte followed by its bytes, so each must stay within 255
			// UTF-8 bytes. The count is in bytes, not characters, and a non-ASCII character takes
			// more than one.
			b[offset] = (byte)Encoding.UTF8.GetByteCount(Owner);
			offset++;

			Util.CopyArray(Encoding.UTF8.GetBytes(Owner), 0, b, offset, Encoding.UTF8.GetByteCount(Owner));
			offset += Encoding.UTF8.GetByteCount(Owner);

			// Alias is read through the property, so with no alias set this writes the Grabber
			// name.
			b[offset] = (byte)Encoding.UTF8.GetByteCount(Alias);
			offset++;

			Util.CopyArray(Encoding.UTF8.GetBytes(Alias), 0, b, offset, Encoding.UTF8.GetByteCount(Alias));
			offset += Encoding.UTF8.GetByteCount(Alias);

			b[offset] = (byte)Encoding.UTF8.GetByteCount(PublishingPoint);
			offset++;

			Util.CopyArray(Encoding.UTF8.GetBytes(PublishingPoint), 0, b, offset, Encoding.UTF8.GetByteCount(PublishingPoint));
			offset += Encoding.UTF8.GetByteCount(PublishingPoint);

			b[offset] = (byte)_transport;
			offset++;
			

			return b;
		}

		/// <summary>
		/// The reverse of Serialize. Returns the offset past the record, or -1 if it cannot be read.
		/// </summary>
		public int DeSerialize(byte[] arr, int offset)
		{
			try
			{
				byte[] ip = new byte[4];
				Util.CopyArray(arr, offset, ip, 0, 4);
				offset += 4;
				_ip = new IPEndPoint(new IPAddress(ip), BitConverter.ToUInt16(arr, offset));
				offset += 2;
				byte[] guid = new byte[16];
				Util.CopyArray(arr, offset, guid, 0, 16);
				_guid = new Guid(guid);
				offset += 16;
				_lastUpdateTime = Util.UnixMillisecondsToDateTime(BitConverter.ToInt64(arr, offset));
				offset += 8;
				_encoderProfile = BitConverter.ToInt16(arr, offset).ToString();
				offset += 2;

				_state = (eGrabberState)arr[offset++];
				_mode = (eGrabberMode)arr[offset++];
				_capture = (arr[offset++] != 0);
				_public = (arr[offset++] != 0);

				int len = arr[offset++];
				_owner = Encoding.UTF8.GetString(arr, offset, len);
				offset += len;
				len = arr[offset++];
				_alias = Encoding.UTF8.GetString(arr, offset, len);
				offset += len;
				len = arr[offset++];
				_publishingPoint = Encoding.UTF8.GetString(arr, offset, len);
				offset += len;

				_transport = (eTransport)arr[offset++];
				return offset;
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
				return -1;
			}
		}

        public string Owner 
        {
			get {return _owner;}
			// Null is ignored. An empty string is kept and serializes as a zero-length owner.
			set 
			{
				if (value!=null) {_owner = value; }
			}
        }

        public string Host
        {
            get { return _host; }
            set 
            {
                // Null and empty are both ignored, so a known host name is never cleared here.
                if (value!=null && !value.Equals("")) { _host = value; }
            }
        }

        /// <summary>
        /// IP адрес устройства. Если не задан, то любой.
        /// </summary>
        public IPEndPoint IP 
        {
			get {return _ip;}
			set 
			{
				// Null is ignored and the previous endpoint stays. The initial one is
				// IPAddress.Any, port 0.
				if (value!=null) {_ip = value;}
			}
        }

        /// <summary>
        /// Имя устройства.
        /// </summary>
        public string Alias 
        {
            // Falls back to Grabber while no alias is set: alias "" and grabber "cam" give "cam".
            get 
			{ 
				if (_alias.Length>0) return _alias;
				else return _grabber;
			}	
			// Null and empty are ignored, so once an alias is set it cannot be cleared through
			// this setter and the Grabber fallback stops applying.
			set 
			{
				if (value!=null && !value.Equals("")) {_alias = value;}
			}		
        }

        /// <summary>
        /// Какой тип профайла используется на плате.
        /// </summary>
		public string EncoderProfile
		{
			get {return _encoderProfile;}
			set {_encoderProfile = value;}
		}

        /// <summary>
        /// Имя сценария для выключения. Если не установлено, то пустая строка.
        /// </summary>
        public string Off 
        {
            get { return _off; }
            set { _off = value; }
        }

        /// <summary>
        /// Имя сценария для включения. Если не установлено, то пустая строка.
        /// </summary>
        public string On
        {
            get { return _on; }
            set { _on = value; }
        }

        /// <summary>
        /// Признак постоянной передачи потока независимо от наличия клиентов.
        /// </summary>
        public bool AlwaysOn
		{
			get { return _alwaysOn; }
			set { _alwaysOn = value; }
		}

        public bool Capture 
        {
			get {return _capture;}
			set {_capture = value;}
        }

        public bool Public 
        {
			get {return _public;}
			set {_public = value;}
        }

        public eGrabberState State
        {
			get {return _state;}
			set {_state = value;}
        }
        public eGrabberMode Mode
        {
			get {return _mode;}
			set {_mode = value;}
        }

        /// <summary>
        /// URL для публикации. Если не определен, то путсая строка.
        /// </summary>
        public string PublishingPoint 
        {
			get {return _publishingPoint;}
			set {_publishingPoint = value;}
        }

        /// <summary>
        /// Имя устройства.
        /// </summary>
        public string Grabber
		{
			get { return _grabber; }
			set { _grabber = value; }
		}

        public DateTime LastUpdateTime
		{
			get {return _lastUpdateTime;}
			set {_lastUpdateTime = value;}
        }

        /// <summary>
        /// Уникальный идентификатор плате
        /// </summary>
		public Guid Guid
		{
			// There is no setter, so the Guid comes only from a constructor or Update.
			get {return _guid;}
        }

        /// <summary>
        /// Транспорт для передачи потока с устройства
        /// </summary>
		public eTransport Transport
		{
			get {return _transport;}
			set {_transport = value;}
		}

        /// <summary>
        /// Последнее сообщение об ошибке. Пустая строка, если ошибки устройства нет.
        /// </summary>
		public string ErrorDescription
		{
			get {return _errorDescription;}
		}


        /// <summary>
        /// Превью полученное с устройства
        /// </summary>
		public System.Drawing.Image Preview
		{
			get {return _preview;}
			set {_preview=value;}
		}

        public override string ToString()
        {
            // Format is Owner:IP:Alias:state:GUID, with the Guid in upper case.
            return string.Format("GrabberStatus - {0}:{1}:{2}:{3}:{4}", Owner,IP,Alias,SystemDefinitions.GrabberStateToString(State),Guid.ToString().ToUpper());
        }
    } 
}
