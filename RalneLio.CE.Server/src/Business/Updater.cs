using System;
using System.Collections.Generic;
using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business
{
	/// <summary>
	/// Runs an update script's versions V1..Vn on a database.
	/// </summary>
	public static class Updater
	{
		/// <summary>
		/// Runs every version after the database's current one up to LatestVersion, in order. Each
		/// version is the script's property V&lt;n&gt;; a pair with a check query runs only when the
		/// query returns NULL, a pair without one always runs. Each pair is its own batch.
		/// </summary>
		public static void Update(IUpdateScript script, BaseDb db)
		{
			Type type = script.GetType();
			for (int version = script.GetCurrentVersion(db) + 1; version <= script.LatestVersion; version++)
			{
				LogHelper.Info(LogTitle.System_DbUpdate, type.FullName + " V" + version);
				var pairs = (KeyValuePair<string, string>[])type.GetProperty("V" + version).GetValue(script, null);
				foreach (var pair in pairs)
				{
					if (pair.Key != null)
					{
						object value = db.Start().ExecuteScalar(pair.Key);
						if (value != null && !(value is DBNull)) continue;
					}
					db.Start().ExecuteNonQuery(pair.Value);
				}
			}
		}
	}
}
