/*
 * Exposes a latest version number and reads a given database's current version.
 */
using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business
{
	public interface IUpdateScript
	{
		int LatestVersion
		{
			get;
		}
		int GetCurrentVersion(BaseDb db);
	}
}
