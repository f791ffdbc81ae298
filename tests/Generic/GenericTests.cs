/*
 * Exercises the generic library: Logger's file output and shutdown, ThreadQueue hand-off,
 * CryptoUtil's hash and 3DES calls, StringTable lookups, Server parsing, and Util's XML, image,
 * time, byte and folder helpers. Logger and StringTable hold static state. Each test therefore
 * opens or inits them first, then closes them or puts Language back to en. TempFile gives every
 * call its own folder under the temp path, so tests do not share files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using FenviVo.Generic;
using FenviVo.Threading;
using Xunit;

namespace FenviVo.Tests.Generic
{
	public class GenericJobTests
	{
		internal static string TempFile(string name)
		{
			// A GUID-named folder per call keeps repeated or parallel runs apart; nothing here
			// deletes it.
			string dir = Path.Combine(Path.GetTempPath(), "fenvivo-libs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		[Fact]
		public void Logger_WritesFilteredLinesToItsFile_AndCloses()
		{
			string file = TempFile("test.log");
			Logger.OpenLog(file, null);
			// Type is a bit mask: ERROR | INTERNAL lets both through and drops the LOG_UI line
			// below.
			Logger.Type = Logger.LOG_ERROR | Logger.LOG_INTERNAL;
			Logger.WriteLog("first {0}", Logger.LOG_ERROR, "line");
			Logger.WriteLog("second", Logger.LOG_INTERNAL);
			Logger.WriteLog("filtered out", Logger.LOG_UI);

			// Close enqueues message 1 and joins the writer thread: it must return.
			Thread closer = new Thread(Logger.CloseLog);
			closer.Start();
			Assert.True(closer.Join(10000), "Logger.CloseLog did not return");

			List<string> lines = new List<string>(File.ReadAllLines(file));
			// "first {0}" with "line" is written as "first line". An error line ends in a tab,
			// "### " and the text, while the internal line below has only the tab and the text.
			int first = lines.FindIndex(l => l.EndsWith("\t### first line"));
			Assert.True(first >= 0);
			// The second line must follow the first, so write order is kept.
			Assert.True(lines.FindIndex(l => l.EndsWith("\tsecond")) > first);
			Assert.DoesNotContain(lines, l => l.Contains("filtered out"));
		}

		[Fact]
		public void ThreadQueue_HandsMessagesOverInOrder_AndEndsOnQuit()
		{
			ThreadQueue queue = null;
			List<uint> got = new List<uint>();
			// Dequeue fills m by reference and returns false on quit, which ends the loop.
			Thread consumer = new Thread(() =>
			{
				ThreadMessage m = null;
				while (queue.Dequeue(ref m))
				{
					got.Add(m.ID);
				}
			});
			// queue is assigned before the consumer starts, so the lambda never reads it as null.
			queue = new ThreadQueue(consumer);
			consumer.Start();

			Thread.Sleep(50); // the consumer is now blocked in Dequeue
			Thread producer = new Thread(() =>
			{
				for (uint id = 1001; id <= 1003; id++) queue.Enqueue(new ThreadMessage(id));
				queue.Enqueue(new ThreadMessage(ThreadMessage.TM_QUIT));
				// 1004 follows TM_QUIT; the expected list shows it is never handed out.
				queue.Enqueue(new ThreadMessage(1004));
			});
			producer.Start();

			Assert.True(consumer.Join(10000));
			// got is read only after Join, once the consumer has finished writing to it.
			Assert.Equal(new uint[] { 1001, 1002, 1003 }, got.ToArray());
		}

		[Fact]
		public void CryptoUtil_Md5Hash_And3DesRoundTrip()
		{
			byte[] md5 = CryptoUtil.ComputeHash(CryptoUtil.CALG_MD5, Encoding.ASCII.GetBytes("abc"));
			Assert.Equal("900150983CD24FB0D6963F7D28E17F72", BitConverter.ToString(md5).Replace("-", ""));

			byte[] plain = Encoding.UTF8.GetBytes("secret text of some length");
			// The 26 plain bytes must come out as whole 8-byte 3DES blocks, as checked below.
			byte[] cipher = CryptoUtil.EncryptData(CryptoUtil.CALG_3DES, plain, CryptoUtil.DEFAULT_3DES_KEY);
			Assert.NotEqual(plain, cipher);
			Assert.Equal(0, cipher.Length % 8);
			Assert.Equal(plain, CryptoUtil.DecryptData(CryptoUtil.CALG_3DES, cipher, CryptoUtil.DEFAULT_3DES_KEY));
		}

		[Fact]
		public void CryptoUtil_UnknownAlgorithmOrBadCipher_GiveNull()
		{
			// An id used in the wrong role, a cipher for hashing or a hash for encryption, gives
			// null instead of throwing.
			Assert.Null(CryptoUtil.ComputeHash(CryptoUtil.CALG_3DES, new byte[] { 1 }));
			Assert.Null(CryptoUtil.EncryptData(CryptoUtil.CALG_MD5, new byte[] { 1 }, CryptoUtil.DEFAULT_3DES_KEY));
			// 5 bytes is not a whole 3DES block.
			Assert.Null(CryptoUtil.DecryptData(CryptoUtil.CALG_3DES, new byte[5], CryptoUtil.DEFAULT_3DES_KEY));
		}

		[Fact]
		public void StringTable_ReadsTheStringsFile_AndFallsBackToEnglish()
		{
			string file = TempFile("strings.txt");
			// [languages] lists code = name pairs, which become AvailableLanguages in file order;
			// each language's strings sit under its [code] header.
			File.WriteAllText(file,
				"[languages]\nen = English\nde = Deutsch\n[/languages]\n" +
				"[de]\nLBL_OK = &Gut\nLBL_QUIT = &Beenden\n");
			StringTable.Init(file);
			try
			{
				StringTable.Language = "de";
				Assert.Equal("&Gut", StringTable.GetString(StringTable.LBL_OK));
				Assert.Equal("&Beenden", StringTable.GetString(StringTable.LBL_QUIT));
				// LBL_CANCEL is absent from de, so the built-in English text comes back; an
				// unknown id gives "".
				Assert.Equal("&Cancel", StringTable.GetString(StringTable.LBL_CANCEL));
				Assert.Equal("", StringTable.GetString("NO_SUCH_ID"));
				Assert.Equal(2, StringTable.AvailableLanguages.Count);
				Assert.Equal("Deutsch", ((KeyValue)StringTable.AvailableLanguages[1]).Value);
			}
			finally
			{
				// Language is shared static state, so it is reset to en even when an assert fails.
				StringTable.Language = "en";
			}
		}

		[Fact]
		public void StringTable_AnIdMissingFromTheLanguage_IsTheBuiltInText_NotALaterSections()
		{
			string file = TempFile("strings.txt");
			// Here the file has no [languages] list and each section is closed; fr's LBL_CANCEL
			// must not leak into de.
			File.WriteAllText(file, "[de]\nLBL_OK = &Gut\n[/de]\n[fr]\nLBL_CANCEL = &Annuler\n[/fr]\n");
			StringTable.Init(file);
			try
			{
				StringTable.Language = "de";
				Assert.Equal("&Gut", StringTable.GetString(StringTable.LBL_OK));
				Assert.Equal("&Cancel", StringTable.GetString(StringTable.LBL_CANCEL));
			}
			finally
			{
				StringTable.Language = "en";
			}
		}

		[Fact]
		public void Logger_AnOversizedFileItCannotCut_StillGetsTheLaterLines()
		{
			string file = TempFile("big.log");
			// SetLength makes the file that large without writing content.
			using (FileStream fs = new FileStream(file, FileMode.Create))
				fs.SetLength(100000000); // the size at which the logger cuts its file to its last part
			// Another program reads the file and lets others write but not read it: the logger appends, but cannot cut.
			using (FileStream other = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Write))
			{
				// The other handle is open throughout, so the logger's cut fails and it must still
				// append.
				Logger.OpenLog(file, null);
				Logger.WriteLog("after the failed cut", Logger.LOG_ERROR);
				Thread closer = new Thread(Logger.CloseLog);
				closer.Start();
				Assert.True(closer.Join(10000), "Logger.CloseLog did not return");
			}
			using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
			{
				// Only the last 100 bytes are read, so the new line must sit at the very end.
				fs.Seek(-100, SeekOrigin.End);
				Assert.Contains("\t### after the failed cut", new StreamReader(fs).ReadToEnd());
			}
			File.Delete(file);
		}

		[Fact]
		public void Server_ParsesHostAndPort()
		{
			// Host and port are split at the colon. A missing, non-numeric or out-of-range port
			// such as 70000 gives an invalid Server whose EndPoint and ToHttpFormat are null.
			Server s = new Server("127.0.0.1:8080");
			Assert.True(s.IsValid);
			Assert.Equal(new IPEndPoint(IPAddress.Loopback, 8080), s.EndPoint);
			Assert.Equal("127.0.0.1:8080", s.ToHttpFormat());
			Assert.Equal("http://127.0.0.1:8080/", s.ToDecoratedHttpFormat());

			foreach (string bad in new string[] { "127.0.0.1", "127.0.0.1:70000", "127.0.0.1:port" })
			{
				Server b = new Server(bad);
				Assert.False(b.IsValid, bad);
				Assert.Null(b.EndPoint);
				Assert.Null(b.ToHttpFormat());
			}
		}
	}

	public class UtilRuleTests
	{
		[Fact]
		public void XmlReaders_GiveEmptyTextNullNodeOrTheTypedDefault_WhenMissingOrUnparsable()
		{
			XmlDocument doc = new XmlDocument();
			// n is -1, which fits no byte, ushort or uint, so those reads fall back to their
			// defaults. e is empty, s is not a number, and attribute bad is not a number.
			doc.LoadXml("<r a=\"7\" bad=\"x\"><s>text</s><i>42</i><b>True</b><n>-1</n><l>1234567890123</l><d>2.5</d><e></e></r>");
			XmlNode r = doc.DocumentElement;

			Assert.Equal("text", Util.GetXmlNodeData(doc, "/r/s"));
			Assert.Equal("", Util.GetXmlNodeData(r, "missing"));
			Assert.Equal("def", Util.GetXmlNodeData(r, "missing", "def"));
			Assert.Null(Util.GetXmlNode(r, "missing"));
			Assert.Equal("42", Util.GetXmlNode(r, "i").InnerText);

			Assert.Equal(42, Util.GetXmlNodeData(r, "i", 0));
			// Unparsable or empty text gives the default rather than an exception.
			Assert.Equal(5, Util.GetXmlNodeData(r, "s", 5));
			Assert.Equal(5, Util.GetXmlNodeData(r, "e", 5));
			Assert.True(Util.GetXmlNodeData(r, "b", false));
			Assert.True(Util.GetXmlNodeData(r, "missing", true));
			Assert.Equal((byte)42, Util.GetXmlNodeData(r, "i", (byte)5));
			Assert.Equal((byte)5, Util.GetXmlNodeData(r, "n", (byte)5));
			Assert.Equal((ushort)9, Util.GetXmlNodeData(r, "n", (ushort)9));
			Assert.Equal(3u, Util.GetXmlNodeData(r, "n", 3u));
			Assert.Equal(1234567890123L, Util.GetXmlNodeData(r, "l", 0L));
			Assert.Equal(1234567890123UL, Util.GetXmlNodeData(r, "l", 0UL));
			// The expected 2.5 is parsed with the invariant culture so the check holds where the
			// decimal mark is a comma.
			Assert.Equal(double.Parse("2.5", System.Globalization.CultureInfo.InvariantCulture), Util.GetXmlNodeData(r, "d", 0.0), 6);

			Assert.Equal(7, Util.GetXmlNodeAttributeValue(r, "a", 0));
			// A missing attribute gives the default, as an unparsable one does.
			Assert.Equal(0, Util.GetXmlNodeAttributeValue(r, "service_type", 0));
			Assert.Equal(3, Util.GetXmlNodeAttributeValue(r, "bad", 3));
		}

		[Fact]
		public void Images_EncodeAsJpeg_DecodeToNullOnBadBytes_AndScale()
		{
			// A null image encodes to an empty array; empty, null or non-image bytes decode to
			// null.
			Assert.Empty(Util.Image2ByteArray(null));
			Assert.Null(Util.ByteArray2Image(new byte[0]));
			Assert.Null(Util.ByteArray2Image(null));
			Assert.Null(Util.ByteArray2Image(Encoding.ASCII.GetBytes("not an image")));

			Bitmap bmp = new Bitmap(40, 30);
			byte[] jpg = Util.Image2ByteArray(bmp);
			// FF D8 is the JPEG start-of-image marker.
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, new byte[] { jpg[0], jpg[1] });
			Image back = Util.ByteArray2Image(jpg);
			Assert.Equal(new Size(40, 30), back.Size);

			Assert.Equal(new Size(16, 12), Util.Scale(back, 16, 12).Size);
		}

		[Fact]
		public void Time_UnixMillisecondsRoundTrip_AndTextForms()
		{
			Assert.Equal(0L, Util.DateTimeToUnixMilliseconds(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
			DateTime now = DateTime.Now;
			long ms = Util.DateTimeToUnixMilliseconds(now);
			// The local and UTC forms of one instant give the same count, so the conversion works
			// on the instant, not the wall clock.
			Assert.Equal(ms, Util.DateTimeToUnixMilliseconds(now.ToUniversalTime()));
			DateTime back = Util.UnixMillisecondsToDateTime(ms);
			// The round trip lands within 1 ms and comes back as local time.
			Assert.True(Math.Abs((back - now).TotalMilliseconds) < 1);
			Assert.Equal(DateTimeKind.Local, back.Kind);

			Assert.Equal("2009-03-04T05:06:07", Util.DateTimeToISO(new DateTime(2009, 3, 4, 5, 6, 7)));
			// Hours do not wrap at a day: 1 day 2 h 3 min 4 s shows as 26:03:04.
			Assert.Equal("26:03:04", Util.FormatTimeSpan(new TimeSpan(1, 2, 3, 4)));
			// 1.5 s is 15,000,000 ticks of 100 ns, which gives 1500 ms.
			Assert.Equal(1500, Util.SystemDateTimeTicksToMs(TimeSpan.FromSeconds(1.5).Ticks));
		}

		[Fact]
		public void EndpointsLoginsBytesAndFolders()
		{
			IPEndPoint a = new IPEndPoint(IPAddress.Parse("10.1.2.3"), 8000);
			Assert.Equal(FenviVo.Common.ClientInfo.IP2Hash(a), Util.IP2Hash(a));
			// The port is part of the hash, so 8000 and 8001 differ.
			Assert.NotEqual(Util.IP2Hash(a), Util.IP2Hash(new IPEndPoint(a.Address, 8001)));

			// The part from the @ on is dropped; a login without one comes back unchanged.
			Assert.Equal("bob", Util.UndecorateLogin("bob@camhost.example"));
			Assert.Equal("bob", Util.UndecorateLogin("bob"));

			Assert.True(Util.CompareByteArrays(a.Address.GetAddressBytes(), IPAddress.Parse("10.1.2.3").GetAddressBytes()));
			// Arrays of different lengths compare unequal.
			Assert.False(Util.CompareByteArrays(new byte[] { 1, 2 }, new byte[] { 1, 2, 3 }));
			// Reading the four address bytes as an unsigned integer and building an IPAddress from
			// it gives the same address back.
			Assert.Equal(a.Address, new IPAddress(Util.ByteArray2Uinteger(a.Address.GetAddressBytes(), 0)));

			byte[] dst = new byte[4];
			// Copies 2 bytes from index 1 of the source (2, 3) to index 2 of dst, giving {0, 0, 2,
			// 3}.
			Util.CopyArray(new byte[] { 1, 2, 3 }, 1, dst, 2, 2);
			Assert.Equal(new byte[] { 0, 0, 2, 3 }, dst);
			// 2 bytes from index 1 of a 2-byte source run past its end, so the copy throws.
			Assert.ThrowsAny<ArgumentException>(() => Util.CopyArray(new byte[2], 1, dst, 0, 2));

			Assert.True(Util.GetFreeDiskSpace("C:") > 0);
			// WorkingDir has no trailing separator and is the folder holding FenviVo.Generic.dll.
			Assert.False(Util.WorkingDir.EndsWith("/") || Util.WorkingDir.EndsWith("\\"));
			Assert.True(File.Exists(Path.Combine(Util.WorkingDir, "FenviVo.Generic.dll")));
		}
	}
}
