/*
 * Renders a pager row for a data-bound list and turns clicks on it into page-index and page-size
 * changes. Paging state lives in one PagingSetting object that the public paging properties read
 * through, and it is kept in view state together with the caption formats. GetPagedDataSource
 * wraps a DataTable for the current page and records its row count. Render then draws the
 * page-size selector, the page details, a ten-page window of links and the record total. Links
 * either post back to RaisePostBackEvent, which raises the changing and changed events, or, in
 * RedirectMode, reopen the same URL with PAGE and SIZE values that PreparePagingSetting reads
 * back.
 */
using System;
using System.Windows.Forms;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Data;
using Resources.DataBase;
using System.Web;
using System.Web.UI;

namespace Resources.WebControls
{
    public class CollectionPager : WebControl, IPostBackEventHandler
    {
        #region Private Members
        /// <summary>
        /// Filled on first use of currentPage from the current HTTP handler rather than the Page
        /// property; it stays null while that handler is not a Page.
        /// </summary>
        private Page __currentPage = null;
        private string _PageDetailsCaptionFormat = "";
        private string _TotalRecordsCaptionFormat = "";
        private string _PageSizeCaption = "";
        /// <summary>
        /// Page Details Message For View
        /// </summary>
        public static string PageDetailsDefaultFormat = "Page <b>{0}</b> Of <b>{1}</b>";
        /// <summary>
        /// Total Number of Founded records
        /// </summary>
        public static string TotalRecordsDefaultFormat = "Records Found: <b>{0}</b>";
        /// <summary>
        /// Captions For Page Size Control
        /// </summary>
        public static string PageSizeDefaultFormat = "Page Size:";

        /// <summary>
        /// Name and id of the page-size select element; RaisePostBackEvent reads the chosen size
        /// back from the posted form under this key.
        /// </summary>
        private string PageSizerClientID { get { return ClientID + "_PageSizer"; } }
        private Page currentPage
        {
            get
            {
                if (__currentPage == null)
                    __currentPage = (HttpContext.Current.Handler as Page);
                return __currentPage;
            }
        }
        #endregion
        /// <summary>
        /// Genaral Paging Setting
        /// </summary>
        [Category("Data")]
        #region External Members
        public int PageSize
        {
            get
            {
                return pagingSetting.PageSize;
            }
            set
            {
                pagingSetting.PageSize = value;
            }
        }
        [Category("Data")]
        public string PageDetailsCaptionFormat
        {
            get
            {
                // A null or empty value falls back to the static default, which is then cached in
                // the field, so the default is also written to view state.
                if (string.IsNullOrEmpty(_PageDetailsCaptionFormat))
                _PageDetailsCaptionFormat = PageDetailsDefaultFormat;
                return _PageDetailsCaptionFormat;
            }
            set
            {
                _PageDetailsCaptionFormat = value;
            }
        }
        [Category("Data")]
        public string TotalRecordsCaptionFormat
        {
            get
            {
                // Same fallback as the page details format; {0} is filled with RowsCount in
                // Render.
                if (string.IsNullOrEmpty(_TotalRecordsCaptionFormat))
                _TotalRecordsCaptionFormat = TotalRecordsDefaultFormat;
                return _TotalRecordsCaptionFormat;
            }
            set
            {
                _TotalRecordsCaptionFormat = value;
            }
        }

        [Category("Data")]
        public string PageSizeCaption
        {
            get
            {
                // Same fallback; the text is placed directly before the size select element.
                if (string.IsNullOrEmpty(_PageSizeCaption))
                    _PageSizeCaption = PageSizeDefaultFormat;
                return _PageSizeCaption;
            }
            set
            {
                _PageSizeCaption = value;
            }
        }
        [Category("Data")]
        public int PageIndex
        {
            get
            {
                return pagingSetting.PageIndex;
            }
            set
            {
                pagingSetting.PageIndex = value;
            }
        }
        public int RowsCount
        {
            get
            {
                // Narrowed to int from BaseRowsCount; the setter is internal, and in this class
                // GetPagedDataSource sets it.
                return (int)pagingSetting.BaseRowsCount;
            }
            internal set
            {
                pagingSetting.BaseRowsCount = value;
            }
        }
        public int PageCount
        {
            get
            {
                return pagingSetting.PageCount;
            }
        }
        public string PrimaryKeyFieldName
        {
            get
            {
                return pagingSetting.PrimaryKeyFieldName;
            }
            set
            {
                pagingSetting.PrimaryKeyFieldName = value;
            }
        }

