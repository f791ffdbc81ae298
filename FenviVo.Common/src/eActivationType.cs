/*
 * Where activation happens: local or remote.
 */
namespace FenviVo.Common
{
    public enum eActivationType { local, remote }
}
