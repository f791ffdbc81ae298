/*
 * Names the mobile media broadcaster node, then resolves its endpoints during construction, before
 * callers read IP.
 */
namespace FenviVo.Common
{
	public class MobileMediaServerBroadcasterSide:ServerIPResolver
	{
		public MobileMediaServerBroadcasterSide(string url, string user):base(url, user)
		{
			_server = NODE_MOBILE_MEDIA_BROADCASTER;
			Resolve();
		}

		public MobileMediaServerBroadcasterSide(string user):base(user)
		{
			_server = NODE_MOBILE_MEDIA_BROADCASTER;
			Resolve();
		}
	}
}