        private PagingSetting _pagingsetting = new PagingSetting(0,10,"",true);
        private bool _pagingsettingprepared = false;
        [Bindable(false)]
        public PagingSetting pagingSetting
        {
            get
            {
                // In RedirectMode the first read applies the query string. Outside RedirectMode
                // PreparePagingSetting does nothing and the flag stays false, so it is called
                // again on every read.
                if (!_pagingsettingprepared)
                    PreparePagingSetting();
                return _pagingsetting;
            }
            private set
            {
                _pagingsetting = value;
            }
        }

        private void PreparePagingSetting()
        {
            // The flag is set before pagingSetting is read below, so those reads return the field
            // instead of re-entering this method.
            if (RedirectMode)
            {
                //شرط این که سابقه ایجاد شده است
                _pagingsettingprepared = true;
                ///تغییر سایزهای پیشمار و گرفتن اندیش فعلی صفحه بندی در صورت تغییر وضعیت
                string strBasePage = currentPage.Request.QueryString["Page"];
                string strBaseSize = currentPage.Request.QueryString["Size"];
                int basePage;
                // TryParse leaves 0 for a missing or non-numeric value, and the checks below
                // ignore anything that is not positive.
                int.TryParse(strBasePage, out basePage);
                int baseSize;
                int.TryParse(strBaseSize, out baseSize);

                // PAGE is one-based in the URL, so PAGE=3 gives PageIndex 2.
                if (basePage > 0)
                    pagingSetting.PageIndex = basePage - 1;

                if (baseSize > 0)
                    pagingSetting.PageSize = baseSize;
            }
        }

