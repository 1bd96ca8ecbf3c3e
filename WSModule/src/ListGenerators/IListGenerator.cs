/*
 * Abstract, serializable base that splits a list query into overridable SQL pieces (a select paged
 * by page size and number, from, where, filter) and leaves reading DbDataReader rows and building
 * the DataTable to subclasses. The base adds shared helpers: a select clause over aliases f and s,
 * an id filter fragment and a colour byte swap.
 */
namespace WSModule.ListGenerators
{
    using DAL;
    using BO;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Text;

    [Serializable]
    public abstract class IListGenerator
    {
        /// <summary>
        /// Zwraca zapytanie SQL dla wybranego modułu.
        /// </summary>
        /// <param name="ilNaStronie">Ilość rekordów na stronie</param>
        /// <param name="nStrony">Numer strony</param>
        /// <returns></returns>
        public abstract string SelectListaQuery(int ilNaStronie, int nStrony);
        public virtual string SelectFoldersQuery() { return null; }
        public abstract string FromQuery(bool isAdmin, string login, ConnectionProvider cp, BOUser user);
        /// <summary>
        /// Zwraca warunki SQL dla wybranego modułu.
        /// </summary>
        /// <returns></returns>
        public abstract string WhereQuery(ConnectionProvider cp, List<int> firmyList, List<int> sprawyList, bool isSprawyFilterEnabled);
        public virtual string QueryValueHash() { return null; }
        public abstract string QueryFilter();
        /// <summary>
        /// Builds only the select clause, so the from text must bind aliases f and s. distinct
        /// drops repeated f/s pairs, and a NAZWA equal to the marker string is shown as
        /// 'Nieprzypisany'.
        /// </summary>
        public virtual string SelectTreeQuery()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select distinct f.ID as ID_FIRMY, case when f.NAZWA = '!@nieprzypisany@!' then 'Nieprzypisany' else f.NAZWA end as NAZWA_FIRMY, s.ID as ID_SPRAWY, case when s.NAZWA = '!@nieprzypisany@!' then 'Nieprzypisany' else s.NAZWA end as NAZWA_SPRAWY");
            return sb.ToString();
        }
        public abstract void AddToResultList(System.Data.Common.DbDataReader reader);
        /// <summary>
        /// Zwraca DataTable z danymi reprezentujący tekstowy format xml.
        /// </summary>
        /// <returns></returns>
        public abstract System.Data.DataTable GetResult();

        public abstract List<string> GetFilterTableId();

        public virtual string SortColumnGen(string sortColumn)
        {
            return sortColumn;
        }

        public virtual string PrepareFilterXml(string oldFilter, ConnectionProvider cp, string filterTableId)
        {
            return "";
        }

        public abstract int TableId { get; }

        /// <summary>
        /// The result starts with "and", so it must follow an existing condition, and empty lists
        /// give "". Example: firmyList [3,5] with sprawyList [0,7] gives "and f.id in (3,5)  and
        /// s.id in (0,7) ". A null list throws.
        /// </summary>
        public string GetIdSprawFilter(List<int> firmyList, List<int> sprawyList, ConnectionProvider cp)
        {
            StringBuilder sb = new StringBuilder();

            if (firmyList.Count > 0)
            {
                    sb.Append("and f.id in (");
                    sb.Append(string.Join(",", firmyList));
                    sb.Append(") ");
            }

            // The s filter is added only if some id is above zero, but then every listed id goes
            // in, zeros included. [0] alone adds nothing.
            if (sprawyList.Any(w => w > 0))
            {
                    sb.Append(" and s.id in (");
                    sb.Append(string.Join(",", sprawyList));
                    sb.Append(") ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// On little-endian hardware this swaps the lowest and third bytes of the parsed number and
        /// keeps the others. "255" gives bytes FF,00,00,00, so R=255 and the result is "16711680".
        /// Output is unsigned, so "-16777216" returns "4278190080". Non-integer text throws from
        /// int.Parse.
        /// </summary>
        public virtual string ReplaceRedAndBlueInColor(string color)
        {
            int icolor = int.Parse(color);

            byte[] b = BitConverter.GetBytes(icolor);

            System.Drawing.Color c = System.Drawing.Color.FromArgb(b[3], b[0], b[1], b[2]);

            uint icolorNew = ((uint)c.A << 24) | ((uint)c.R << 16) | ((uint)c.G << 8) | ((uint)c.B);
            string retVal = icolorNew.ToString();
            
            return retVal;
        }
    }
}
