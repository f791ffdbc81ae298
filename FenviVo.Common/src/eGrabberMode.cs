/*
 * Grabber target mode: web or mobile.
 */
namespace FenviVo.Common
{
    public enum eGrabberMode { web, mobile }
}
