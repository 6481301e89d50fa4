/*
 * Exposes a settable BaseDb through which an implementer reaches its database.
 */
using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business.Core
{
	public interface IDataAccess
	{
		BaseDb DB
		{
			get;
			set;
		}
	}
}
