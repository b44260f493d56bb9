/*
 * Builds one SQL statement comparing two tables, aliased T1 and T2, from column pairs joined by
 * "=" or "<>". GetStrSql forms the select list, then sorts each pair with both columns named into
 * equality or inequality conditions. The mix of symbols present picks the query shape, which is
 * wrapped as a derived table. It returns null when no column is selected and an empty string when
 * neither symbol appears.
 */
using System.Collections.Generic;
using System.Linq;

namespace jalvoza.lanrera
{
    public class CmpData
    {
        public string field1 { get; }
        public string symbol { get; }
        public string field2 { get; }
        public CmpData(string field1, string symbol, string field2)
        {
            this.field1 = field1;
            this.symbol = symbol;
            this.field2 = field2;
        }

        public static string GetStrSql(CmpData[] cmpDataList, string t1, string t2)
        {
            var strSql = string.Empty;
            var select1 = (from cd in cmpDataList where !string.IsNullOrEmpty(cd.field1) select "T1.[" + cd.field1 + "]");
            if (select1.Contains("T1.[*]")) select1 = new string[] { "T1.*" };
            var select2 = (from cd in cmpDataList where !string.IsNullOrEmpty(cd.field2) select "T2.[" + cd.field2 + "]");
            if (select2.Contains("T2.[*]")) select2 = new string[] { "T2.*" };
            var select = string.Join(",", select1.Union(select2));
            if (string.IsNullOrEmpty(select)) return null;

            var wherelikes = new List<string>();
            var wherelikesN = new List<string>();
            var wherenuls = new List<string>();

            foreach (var item in cmpDataList)
            {
                if (!string.IsNullOrEmpty(item.field1) && !string.IsNullOrEmpty(item.field2))
                {
                    if (item.symbol == "=") wherelikes.Add("T1.[" + item.field1 + "] " + item.symbol + " T2.[" + item.field2 + "]");
                    if (item.symbol == "<>")
                    {
                        wherelikesN.Add("T1.[" + item.field1 + "] " + item.symbol + " T2.[" + item.field2 + "]");
                        wherenuls.Add("T1.[" + item.field1 + "] IS NULL OR T2.[" + item.field2 + "] IS NULL");
                    }
                }
            }

            var symbols = from cd in cmpDataList select cd.symbol;
            // Only equalities: a LEFT JOIN united with a RIGHT JOIN keeps matched rows plus rows
            // present on one side only, as a full outer join would; pair id "=" id gives ON
            // T1.[id] = T2.[id] in both halves.
            if (symbols.Contains("=") && !symbols.Contains("<>"))
            {
                var whlk = string.Join(" AND ", wherelikes.ToArray());
                strSql = "SELECT " + select + " FROM " + t1 + " AS T1 LEFT JOIN " + t2 + " AS T2 ON " + whlk;
                strSql += " UNION SELECT " + select + " FROM " + t1 + " AS T1 RIGHT JOIN " + t2 + " AS T2 ON " + whlk;
            }
            else if (symbols.Contains("<>") && !symbols.Contains("="))
            {
                // Only inequalities: pairs join as equalities and WHERE keeps rows where a side
                // came back null, listing rows of either table without a match.
                var whlk = string.Join(" AND ", wherelikesN.ToArray()).Replace("<>", "=");
                var whnl = string.Join(" OR ", wherenuls.ToArray());
                strSql = "SELECT " + select + " FROM " + t1 + " AS T1 LEFT JOIN " + t2 + " AS T2 ON " + whlk + " WHERE " + whnl;
                strSql += " UNION SELECT " + select + " FROM " + t1 + " AS T1 RIGHT JOIN " + t2 + " AS T2 ON " + whlk + " WHERE " + whnl;
            }
            else if (symbols.Contains("=") && symbols.Contains("<>"))
            {
                // Both kinds: a cross join keeps row pairs agreeing on every "=" pair and
                // differing on at least one "<>" pair.
                var whlk = string.Join(" AND ", wherelikes.ToArray());
                var whlkn = string.Join(" OR ", wherelikesN.ToArray());
                strSql = "SELECT " + select + " FROM " + t1 + " AS T1," + t2 + " AS T2 WHERE (" + whlk + ") AND (" + whlkn + ")";
            }
            if (!string.IsNullOrEmpty(strSql)) strSql = "SELECT * FROM (" + strSql + ")";
            return strSql;
        }
    }
}
