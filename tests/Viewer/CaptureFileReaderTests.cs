/*
 * Checks CaptureFileReader's navigation on clips written by Clip.Write: reading past either end,
 * seeking through CurrentFrame, and a file whose frame count field is zero. xUnit makes a new
 * instance per test, so each test gets its own temp folder and reader. Dispose stops the reader
 * before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

using FenviVo.Common;
using Xunit;

namespace FenviVo.Tests.Viewer
{
	/// <summary>
	/// The reader rules the Viewer's playback rests on, on files from the project's own writer.
	/// </summary>
	public class CaptureFileReaderTests : IDisposable
	{
		readonly string _dir = Clip.TempDir();
		readonly CaptureFileReader _reader = new CaptureFileReader();

		public void Dispose()
		{
			// Stopping first releases the file before the folder is deleted, and a failed delete
			// is ignored.
			_reader.Stop();
			try { Directory.Delete(_dir, true); } catch(Exception) {}
		}

		[Fact]
		public void ReadingPastEitherEndReturnsNullAndKeepsThePlace()
		{
			string path = Path.Combine(_dir, "clip.lsm");
			List<byte[]> frames = Clip.Write(path, 5, 5);
			Assert.True(_reader.Start(path));

			Assert.Null(_reader.ReadPrev());
			// ReadPrev at the start returns null and leaves the position at 0.
			Assert.Equal(0UL, _reader.CurrentFrame);

			for(int i = 0; i < 5; i++)
				Assert.Equal(frames[i], _reader.ReadNext());
			Assert.Null(_reader.ReadNext());
			// Past the end, the position stays at the frame count and the reader stays active.
			Assert.Equal(5UL, _reader.CurrentFrame);
			Assert.True(_reader.IsActive);

			for(int i = 4; i >= 0; i--)
				Assert.Equal(frames[i], _reader.ReadPrev());
			Assert.Null(_reader.ReadPrev());
			Assert.Equal(0UL, _reader.CurrentFrame);
			Assert.Equal(frames[0], _reader.ReadNext());
		}

		[Fact]
		public void SeekingWalksToTheFrameAndPastTheEndStopsTheReader()
		{
			string path = Path.Combine(_dir, "clip.lsm");
			List<byte[]> frames = Clip.Write(path, 10, 5);
			Assert.True(_reader.Start(path));
			Assert.Equal(10UL, _reader.FramesCount);
			// 10 frames at 5 fps give 2 seconds.
			Assert.Equal(TimeSpan.FromSeconds(2), _reader.Duration);

			// A position equal to the count leaves the reader active with nothing to read, and one
			// past it stops the reader.
			_reader.CurrentFrame = 10;
			Assert.Null(_reader.ReadNext());

			_reader.CurrentFrame = 11;
			Assert.False(_reader.IsActive);
			Assert.Null(_reader.ReadNext());
		}

		[Fact]
		public void AFileWhoseFrameCountWasNeverWrittenStillReadsItsFrames()
		{
			// The writer writes the count only in Stop; a recording cut off before it keeps the 0 of Start.
			string path = Path.Combine(_dir, "clip.lsm");
			List<byte[]> frames = Clip.Write(path, 4, 5);
			using(FileStream fs = new FileStream(path, FileMode.Open))
			{
				fs.Seek(16, SeekOrigin.Begin);
				// Zeroes the 8 bytes at offset 16, which the FramesCount assertion below shows
				// hold the frame count.
				fs.Write(new byte[8], 0, 8);
			}

			Assert.True(_reader.Start(path));
			Assert.Equal(0UL, _reader.FramesCount);
			// A count of 0 gives a zero duration, yet the frame rate is still read, and frames are
			// read until the file ends.
			Assert.Equal(TimeSpan.Zero, _reader.Duration);
			Assert.Equal(5, _reader.FrameRate);
			for(int i = 0; i < 4; i++)
				Assert.Equal(frames[i], _reader.ReadNext());
			Assert.Null(_reader.ReadNext());
		}
	}
}
