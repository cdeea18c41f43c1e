// Stand-in for COSystemLib.Base, the maker's base library, which cannot be had here:
// only the members that ActivityManagementLib calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace COSystemLib.Base
{
    /// <summary>The outcome of a call: Code 0 is success, a negative Code a failure told in Summary.</summary>
    public class ReturnCode
    {
        public int Code { get; set; }
        public string Summary { get; set; } = "";
    }

    public static class PublicFuction
    {
        /// <summary>Makes a string safe inside a quoted SQL literal.</summary>
        public static string CStrToSqlStr(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        public static long CNullToInt64(object value)
        {
            return decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal number)
                ? (long)number : 0;
        }

        public static int CNullToInt(object value)
        {
            return (int)CNullToInt64(value);
        }
    }

    /// <summary>The parameters of a statement or a stored procedure, by name.</summary>
    public class ParameterList
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void addParameter(string name, SqlDbType type, int size, object value)
        {
            Values[name] = value ?? DBNull.Value;
        }
    }
}
