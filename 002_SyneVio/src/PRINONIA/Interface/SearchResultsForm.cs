using System.Windows.Forms;

namespace PRINONIA
{
    /// <summary>
    /// The list of matches under the search bar, shown as a page in Browser.
    /// </summary>
    public class SearchResultsForm : Form
    {
        public new Control Owner;
        public WebBrowser Browser = new WebBrowser();
    }
}
