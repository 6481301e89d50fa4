/*
 * Describes a database backend: checks for provider-type and connection support, plus getters that
 * supply an update script and a report gatherer.
 */
using RalneLio.CE.Database;
using RalneLio.CE.Server.Business.Pos;
using System.Data.Common;

namespace RalneLio.CE.Server.Business
{
	public interface IDatabase
	{
		bool IsSupport(Setting.Pos.DbProviderType providerType);
		void IsSupport(DbConnection connection);
		IUpdateScript NewUpdateScript
		{
			get;
		}
		IReportGather NewReportGather
		{
			get;
		}
	}
}
