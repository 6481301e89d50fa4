/*
 * Holds the settings of a paged query (source, columns, filter, ordering, page size and index) and
 * keeps PageCount in step with RowCount and PageSize. Setting either of those two recomputes the
 * page count when both are positive, and resets it to zero when the value set is not positive.
 * ComputeTotal runs a COUNT(*) over the source and filter to fill RowCount. When the source is
 * itself a SELECT statement, SearchTableSafe wraps it as a derived table so it can follow FROM.
 */
using System;
using System.Data;

namespace RalneLio.CE
{
    [Serializable]
    public class PaginationParameter
    {
        private int _PageSize;
        public int _PageIndex;
        private Int64 _RowCount;

        public String SearchTable { get; set; }
        public String SearchTableSafe
        {
            get
            {
                // Example: "SELECT * FROM t" becomes "(SELECT * FROM t)_ts", while a plain table
                // name is returned unchanged.
                return IsProcessSource ? '(' + SearchTable + ")_ts" : SearchTable;
            }
        }

        //SELECT \t\r\n
        private bool IsProcessSource
        {
            get
            {
                // Skips leading whitespace and returns true only when the first other character
                // starts SELECT followed by a space, tab, carriage return or newline; any other
                // first character gives false. Sources shorter than eight characters are never
                // treated as queries.
                if (this.SearchTable.Length >= 8)
                {
                    for (Int32 INDEX = 0, C; INDEX < SearchTable.Length; INDEX++)
                    {
                        C = this.SearchTable[INDEX];
                        if (C == 'S' || C == 's')
                        {
                            // INDEX + 6 must lie inside the string because the character after
                            // SELECT is read next; a source ending in SELECT therefore gives
                            // false.
                            if (INDEX + 6 < this.SearchTable.Length && this.SearchTable.Substring(INDEX, 6).ToUpper() == "SELECT")
                            {
                                C = this.SearchTable[INDEX + 6];
                                if (C == ' ' || C == '\t' || C == '\r' || C == '\n')
                                {
                                    return true;
                                }
                            }
                        }
                        else if (C == ' ' || C == '\t' || C == '\r' || C == '\n')
                        {
                            continue;
                        }
                        return false;
                    }
                }
                return false;
            }
        }

        public String OrderColumn { get; set; }
        public String SearchColumn { get; set; }
        public Int32 PageSize
        {
            get { return _PageSize; }
            set
            {
                _PageSize = value;
                if (value > 0)
                {
                    if (this.RowCount > 0L)
                    {
                        // Rounds up so a partial last page counts: 51 rows at 25 per page gives 3
                        // pages. While RowCount is zero the previous PageCount is kept.
                        this.PageCount = (int)Math.Ceiling((decimal)RowCount / value);
                    }
                }
                else
                {
                    this.PageCount = 0;
                }
            }
        }
        /// <summary>
        /// An index of zero or below reads back as 1, so pages count from 1; the field still holds
        /// the raw value.
        /// </summary>
        public Int32 PageIndex { get { return _PageIndex <= 0 ? 1 : _PageIndex; } set { _PageIndex = value; } }
        /// <summary>
        /// true降序,false升序
        /// </summary>
        public Boolean OrderType { get; set; }
        public String SearchWhere { get; set; }

        /// <summary>
        /// 分页表中的总页数
        /// </summary>
        public Int32 PageCount { get; private set; }

        public Int64 RowCount
        {
            get { return _RowCount; }
            set
            {
                _RowCount = value;
                // Mirrors the PageSize setter, so the order in which the two are set gives the
                // same PageCount.
                if (value > 0L)
                {
                    if (this.PageSize > 0)
                    {
                        this.PageCount = (int)Math.Ceiling((decimal)value / PageSize);
                    }
                }
                else
                {
                    this.PageCount = 0;
                }
            }
        }

        /// <summary>
        /// 计算总数据量 RowCount
        /// </summary>
        /// <returns>RowCount</returns>
        public Int64 ComputeTotal(SqlDbHelper db)
        {
            // A source is required; the count uses SearchTableSafe so a SELECT source is wrapped,
            // and WHERE is added only when SearchWhere has non-blank text.
            if (String.IsNullOrEmpty(SearchTable))
            {
                throw new ArgumentNullException("SearchTable", "请指定查询的数据源(要查询的表、视图或返回结果集的SQL语句),该值不能为空！");
            }
            db.CommandReset(CommandType.Text);

            Object RowCountAny = db.ExecuteScalar("SELECT COUNT(*) FROM " + this.SearchTableSafe
                + ((SearchWhere == null || SearchWhere.Trim().Length == 0) ? String.Empty : (" WHERE " + SearchWhere)));
            // A null scalar counts as zero rows; the RowCount setter then recomputes PageCount.
            this.RowCount = RowCountAny == null ? 0L : System.Convert.ToInt64(RowCountAny);
            this.IsComputeTotal = true;

            return this.RowCount;
        }

        public Boolean IsComputeTotal { get; private set; }

        public PaginationParameter()
        {
            // Default page size set through the setter; with RowCount still zero, PageCount stays
            // zero.
            this.PageSize = 25;
        }
    }
}
