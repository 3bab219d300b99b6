using System;
using System.Data.SqlClient;

namespace ACSEventsMSSQLToSQLiteMigratorBase
{
    public static class GuidHelper
    {
        /// <summary>
        /// The GUID in the D format, upper-cased, as the SQLite file stores it.
        /// </summary>
        public static string ToUpper(this Guid guid)
        {
            return guid.ToString("D").ToUpperInvariant();
        }

        public static Guid SafeGetGuid(this SqlDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? Guid.Empty : reader.GetGuid(i);
        }

        public static string SafeGetString(this SqlDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? string.Empty : reader.GetString(i);
        }
    }
}
