/*
 * Installed version status relative to the newest available version.
 */
namespace FenviVo.Common
{
    public enum eVersionUpdateStatus { vLatestInstalled, vNewerAvailable, vNewerRequired }
}
