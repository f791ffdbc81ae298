/*
 * Names the presence node, then resolves its endpoints once, inside either constructor.
 */
namespace FenviVo.Common
{
	public class PresenceServer:ServerIPResolver
	{
		public PresenceServer(string url, string user):base(url, user)
		{
			_server = NODE_PRESENCE;
			Resolve();
		}

		public PresenceServer(string user):base(user)
		{
			_server = NODE_PRESENCE;
			Resolve();
		}
	}
}
