/*
 * Kinds of message sender, from broadcaster to media server.
 */
namespace FenviVo.Common
{
    public enum eOriginatorType { undefined, broadcaster, mobile, system_administrator, presence_server, web_server, remote_access_agent, media_server }
}
