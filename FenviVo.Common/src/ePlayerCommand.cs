/*
 * Player commands; play is pinned to zero, others follow.
 */
namespace FenviVo.Common
{
    public enum ePlayerCommand
    {
        play = 0,
        stop,
        pause,
        set_position
    }
}
