/*
 * Grabber lifecycle states, including transitional and error states.
 */
namespace FenviVo.Common
{
    public enum eGrabberState { preprocess, paused, pausing, running, starting, idle, stopping, error }
}