        /// <summary>
        /// if this pager works with a Simple Select Statement and you want send users to your url on every move then you are able to send your uri in 
        /// RedirectUrl and init this property as true.
        /// in this setting your page Should have <see cref="PageSizeChanging"/>, <see cref="PageSizeChanged"/>, <see cref="PageIndexChanged"/>, <see cref="PageIndexChanging"/> events that can be ignorble.
        /// * all other uri querystrings will be send to users too.
        /// </summary>
        public bool RedirectMode { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// method for preparing basic member for pagerin
        /// </summary>
        /// <param name="dataSource">
        /// fill with dataTable to calculat rowsCount and set paging properties.
        /// if null and resetPagingSetting is false then simply make a pagedDataSource with paging proerties
        /// </param>
        /// <param name="resetPagingSetting">
        /// if true then current rowsCount will be recalculated from dataSource 
        /// </param>
        public System.Web.UI.WebControls.PagedDataSource GetPagedDataSource(DataTable dataSource, bool resetPagingSetting)
        {
            System.Web.UI.WebControls.PagedDataSource pagedDataSource = null;
            // With a null table and resetPagingSetting true, the count is cleared. With
            // resetPagingSetting false, the previous RowsCount is kept.
            if (dataSource == null)
            {
                if (resetPagingSetting)
                    RowsCount = 0;
            }
            // Paging on the returned source always takes PageSize and PageIndex from the paging
            // setting.
            pagedDataSource = new System.Web.UI.WebControls.PagedDataSource();
            pagedDataSource.AllowPaging = true;
            pagedDataSource.PageSize = PageSize;
            pagedDataSource.CurrentPageIndex = PageIndex;
            if (dataSource != null)
            {
                // DefaultView is used, so any sort or filter already set on the table's default
                // view carries into the pages.
                pagedDataSource.DataSource = dataSource.DefaultView;
                // RowsCount is the total that Render shows in the record caption.
                if (resetPagingSetting)
                    RowsCount = dataSource.Rows.Count;
            }
            return pagedDataSource;
        }
        #endregion
        protected override void LoadViewState(object savedState)
        {
            if (savedState != null)
            {
                // The slots must match the order SaveViewState writes: base state, paging setting,
                // then the three caption formats.
                object[] state = (object[])savedState;
                if (state[0] != null)
                    base.LoadViewState(state[0]);
                if (state[1] != null)
                    pagingSetting = (PagingSetting)state[1];
                if (state[2] != null)
                    _PageDetailsCaptionFormat = (string)state[2];
                if (state[3] != null)
                    _TotalRecordsCaptionFormat = (string)state[3];
                if (state[4] != null)
                    _PageSizeCaption = (string)state[4];
            }
        }
        protected override object SaveViewState()
        {
            object baseState = base.SaveViewState();
            // Reading pagingSetting goes through its getter, so in RedirectMode the query-string
            // values are applied before the setting is saved.
            return new object[] { baseState, pagingSetting, _PageDetailsCaptionFormat, _TotalRecordsCaptionFormat, _PageSizeCaption };
        }
        protected override void Render(HtmlTextWriter writer)
        {
            // With no pages nothing is written, not even the wrapper div.
            if (PageCount <= 0)
                return;
            int pageCount = PageCount;
            int rowsCount = RowsCount;
            int pageIndex = PageIndex;
            // When paging is off, the selector marks the empty 'all' option instead of a size.
            bool allowPaging = pagingSetting.AllowPaging;
            Table baseTable = new Table();
            baseTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
            TableRow row = new TableRow();

            TableCell cell;

            ///پیشمار
            ClientScriptManager clientScript = currentPage.ClientScript;
            // The size selector is drawn only when some handler listens for a size change.
            if (this.PageSizeChanged != null || this.PageSizeChanging != null)
            {
                int PageSize = this.PageSize;

                cell = new TableCell();
                cell.Wrap = false;
                // The select posts back with the bare argument Size$, and the chosen size is read
                // from the form, not from the argument. A size other than 5, 10, 15, 25, 50 or
                // 100, such as 20, gets its own selected option at the top so it still shows.
                cell.Text = PageSizeCaption + "<select name='" + PageSizerClientID + "' id='" + PageSizerClientID + "' onchange=\"" + clientScript.GetPostBackEventReference(this, "Size$") + "\" class='optional'>" +
                    ((PageSize == 5 || PageSize == 10 || PageSize == 15 || PageSize == 25 || PageSize == 50 || PageSize == 100) ? "" : "<option selected='selected'>" + PageSize + "</option>") +
                    "<option " + (allowPaging && PageSize == 5 ? "selected='selected'" : "") + ">5</option><option " + (allowPaging && PageSize == 10 ? "selected='selected'" : "") + ">10</option><option " + (allowPaging && PageSize == 15 ? "selected='selected'" : "") + ">15</option><option " + (allowPaging && PageSize == 25 ? "selected='selected'" : "") + ">25</option>" +
                    "<option " + (allowPaging && PageSize == 50 ? "selected='selected'" : "") + ">50</option><option " + (allowPaging && PageSize == 100 ? "selected='selected'" : "") + ">100</option><option value=all " + (!allowPaging ? "selected='selected'" : "") + "></option></select>";
                row.Cells.Add(cell);

                cell = new TableCell();
                cell.Text = " ";
                cell.Style.Add(HtmlTextWriterStyle.PaddingRight, "20px");
                cell.Wrap = false;
                row.Cells.Add(cell);
            }
            ///گزارش شمارش
            cell = new TableCell();
            ///نمایش صفحات و سایز آنها 
            cell.Text = string.Format(PageDetailsCaptionFormat, (pageIndex + 1), pageCount);
            cell.Wrap = false;
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.Text = " ";
            cell.Style.Add(HtmlTextWriterStyle.Width, "47%");
            row.Cells.Add(cell);


            // checksum becomes the first index of the ten-page block that holds pageIndex: index
            // 23 gives 20, and index 7 gives 0.
            int checksum;

            checksum = 0;
            while (pageIndex >= checksum + 10)
                checksum += 10;
            // The back link appears only past the first block and opens one-based page checksum,
            // the last page of the previous block: from block 20..29 it opens page 20, which is
            // index 19.
            if (checksum > 0)
            {
                cell = new TableCell();
                ///نمایش دکمه ده تا به عقب
                cell.Text = string.Format("<a href=\"{0}\">...</a>",
                    RedirectMode ? GetRedirectUrl(checksum) :
                "javascript:" + clientScript.GetPostBackEventReference(this, "Page$" + checksum.ToString()));
                row.Cells.Add(cell);
            }

            // The window ends at the block end or at the last page: with 35 pages and checksum 20
            // it shows pages 21 to 30.
            int loopLimit = pageCount > checksum + 10 ? (checksum + 10) : pageCount;
            for (int i = checksum; i < loopLimit; i++)
            {
                // The current page is plain text in a span; every other page gets a link with its
                // one-based number.
                cell = new TableCell();
                ///نمایش دکمه های صفحات :
                if (i == pageIndex)
                    cell.Text = "<span>" + (i + 1) + "</span>";
                else
                    cell.Text = string.Format("<a href=\"{0}\">{1}</a>",
                        RedirectMode ? GetRedirectUrl(i + 1) :
                        "javascript:" + clientScript.GetPostBackEventReference(this, "Page$" + (i + 1).ToString()), (i + 1).ToString());
                row.Cells.Add(cell);
            }

            // When pages remain after the window, loopLimit is raised to the one-based number of
            // the next block's first page: with 35 pages and window 20..29 the link opens page 31.
            if (loopLimit < pageCount)
            {
                loopLimit++;
                cell = new TableCell();
                ///نمایش دکمه ده به صفحات جلو
                cell.Text = string.Format("<a href=\"{0}\">...</a>",
                    RedirectMode ? GetRedirectUrl(loopLimit) :
                "javascript:" + clientScript.GetPostBackEventReference(this, "Page$" + loopLimit.ToString()));
                row.Cells.Add(cell);
            }

            // The row joins the table before its last two cells are added; those cells still land
            // in the same row, which is Rows[0].
            baseTable.Rows.Add(row);
            cell = new TableCell();
            cell.Text = " ";
            cell.Style.Add(HtmlTextWriterStyle.Width, "47%");
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.Wrap = false;
            cell.Text = string.Format(TotalRecordsCaptionFormat, rowsCount);
            baseTable.Rows[0].Cells.Add(cell);

            ///HTML RUNNER
            writer.InnerWriter.Write("<div class='" + CssClass + "'>");
            baseTable.RenderControl(writer);
            writer.InnerWriter.Write("</div>");
        }

        /// <summary>
        /// _AbsolutePath and QueryString are filled once per control instance by
        /// PrepareRedirectProperties and reused by every link in a render.
        /// </summary>
        private string _AbsolutePath = null;
        private string QueryString = "";
        /// <summary>
        /// پیشمادها
        /// </summary>
        private string PrepareRedirectProperties()
        {
            ///نشانی و کوئری استرینگ صفحه جاری
            if (string.IsNullOrEmpty(_AbsolutePath))
            {
                _AbsolutePath = currentPage.Request.Url.AbsoluteUri;
                int index = _AbsolutePath.IndexOf('?');
                if (index > -1)
                {
                    ///پیرایشگر موارد جاری کوئری استرینگ
                    QueryString = _AbsolutePath.Substring(index + 1);///جداسازی کوئری استرینگ از نشانی جاری سایت
                    _AbsolutePath = _AbsolutePath.Substring(0, index);///نشانی جاری بدون کوئری استرینگ
                    // Page and size pairs are dropped by key, ignoring case and surrounding
                    // spaces, and the other pairs are kept in order: 'id=3&Page=2&size=10' leaves
                    // 'id=3'. This stops repeated redirects from piling up PAGE and SIZE pairs.
                    string[] items = QueryString.Split('&');
                    QueryString = "";
                    foreach (string item in items)
                    {
                        string[] itm = item.Split('=');
                        string strippedItem = itm[0].Trim().ToLower();
                        if (!(strippedItem == "page" || strippedItem == "size"))
                            QueryString += (string.IsNullOrEmpty(QueryString) ? "" : "&") + item;
                    }
                }
            }

            return _AbsolutePath;
        }
        private string GetRedirectUrl(int page)
        {
            PrepareRedirectProperties();
            // The link is built as the path, the kept pairs, then SIZE with the current PageSize
            // and the one-based PAGE, for example path?id=3&SIZE=10&PAGE=4.
            return _AbsolutePath +
            "?" +
            (string.IsNullOrEmpty(QueryString) ? "" : (QueryString + "&")) +
            "SIZE=" + PageSize +
            "&PAGE=" + page;

        }
        #region Events
        /// <summary>
        /// Occures before changing pageIndex
        /// </summary>
        public event PageEventHandler PageIndexChanging;
        /// <summary>
        /// Occures after changing pageIndex
        /// </summary>
        public event System.EventHandler PageIndexChanged;
        /// <summary>
        /// Occures before changing pageSize
        /// </summary>
        public event PageSizeChangingEventHandler PageSizeChanging;
        /// <summary>
        /// Occures after changing pageSize
        /// </summary>
        public event System.EventHandler PageSizeChanged;

        public void RaisePostBackEvent(string eventArgument)
        {
            // Arguments take the form action$value, as Render emits them; anything that does not
            // split into exactly two parts throws ArgumentException.
            string[] arguments = eventArgument.Split('$');
            if (arguments.Length != 2)
                throw new ArgumentException("Argument '" + eventArgument + "' Is not Valid For Collection Pager");
            string action = arguments[0];
            string argument = arguments[1];

            if (action == "Page")
            {
                // A non-numeric page falls back to 1, so Page$x selects index 0.
                if (!Validators.IsNumeric(argument))
                    argument = "1";

                // The one-based page becomes a zero-based index; a PageIndexChanging handler may
                // change NewPageIndex or set Canceled before it is applied.
                PageEventArgs values = new PageEventArgs(System.Convert.ToInt32(argument) - 1);
                if (PageIndexChanging != null)
                    PageIndexChanging(this, values);
                if (!values.Canceled)
                {
                    PageIndex = values.NewPageIndex;
                    if (PageIndexChanged != null)
                        PageIndexChanged(this, new System.EventArgs());
                }
            }
            else if (action == "Size")
            {
                // Starts with paging on and the current size, so a non-numeric posted value leaves
                // the size unchanged.
                PageSizeChangingEventArgs values =
                    new PageSizeChangingEventArgs(true,PageSize);
                // The Size$ argument carries no value; the selection comes from the posted select
                // element.
                argument = currentPage.Request.Form[PageSizerClientID];
                // Choosing 'all' only turns paging off, and NewPageSize keeps the current size.
                if (argument.ToLower().Trim() == "all")
                    values.AllowPaging = false;
                else if (!Validators.IsNumeric(argument))
                    values.NewPageSize = PageSize;
                else
                    values.NewPageSize = System.Convert.ToInt32(argument);

                if (PageSizeChanging != null)
                    PageSizeChanging(this, values);
                // The change is applied only when no handler cancelled it, and the size and the
                // paging flag are set together.
                if (!values.Canceled)
                {
                    PageSize = values.NewPageSize;
                    pagingSetting.AllowPaging = values.AllowPaging;
                    if (PageSizeChanged != null)
                        PageSizeChanged(this, new System.EventArgs());
                }

            }
        }
        public delegate void PageEventHandler(object sender, PageEventArgs e);
        /// <summary>
        /// Mutable arguments for PageIndexChanging: handlers write NewPageIndex or Canceled, and
        /// RaisePostBackEvent reads them back afterwards.
        /// </summary>
        public class PageEventArgs
        {
            public int NewPageIndex;
            public bool Canceled = false;
            public PageEventArgs(int newPageIndex)
            {
                NewPageIndex = newPageIndex;
            }
        }
        public delegate void PageSizeChangingEventHandler(object sender, PageSizeChangingEventArgs e);
        /// <summary>
        /// Same pattern for size changes; AllowPaging false stands for the 'all' option.
        /// </summary>
        public class PageSizeChangingEventArgs
        {
            public int NewPageSize;
            public bool Canceled = false;
            public bool AllowPaging = true;
            public PageSizeChangingEventArgs(bool allowPaging , int newPageSize)
            {
                NewPageSize = newPageSize;
                AllowPaging = allowPaging;
            }

        }
        #endregion
    }
}
