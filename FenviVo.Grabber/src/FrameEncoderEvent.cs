/*
 * Callback signature for frame encoder events, passing FrameEncoderEventArgs to subscribers.
 */
namespace FenviVo.Grabber
{
	public delegate void FrameEncoderEventHandler(object sender, FrameEncoderEventArgs e);
}
