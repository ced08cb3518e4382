/*
 * Runs GridView and CollectionPager through GETs and postbacks in the hosted application, checking
 * the selection script, the hidden selected index and the paging links they render. Rows builds a
 * table with one Id column holding 1 to count. The grid binds only on the first request and relies
 * on view state after that. The pager's data is bound in PreRender, after the postback event has
 * moved the pager. RedirectPager instead reads its page and size from the query string and writes
 * them into link URLs.
 */
using System;
using System.Data;
using System.IO;
using System.Web.UI;
using Resources.WebControls;
using Xunit;

namespace Resources.Tests
{
    public class GridTests
    {
        static DataTable Rows(int count)
        {
            DataTable table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            for (int i = 1; i <= count; i++)
                table.Rows.Add(i);
            return table;
        }

        static Page Grid()
        {
            // SelectOnClick puts a select script in each row's onclick, and AutoPostBackOnSelect
            // adds a Select postback for that row.
            GridView grid = new GridView { ID = "grid", SelectOnClick = true, AutoPostBackOnSelect = true };
            grid.SelectedRowStyle.CssClass = "picked";
            Page page = ControlTests.PageWith(grid);
            page.Load += delegate
            {
                if (!page.IsPostBack)
                {
                    grid.DataSource = Rows(3);
                    grid.DataBind();
                }
            };
            return page;
        }

        [Fact]
        public void GridRowIsSelectedOnClickAndKeptAfterPostBack()
        {
            string html = WebHost.Instance.Run(Grid, null);
            Assert.Contains("onclick=\"gridselectGridRow(this,1);__doPostBack(&#39;grid&#39;,&#39;Select$1&#39;)\"", html);
            // The selected index travels in a hidden field named after the grid ID, with -1 when
            // nothing is picked.
            Assert.Contains("<input type=hidden name=gridSelectedIndex id='gridSelectedIndex' value='-1' />", html);
            Assert.Contains(" var gridoldTR = null;", html);

            // Posting index 2 selects the third data row. On the client that row is rows[3],
            // because the header is row 0.
            html = WebHost.Instance.Run(Grid, WebHost.PostBack(html, "gridSelectedIndex=2"));
            Assert.Contains("value='2' />", html);
            Assert.Contains(" var gridoldTR = document.getElementById('grid').rows[3];", html);
            Assert.Contains("gridoldTR.isAlternate = false", html);
            // The script swaps in the selected row style's CssClass, "picked".
            Assert.Contains("sender.className.replace('picked','') +' picked';", html);
        }

        static Page Pager()
        {
            CollectionPager pager = new CollectionPager { ID = "pager", PageSize = 10 };
            Repeater list = new Repeater { ID = "list" };
            Page page = ControlTests.PageWith(pager, list);
            pager.PageSizeChanged += delegate { };
            // Binding in PreRender happens after the pager has handled Page$ or Size$, so it sees
            // the new page or size.
            page.PreRender += delegate
            {
                list.DataSource = pager.GetPagedDataSource(Rows(35), true);
                list.DataBind();
            };
            return page;
        }

        [Fact]
        public void PagerCountsPagesAndMovesOnPostBack()
        {
            string html = WebHost.Instance.Run(Pager, null);
            // 35 rows at 10 per page make 4 pages. The current page shows as a plain span and the
            // others as postback links.
            Assert.Contains("Page <b>1</b> Of <b>4</b>", html);
            Assert.Contains("Records Found: <b>35</b>", html);
            Assert.Contains("<span>1</span>", html);
            Assert.Contains("<a href=\"javascript:__doPostBack('pager','Page$4')\">4</a>", html);

            html = WebHost.Instance.Run(Pager, WebHost.PostBack(html, "__EVENTTARGET=pager&__EVENTARGUMENT=Page$3"));
            Assert.Contains("Page <b>3</b> Of <b>4</b>", html);
            Assert.Contains("<span>3</span>", html);

            html = WebHost.Instance.Run(Pager, WebHost.PostBack(html, "__EVENTTARGET=pager&__EVENTARGUMENT=Size$&pager_PageSizer=5"));
            // Size 5 makes ceil(35/5) = 7 pages, and the pager stays on page 3. "all" puts
            // everything on one page.
            Assert.Contains("Page <b>3</b> Of <b>7</b>", html);
            html = WebHost.Instance.Run(Pager, WebHost.PostBack(html, "__EVENTTARGET=pager&__EVENTARGUMENT=Size$&pager_PageSizer=all"));
            Assert.Contains("Of <b>1</b>", html);

            // An argument without the "Name$value" form is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => new CollectionPager().RaisePostBackEvent("Page"));
        }

        static Page RedirectPager()
        {
            Page page = new Page();
            CollectionPager pager = new CollectionPager { ID = "pager", RedirectMode = true };
            // Added straight to the page with no form, since this pager writes links instead of
            // postbacks.
            page.Controls.Add(pager);
            page.Load += delegate { pager.GetPagedDataSource(Rows(35), true); };
            return page;
        }

        [Fact]
        public void RedirectPagerReadsAndWritesPageInTheUrl()
        {
            string html = WebHost.Instance.Run(RedirectPager, null, "x=1&q=%22a%22&page=12&size=3");
            // page=12 with size=3 gives ceil(35/3) = 12 pages, so page 12 is the last.
            Assert.Contains("Page <b>12</b> Of <b>12</b>", html);
            // Links keep x and the encoded q as they were, then append SIZE and PAGE in upper
            // case. "..." jumps back to page 10.
            Assert.Contains("<a href=\"http://127.0.0.1/default.aspx?x=1&q=%22a%22&SIZE=3&PAGE=10\">...</a>", html);
            Assert.Contains("<a href=\"http://127.0.0.1/default.aspx?x=1&q=%22a%22&SIZE=3&PAGE=11\">11</a>", html);
        }
    }
}
