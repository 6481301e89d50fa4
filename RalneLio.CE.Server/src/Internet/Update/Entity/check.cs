/*
 * Update check request and its reply. ToString renders the query that UpdateCaller.check sends,
 * and result carries the version range, package file and updater details.
 */
namespace RalneLio.CE.Server.Internet.Update.Entity
{
    public class check
    {
        public class result : R
        {
            public string from;
            public string to;
            public string file;

            public string updaterVersion;
            public string updaterFile;
        }
        public string version;
        public string updater;
        public check(string _version, string _updater)
        {
            version = _version;
            updater = _updater;
        }
        public override string ToString()
        {
            // The updater field is not part of this query.
            return "project=VcmPos&version=" + version + "&alpha=" + UpdateCaller.Alpha.ToChar();
        }
    }
}
