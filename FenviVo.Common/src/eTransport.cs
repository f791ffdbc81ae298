/*
 * Transport choices: tcp, udp or wap.
 */
namespace FenviVo.Common
{
    public enum eTransport { tcp, udp, wap }
}
