/*
 * Two-state switch value: on or off.
 */
namespace FenviVo.Common
{
    public enum eMode { on, off }
}
