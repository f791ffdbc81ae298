using System;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// Объект для хранения информации о настройках потока изображений камеры. 
	/// </summary>
	public class FrameStreamQuality : IBinSerializable
	{
		/// <summary>
		/// Nothing in this class checks values against these limits, so any byte is stored and
		/// serialized as given.
		/// </summary>
		public const int MAX_FRAME_RATE = 50;
		public const int MAX_IMAGE_PERCENTAGE = 100;
		
		/// <summary>
		/// Число кадров в секунду. Чем число больше, тем лучше качество видеопотока, но тем больше требуется трафик
		/// </summary>
		protected byte _frameRate = 5;

		/// <summary>
		/// Качество изображения в процентах. По умолчанию: 30 процентов
		/// Чем больше вариант, тем лучше изображения на камере, но и потребляет больше трафика
		/// </summary>
		protected byte _imagePercentage = 30;

		/// <summary>
		/// Камера, которая источник этих данных
		/// </summary>
		protected Guid _cam = Guid.Empty;

		public FrameStreamQuality()
		{
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="frameRate">Число кадров в секунду. Чем число больше, тем лучше качество видеопотока, но тем больше требуется трафик</param>
		/// <param name="imagePercentage">Качество изображения в процентах. По умолчанию: 30 процентов 
		/// Чем больше вариант, тем лучше изображения на камере, но и потребляет больше трафика</param>
		/// <param name="cam">Камера, которая источник этих данных</param>
		public FrameStreamQuality(byte frameRate, byte imagePercentage, Guid cam)
		{
			_frameRate = frameRate;
			_imagePercentage = imagePercentage;
			_cam = cam;
		}

		/// <summary>
		/// Обновляет состояние из одного объекта в другой
		/// </summary>
		public void Update(FrameStreamQuality q)
		{
			// Only rate and percentage are copied. The camera Guid keeps its own value, and Cam
			// has no setter.
			_frameRate = q.FrameRate;
			_imagePercentage = q.ImagePercentage;
		}


        /// <summary>
		/// Число кадров в секунду. Чем число больше, тем лучше качество видеопотока, но тем больше требуется трафик
		/// </summary>
		public byte FrameRate 
		{
			get {return _frameRate;}
			set {_frameRate = value;}
		}

		/// <summary>
		/// Качество изображения в процентах. По умолчанию: 30 процентов
		/// Чем больше вариант, тем лучше изображения на камере, но и потребляет больше трафика
		/// </summary>
		public byte ImagePercentage
		{
			get {return _imagePercentage;}
			set {_imagePercentage = value;}
		}

		/// <summary>
		/// Камера, которая источник этих данных
		/// </summary>
		public Guid Cam
		{
			get {return _cam;}
		}

		/// <summary>
		/// The grab element holds the camera Guid. On an exception the error is logged and false is
		/// returned, and elements already appended stay in the parent.
		/// </summary>
		public bool ToXmlNode(System.Xml.XmlDocument doc, System.Xml.XmlNode parent)
		{
			try
			{
					
				System.Xml.XmlNode iConf = doc.CreateElement("frame_stream_quality");
				parent.AppendChild(iConf);

				System.Xml.XmlNode n=null;

				n = doc.CreateElement("frame_rate");
				n.InnerText = _frameRate.ToString();
				iConf.AppendChild(n);

				n = doc.CreateElement("image_percentage");
				n.InnerText = _imagePercentage.ToString();
				iConf.AppendChild(n);

				n = doc.CreateElement("grab");
				n.InnerText = _cam.ToString();
				iConf.AppendChild(n);
				
				return true;
			} 
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
				return false;
			}
		}

		public int MinSerializedLength
		{
			get {return 2+16;}
		}
		

		/// <summary>
		/// Layout: byte 0 is the frame rate, byte 1 the image percentage, and bytes 2–17 the camera
		/// Guid, 18 bytes in all as MinSerializedLength gives.
		/// </summary>
		public byte[] Serialize()
		{
			byte[] b = new byte[MinSerializedLength];

			b[0] = _frameRate;
			b[1] = _imagePercentage;
			Util.CopyArray(_cam.ToByteArray(), 0, b, 2, 16);

			return b;
		
		}

		/// <summary>
		/// The reverse of Serialize. Returns offset + 18, or -1 if the bytes are too few.
		/// </summary>
		public int DeSerialize(byte[] arr, int offset)
		{
			try
			{
				byte[] cam = new byte[16];
				Util.CopyArray(arr, offset + 2, cam, 0, 16);
				_frameRate = arr[offset];
				_imagePercentage = arr[offset + 1];
				_cam = new Guid(cam);
				return offset + MinSerializedLength;
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
				return -1;
			}
		}

		public override string ToString()
		{
			return string.Format("framerate: {0} fps, smoothness: {1} %", _frameRate, _imagePercentage);
		}

	}
}
