/*
 * Represents one page of rows with paging metadata. It builds such pages from any sequence by
 * skipping pageSize * pageIndex items and taking pageSize. PageCount is derived from TotalRecords
 * and PageSize. BuildNoCount avoids counting the source: it puts an estimate in TotalRecords and
 * sets NoTotal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garveno.Client.Models
{
    public class DataPage<T> : IDataPage
    {
        public DataPage() { }

        public DataPage(IEnumerable<T> rows, int pageSize, int pageIndex)
        {
            this.Rows = rows.ToArray();
            this.PageSize = pageSize;
            this.PageIndex = pageIndex;
        }

        public T[] Rows { get; set; }

        public IDictionary<string, object> Summary { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// 总记录数, 不一定有值
        /// </summary>
        public int? TotalRecords { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        /// <summary>
        /// Uses ceiling division, e.g. TotalRecords 45 with PageSize 20 gives 2, plus 1 for the
        /// remainder, which makes 3. A null TotalRecords gives null, and a PageSize of zero or less
        /// returns TotalRecords itself.
        /// </summary>
        public int? PageCount
        {
            get
            {
                if (this.TotalRecords == null || this.PageSize <= 0)
                    return this.TotalRecords;
                int? pageCount = this.TotalRecords / this.PageSize;
                if (this.TotalRecords % this.PageSize > 0) pageCount++;
                return pageCount;
            }
        }

        public bool NoTotal { get; set; }

        public string Message { get; set; }

        public int CurrentPageRecords => Rows.Length;
    }

    public static class DataPage
    {
        /// <summary>
        /// The source is enumerated twice, once for the page and once for Count, so a deferred
        /// query runs twice. A negative pageIndex is clamped to 0, and a pageSize of 0 gives an
        /// empty page.
        /// </summary>
        public static DataPage<T> Build<T>(IEnumerable<T> data, int pageSize, int pageIndex)
        {
            if (pageIndex < 0) pageIndex = 0;
            return new DataPage<T>
            {
                Rows = data.Skip(pageSize * pageIndex).Take(pageSize).ToArray(),
                TotalRecords = data.Count(),
                PageSize = pageSize,
                PageIndex = pageIndex
            };
        }

        public static DataPage<T> Build<TSource, T>(IEnumerable<TSource> data, int pageSize, int pageIndex, Func<TSource, T> packager)
        {
            if (pageIndex < 0) pageIndex = 0;
            return new DataPage<T>
            {
                Rows = data.Skip(pageSize * pageIndex).Take(pageSize).Select(d => packager(d)).ToArray(),
                TotalRecords = data.Count(),
                PageSize = pageSize,
                PageIndex = pageIndex
            };
        }

        /// <summary>
        /// Estimates the total without counting. A short page (fewer than pageSize rows) means it
        /// is the last page, so size 20, index 3 and 7 rows give 67. A full page gives pageSize *
        /// (pageIndex + 2), e.g. 100 for index 3, so PageCount shows one page beyond the current
        /// one.
        /// </summary>
        public static DataPage<T> BuildNoCount<T>(IEnumerable<T> data, int pageSize, int pageIndex)
        {
            if (pageIndex < 0) pageIndex = 0;
            DataPage<T> dataPage = new DataPage<T>()
            {
                Rows = data.Skip(pageSize * pageIndex).Take(pageSize).ToArray(),
                PageSize = pageSize,
                PageIndex = pageIndex,
                NoTotal = true
            };
            if (dataPage.Rows.Length < pageSize)
            {
                dataPage.TotalRecords = pageSize * pageIndex + dataPage.Rows.Length;
            }
            else
            {
                dataPage.TotalRecords = pageSize * (pageIndex + 2);
            }
            return dataPage;
        }

        /// <summary>
        /// Unlike Build, Pack uses data itself as the rows of the page, with no skipping, taking or
        /// counting, so TotalRecords stays null.
        /// </summary>
        public static DataPage<T> Pack<T>(IEnumerable<T> data, int pageSize, int pageIndex)
        {
            if (pageIndex < 0) pageIndex = 0;
            return new DataPage<T>(data, pageSize, pageIndex);
        }
    }
}
