using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PRINONIA
{
    public delegate void ScriptHandler(string name, object[] args);

    /// <summary>
    /// The results page's script functions, RenderItems(html) and HandleKey(key[, text]). Where the
    /// browser has no script engine (Mono) there is no document and the call goes no further.
    /// </summary>
    public class ResultsPage
    {
        private readonly WebBrowser browser;

        internal ResultsPage(WebBrowser browser)
        {
            this.browser = browser;
        }

        /// <summary>
        /// Raised before each call reaches the page.
        /// </summary>
        public event ScriptHandler Invoked;

        public object InvokeScript(string name, object[] args)
        {
            if (Invoked != null)
                Invoked(name, args);
            HtmlDocument document = browser.Document;
            return document == null ? null : document.InvokeScript(name, args);
        }
    }

    public class ResultsBrowser : WebBrowser
    {
        private readonly ResultsPage page;

        public ResultsBrowser()
        {
            page = new ResultsPage(this);
        }

        public new ResultsPage Document
        {
            get { return page; }
        }
    }

    /// <summary>
    /// The list of matches under the search bar, shown as a page in Browser. Enter or a click on a
    /// match dials it through the search bar that owns the list.
    /// </summary>
    [ComVisible(true)]
    public class SearchResultsForm : Form
    {
        public new Control Owner;
        public ResultsBrowser Browser = new ResultsBrowser();

        public SearchResultsForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            Browser.Dock = DockStyle.Fill;
            Browser.ObjectForScripting = this;
            Browser.DocumentText = SyneVio.Common.GetResourceString("SearchResults.html");
            Browser.Document.Invoked += Browser_Invoked;
            Controls.Add(Browser);
        }

        /// <summary>
        /// The list opens without taking the focus from the search bar's text box.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// New matches open the list just under the search bar, as wide as the bar, where the
        /// browser can show the page.
        /// </summary>
        private void Browser_Invoked(string name, object[] args)
        {
            if (name != "RenderItems" || Owner == null || ((WebBrowser)Browser).Document == null)
                return;
            Bounds = new Rectangle(Owner.PointToScreen(new Point(0, Owner.Height)), new Size(Owner.Width, 200));
            if (!Visible)
                Show();
        }

        /// <summary>
        /// Called by the page for the chosen match.
        /// </summary>
        public void Dial(string name, string number)
        {
            ((SyneVio.Interface.SearchBar)Owner).StartCall(null, name, number);
        }
    }
}
