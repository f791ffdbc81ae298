/*
 * Names the media node, then resolves its address and port list during construction.
 */
namespace FenviVo.Common
{
	public class MediaServer:ServerIPResolver
	{
		public MediaServer(string url, string user):base(url, user)
		{
			_server = NODE_MEDIA;
			Resolve();
		}

		public MediaServer(string user):base(user)
		{
			_server = NODE_MEDIA;
			Resolve();
		}
	}
}
