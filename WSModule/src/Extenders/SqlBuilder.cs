/*
 * Appends optional, case-insensitive filter conditions on columns of alias c to a SQL string and
 * registers the matching parameters on the ConnectionProvider. A null or empty filter value adds
 * nothing. Each method returns the same builder so calls can be chained.
 */
using System;
using System.Text;
using DAL;

namespace WSModule.Extenders
{
    public static class SqlBuilder
    {
        public static StringBuilder GlueWhereEqual(this StringBuilder sb, ConnectionProvider cp, string filterValue, string fieldName)
        {
            if(!string.IsNullOrEmpty(filterValue))
            {
                sb.Append(" and upper(c.").Append(fieldName).Append(") = @").Append(fieldName);
                cp.AddParameter("@" + fieldName, filterValue.ToUpper());
            }
            return sb;
        }

        public static StringBuilder GlueWhereContains(this System.Text.StringBuilder sb, ConnectionProvider cp, string filterValue, string fieldName)
        {
            if (!string.IsNullOrEmpty(filterValue))
            {
                // Wraps the parameter in % wildcards through || concatenation, so a filter "ab"
                // matches any value containing "AB" in any case.
                sb.Append(" and upper(c.").Append(fieldName).Append(") like ('%' || @").Append(fieldName).Append(" || '%')");
                cp.AddParameter("@" + fieldName, filterValue.ToUpper());
            }
            return sb;
        }
    }
}
