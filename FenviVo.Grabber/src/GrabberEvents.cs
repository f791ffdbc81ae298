/*
 * Callback signatures for grabber state and profile events, each with its own argument type.
 */
namespace FenviVo.Grabber
{
	public delegate void GrabberStateEventHandler (object sender, GrabberStateEventArgs e);
	public delegate void GrabberProfileEventHandler (object sender, GrabberProfileEventArgs e);
}
