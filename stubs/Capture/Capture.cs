// Stand-in for the DirectShow video capture device (a camera read through a sample grabber).
// No camera can be had here: this class lists two cameras and hands out synthetic frames in the
// form the device gives them, 24-bit RGB (B,G,R bytes) with the rows bottom-up, in a new
// CoTaskMem buffer on every GetBitMap that the caller frees with Marshal.FreeCoTaskMem.
// The picture changes from frame to frame: a bar moves across a background whose shade follows
// the frame count, tinted per camera.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Video capture device stand-in.
	/// </summary>
	public class Capture : IDisposable
	{
		private static readonly string[] DEVICES = { "FenviVo Test Camera 1", "FenviVo Test Camera 2" };
		private const int DEFAULT_WIDTH = 320;
		private const int DEFAULT_HEIGHT = 240;

		private int _device;
		private int _width;
		private int _height;
		private int _stride;
		private int _frame = 0;
		private bool _disposed = false;

		/// <summary>
		/// Zero frame rate, width or height selects the device default; a device index that is
		/// not listed throws, as a missing camera does.
		/// </summary>
		public Capture(int deviceIndex, int frameRate, int width, int height)
		{
			if (deviceIndex < 0 || deviceIndex >= DEVICES.Length)
			{
				throw new ArgumentException(String.Format("No video capture device {0}", deviceIndex));
			}

			_device = deviceIndex;
			_width = (width > 0) ? width : DEFAULT_WIDTH;
			_height = (height > 0) ? height : DEFAULT_HEIGHT;
			// Rows are padded to a multiple of 4 bytes, as in a DIB.
			_stride = (_width * 3 + 3) & ~3;
		}

		public int Width { get { return _width; } }
		public int Height { get { return _height; } }
		public int Stride { get { return _stride; } }

		/// <summary>
		/// Returns the next frame in a new CoTaskMem buffer of Stride * Height bytes, or
		/// IntPtr.Zero once the device is released.
		/// </summary>
		public IntPtr GetBitMap()
		{
			if (_disposed)
			{
				return IntPtr.Zero;
			}

			byte[] pixels = new byte[_stride * _height];
			int frame = _frame++;
			int barX = (frame * 8) % _width;
			byte shade = (byte)((frame * 4) % 256);

			for (int y = 0; y < _height; y++)
			{
				// Row 0 of the buffer is the bottom row of the picture.
				int row = (_height - 1 - y) * _stride;
				for (int x = 0; x < _width; x++)
				{
					int i = row + x * 3;
					bool bar = x >= barX && x < barX + 16;
					pixels[i] = bar ? (byte)255 : (byte)(x * 255 / _width);
					pixels[i + 1] = bar ? (byte)255 : (byte)(y * 255 / _height);
					pixels[i + 2] = bar ? (byte)255 : (byte)(shade + _device * 128);
				}
			}

			IntPtr buf = Marshal.AllocCoTaskMem(pixels.Length);
			Marshal.Copy(pixels, 0, buf, pixels.Length);
			return buf;
		}

		public void Dispose()
		{
			_disposed = true;
		}

		/// <summary>
		/// Device index to friendly name, in index order.
		/// </summary>
		public static SortedList EnumerateVideoDevices()
		{
			SortedList devices = new SortedList();
			for (int i = 0; i < DEVICES.Length; i++)
			{
				devices.Add(i, DEVICES[i]);
			}
			return devices;
		}
	}
}
