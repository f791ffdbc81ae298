/*
 * Shrinks an image to fit inside a square of maxDim pixels while keeping its aspect ratio, and
 * maps a file extension string to an image format. An image that already fits keeps its size.
 * Scaled sizes are truncated to whole pixels before the thumbnail is made.
 */
using System;
using System.Drawing;

namespace FenviVo.Common
{
	public class ImageScaler
	{
		public static Image ScaleImage(Image img, int maxDim)
		{
			double thumbW = img.Width;
			double thumbH = img.Height;
			double maxH = maxDim;
			double maxW = maxDim;

			// When both sides reach the bound, the longer side becomes maxDim: 800x600 at 200
			// gives newH = 150 and a 200x150 result.
			if (thumbW >= maxW && thumbH >= maxH)
			{
				if (thumbW <= thumbH)
				{
					double newW = thumbW * maxH / thumbH;
					thumbW = (newW <= maxW) ? newW : maxW;
					thumbH = maxH * thumbW / newW;
				}
				else if (thumbW >= thumbH)
				{
					double newH = thumbH * maxW / thumbW;
					thumbH = (newH <= maxH) ? newH : maxH;
					thumbW = maxW * thumbH / newH;
				}
			}
			else if (thumbW > maxW && thumbH <= maxH)
			{
				// Here only the width is too large: 300x100 at 200 becomes 200x66.67, which is
				// cast to 200x66.
				thumbH = thumbH * maxW / thumbW;
				thumbW = maxW;
			}
			else if (thumbW <= maxW && thumbH > maxH)
			{
				thumbW = thumbW * maxH / thumbH;
				thumbH = maxH;
			}

			return img.GetThumbnailImage((int)thumbW, (int)thumbH, new Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero);
		}

		private static bool ThumbnailCallback()
		{
			return false;
		}

		public static System.Drawing.Imaging.ImageFormat ParseFormat(string format)
		{
			switch (format.ToLower())
			{
				case "jpg":
				case "jpeg":
					return System.Drawing.Imaging.ImageFormat.Jpeg;
				case "bmp":
					return System.Drawing.Imaging.ImageFormat.Bmp;
				case "gif":
					return System.Drawing.Imaging.ImageFormat.Gif;
				case "png":
					return System.Drawing.Imaging.ImageFormat.Png;
			}
			return System.Drawing.Imaging.ImageFormat.Bmp;
		}
	}
}
