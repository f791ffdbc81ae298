// Writes a small .lsm with the project's own CaptureFileWriter, to try the Viewer (see README, "Viewer"):
//   csharp -r:System.Drawing -r:FenviVo.Viewer/bin/Debug/net48/FenviVo.Generic.dll \
//     -r:FenviVo.Viewer/bin/Debug/net48/FenviVo.Common.dll -s tests/Viewer/make-lsm.csx clip.lsm [frames] [fps]
// Each frame is a 320x240 JPEG (a bar moving across, the frame number) of a few KB, well under the 65535 bytes a
// frame may hold.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

string path = Args[0];
int frames = Args.Length > 1 ? int.Parse(Args[1]) : 50;
int fps = Args.Length > 2 ? int.Parse(Args[2]) : 5;

File.Delete(path); // the writer opens with CreateNew
var writer = new FenviVo.Common.CaptureFileWriter();
if(!writer.Start(path, fps)) throw new Exception("cannot create " + path);
for(int i = 0; i < frames; i++)
{
	using(var bmp = new Bitmap(320, 240))
	using(var g = Graphics.FromImage(bmp))
	using(var ms = new MemoryStream())
	{
		g.Clear(Color.FromArgb(40, 60 + i * 150 / frames, 120));
		g.FillRectangle(Brushes.Orange, i * 300 / frames, 100, 20, 40);
		g.DrawString("frame " + i, SystemFonts.DefaultFont, Brushes.White, 10, 10);
		bmp.Save(ms, ImageFormat.Jpeg);
		writer.Write(ms.ToArray(), (int)ms.Length);
	}
}
writer.Stop(); // writes the frame count into the header
Console.WriteLine("{0}: {1} frames at {2} fps", path, frames, fps);
