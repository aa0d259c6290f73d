using Garveno.Client;
using Garveno.Client.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// The rows of the page on screen plus its paging state, so a PageBar can bind PageInfo to it.
    /// </summary>
    public class PageCollection<T> : ObservableCollection<T>, IDataPage
    {
        private int pageIndex;
        private int pageSize;
        private int? totalRecords;
        private bool noTotal;

        public PageCollection() : this(20) { }

        public PageCollection(int pageSize)
        {
            this.pageSize = pageSize;
        }

        public int PageIndex { get => pageIndex; set => SetField(ref pageIndex, value, nameof(PageIndex)); }

        public int PageSize { get => pageSize; set => SetField(ref pageSize, value, nameof(PageSize)); }

        public int? TotalRecords { get => totalRecords; set => SetField(ref totalRecords, value, nameof(TotalRecords)); }

        public bool NoTotal { get => noTotal; set => SetField(ref noTotal, value, nameof(NoTotal)); }

        public int? PageCount => TotalRecords == null || PageSize <= 0 ? TotalRecords : (TotalRecords + PageSize - 1) / PageSize;

        /// <summary>
        /// Replaces the rows and the paging state with those of the page.
        /// </summary>
        public void Assign(DataPage<T> page)
        {
            Clear();
            this.AddRange(page.Rows);
            if (page.PageSize > 0) PageSize = page.PageSize;
            TotalRecords = page.TotalRecords;
            NoTotal = page.NoTotal;
            PageIndex = page.PageIndex;
        }

        private void SetField<TValue>(ref TValue field, TValue value, string name)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(new PropertyChangedEventArgs(name));
            if (name == nameof(TotalRecords) || name == nameof(PageSize))
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PageCount)));
        }
    }
}
