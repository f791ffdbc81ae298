/*
 * Image formats for frames: jpeg, png or bmp.
 */
namespace FenviVo.Common
{
    public enum eFrameFormat { jpeg, png, bmp }
}
