/*
 * Sets the node name to dedicated, then resolves that node's endpoints during construction.
 */
namespace FenviVo.Common
{
	public class DedicatedServer:ServerIPResolver
	{
		public DedicatedServer(string url, string user):base(url, user)
		{
			_server = NODE_DEDICATED;
			Resolve();
		}

		public DedicatedServer(string user):base(user)
		{
			_server = NODE_DEDICATED;
			Resolve();
		}
	}
}
