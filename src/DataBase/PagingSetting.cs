using System;

namespace Resources.DataBase
{
    /// <summary>
    /// تنظیمات صفحه بندی؛ در ViewState نگهداری می شود
    /// </summary>
    [Serializable]
    public class PagingSetting
    {
        public PagingSetting(int pageIndex, int pageSize, string primaryKeyFieldName, bool allowPaging)
        {
            PageIndex = pageIndex;
            PageSize = pageSize;
            PrimaryKeyFieldName = primaryKeyFieldName;
            AllowPaging = allowPaging;
            ReturnBaseRowsCount = true;
        }

        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string PrimaryKeyFieldName { get; set; }
        public bool AllowPaging { get; set; }
        /// <summary>
        /// When set, the paged select counts the rows first; the pages after the first need that count.
        /// </summary>
        public bool ReturnBaseRowsCount { get; set; }
        public decimal BaseRowsCount { get; set; }

        /// <summary>
        /// One page holds everything when paging is off.
        /// </summary>
        public int PageCount
        {
            get
            {
                if (BaseRowsCount <= 0)
                    return 0;
                if (!AllowPaging)
                    return 1;
                return (int)Math.Ceiling(BaseRowsCount / PageSize);
            }
        }
    }
}
