/*
 * Names the mobile media client node and resolves its endpoints while constructing, filling IP on
 * success.
 */
namespace FenviVo.Common
{
	public class MobileMediaServerClientSide:ServerIPResolver
	{
		public MobileMediaServerClientSide(string url, string user):base(url, user)
		{
			_server = NODE_MOBILE_MEDIA_CLIENT;
			Resolve();
		}

		public MobileMediaServerClientSide(string user):base(user)
		{
			_server = NODE_MOBILE_MEDIA_CLIENT;
			Resolve();
		}
	}
}
