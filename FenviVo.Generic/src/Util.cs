using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;

namespace FenviVo.Generic
{
	/// <summary>
	/// Helpers shared by every assembly: byte arrays, XML values with typed defaults, Unix time,
	/// JPEG images, endpoint hashes, logins, disk space and the program folder.
	/// </summary>
	public static class Util
	{
		private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		#region byte arrays

		/// <summary>
		/// Same as Array.Copy; throws on bad ranges.
		/// </summary>
		public static void CopyArray(byte[] src, int srcIndex, byte[] dst, int dstIndex, int count)
		{
			Array.Copy(src, srcIndex, dst, dstIndex, count);
		}

		public static bool CompareByteArrays(byte[] a, byte[] b)
		{
			if (a == b) return true;
			if (a == null || b == null || a.Length != b.Length) return false;

			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i]) return false;
			}
			return true;
		}

		/// <summary>
		/// Four bytes in machine order, the layout IPAddress(long) expects.
		/// </summary>
		public static uint ByteArray2Uinteger(byte[] data, int offset)
		{
			return BitConverter.ToUInt32(data, offset);
		}

		#endregion

		#region xml

		/// <summary>
		/// The node at xpath, or null when there is none.
		/// </summary>
		public static XmlNode GetXmlNode(XmlNode root, string xpath)
		{
			return root.SelectSingleNode(xpath);
		}

		/// <summary>
		/// The text of the node at xpath, or "" when there is none.
		/// </summary>
		public static string GetXmlNodeData(XmlNode root, string xpath)
		{
			XmlNode node = root.SelectSingleNode(xpath);
			return (node == null) ? "" : node.InnerText;
		}

		public static string GetXmlNodeData(XmlNode root, string xpath, string def)
		{
			XmlNode node = root.SelectSingleNode(xpath);
			return (node == null) ? def : node.InnerText;
		}

		// The typed readers return def when the node is missing or its text does not parse.

		public static bool GetXmlNodeData(XmlNode root, string xpath, bool def)
		{
			try { return bool.Parse(GetXmlNodeData(root, xpath).Trim()); } catch (Exception) { return def; }
		}

		public static byte GetXmlNodeData(XmlNode root, string xpath, byte def)
		{
			try { return byte.Parse(GetXmlNodeData(root, xpath)); } catch (Exception) { return def; }
		}

		public static ushort GetXmlNodeData(XmlNode root, string xpath, ushort def)
		{
			try { return ushort.Parse(GetXmlNodeData(root, xpath)); } catch (Exception) { return def; }
		}

		public static int GetXmlNodeData(XmlNode root, string xpath, int def)
		{
			try { return int.Parse(GetXmlNodeData(root, xpath)); } catch (Exception) { return def; }
		}

		public static uint GetXmlNodeData(XmlNode root, string xpath, uint def)
		{
			try { return uint.Parse(GetXmlNodeData(root, xpath)); } catch (Exception) { return def; }
		}

		public static long GetXmlNodeData(XmlNode root, string xpath, long def)
		{
			try { return long.Parse(GetXmlNodeData(root, xpath)); } catch (Exception) { return def; }
		}

		public static ulong GetXmlNodeData(XmlNode root, string xpath, ulong def)
		{
			try { return ulong.Parse(GetXmlNodeData(root, xpath)); } catch (Exception) { return def; }
		}

		/// <summary>
		/// Read in the current culture, the one the writers use.
		/// </summary>
		public static double GetXmlNodeData(XmlNode root, string xpath, double def)
		{
			try { return double.Parse(GetXmlNodeData(root, xpath)); } catch (Exception) { return def; }
		}

		/// <summary>
		/// The attribute as an int, or def when it is missing or does not parse.
		/// </summary>
		public static int GetXmlNodeAttributeValue(XmlNode node, string attribute, int def)
		{
			try
			{
				XmlAttribute attr = node.Attributes[attribute];
				return (attr == null) ? def : int.Parse(attr.Value);
			}
			catch (Exception)
			{
				return def;
			}
		}

		#endregion

		#region time

		/// <summary>
		/// Milliseconds since 1970-01-01 UTC. A time of unspecified kind is taken as local.
		/// </summary>
		public static long DateTimeToUnixMilliseconds(DateTime dt)
		{
			return (long)(dt.ToUniversalTime() - UNIX_EPOCH).TotalMilliseconds;
		}

		/// <summary>
		/// The reverse of DateTimeToUnixMilliseconds, as local time.
		/// </summary>
		public static DateTime UnixMillisecondsToDateTime(long ms)
		{
			return UNIX_EPOCH.AddMilliseconds(ms).ToLocalTime();
		}

		public static int SystemDateTimeTicksToMs(long ticks)
		{
			return (int)(ticks / TimeSpan.TicksPerMillisecond);
		}

		/// <summary>
		/// hh:mm:ss
		/// </summary>
		public static string FormatTimeSpan(TimeSpan ts)
		{
			return string.Format("{0:00}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
		}

		/// <summary>
		/// yyyy-MM-ddTHH:mm:ss
		/// </summary>
		public static string DateTimeToISO(DateTime dt)
		{
			return dt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss", CultureInfo.InvariantCulture);
		}

		#endregion

		#region images

		/// <summary>
		/// A new image of width x height.
		/// </summary>
		public static Image Scale(Image img, int width, int height)
		{
			if (img == null || width <= 0 || height <= 0)
				return null;
			Bitmap bmp = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.DrawImage(img, 0, 0, width, height);
			}
			return bmp;
		}

		/// <summary>
		/// Decodes an encoded image; null for empty or undecodable bytes.
		/// </summary>
		public static Image ByteArray2Image(byte[] data)
		{
			if (data == null || data.Length == 0) return null;
			try
			{
				return Image.FromStream(new MemoryStream(data));
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Encodes the image as JPEG; an empty array for null.
		/// </summary>
		public static byte[] Image2ByteArray(Image img)
		{
			if (img == null) return new byte[0];

			MemoryStream ms = new MemoryStream();
			img.Save(ms, ImageFormat.Jpeg);
			return ms.ToArray();
		}

		#endregion

		#region network and environment

		/// <summary>
		/// The IPv4 address shifted left 32 bits plus the port (as ClientInfo.IP2Hash).
		/// </summary>
		public static ulong IP2Hash(IPEndPoint ep)
		{
			ulong retval = BitConverter.ToUInt32(ep.Address.GetAddressBytes(), 0);
			retval <<= 32;
			retval += (ulong) ep.Port;
			return retval;
		}

		/// <summary>
		/// The login without its "@domain" suffix.
		/// </summary>
		public static string UndecorateLogin(string login)
		{
			if (login == null) return null;
			int idx = login.IndexOf('@');
			return (idx < 0) ? login : login.Substring(0, idx);
		}

		/// <summary>
		/// Free bytes on a drive given as "C:". Where there is no such drive (Mono on Unix), the
		/// drive that holds WorkingDir is used.
		/// </summary>
		public static long GetFreeDiskSpace(string drive)
		{
			try
			{
				DriveInfo di = new DriveInfo(drive);
				if (di.IsReady && Directory.Exists(di.RootDirectory.FullName))
				{
					return di.AvailableFreeSpace;
				}
			}
			catch (Exception)
			{
			}

			DriveInfo best = null;
			foreach (DriveInfo di in DriveInfo.GetDrives())
			{
				string root = di.RootDirectory.FullName;
				if (WorkingDir.StartsWith(root) && (best == null || root.Length > best.RootDirectory.FullName.Length))
				{
					try
					{
						if (di.IsReady) best = di;
					}
					catch (Exception)
					{
					}
				}
			}
			return (best == null) ? 0 : best.AvailableFreeSpace;
		}

		/// <summary>
		/// The folder of the running program, without a trailing separator. res\ sits beside it.
		/// </summary>
		public static string WorkingDir
		{
			get
			{
				return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
			}
		}

		#endregion
	}
}
