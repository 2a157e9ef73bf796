/*
 * Hosts a drop-down list control in the browser and holds the static state that this class and
 * Page share: the data and config XML, layout sizes, mode flags and the localized ResourceManager.
 * At startup it downloads a resource package from the AABLoc init parameter, or from a built-in
 * address when that parameter is absent. Only when the download completes does it create the Page,
 * so Page.LoadConfig can read the localization assemblies from resStream. The static SetHeight,
 * SelectItem, ClickItem, DeleteItem and LinkClick methods forward events to the script object the
 * host assigned to Page.DropWindowCallback, so the Page must be the root visual and that callback
 * must be set first. Unhandled exceptions are reported to the hosting page as script errors unless
 * a debugger is attached.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Net;
using System.Resources;
using System.IO;

namespace AAB
{
    public partial class App : Application
    {
        /// <summary>
        /// Built by Page.LoadConfig from the downloaded assembly; ResetUI reads section headers and
        /// the Options label through it, so it must be set before ResetUI runs.
        /// </summary>
        public static ResourceManager ResourceMan;
        public static string Query = "";
        /// <summary>
        /// Default item data, replaced by Page.Load; LoadData reads each Item's type attribute and
        /// its Title, Url, Desc and Image children, and drops items whose type has no configured
        /// section.
        /// </summary>
        public static string XmlData = "<?xml version='1.0' encoding='utf-8' ?><SCDropData><Items><Item type='ImageSuggestion'><Image xmlns='http://schemas.microsoft.com/Search/2008/suggestions' source='images/mstsp_gp35cn.jpg' alt='britney spears' width='255' height='150'></Image></Item><Item type='SearchSuggestion'><Title hl='0'>britney spears</Title></Item><Item type='SearchSuggestion'><Title hl='0'>break</Title></Item><Item type='ImageSuggestion'><Image xmlns='http://schemas.microsoft.com/Search/2008/suggestions' source='images/Computer_File_128.png' alt='bratz' width='16' height='16'></Image></Item><Item type='SearchSuggestion'><Title hl='0'>bratz</Title></Item><Item type='SearchSuggestion'><Title hl='0'>british airways</Title></Item><Item type='ImageSuggestion'><Image xmlns='http://schemas.microsoft.com/Search/2008/suggestions' source='images/mstsp_gp35cn.jpg' alt='brett favre' width='255' height='150'></Image></Item><Item type='SearchSuggestion'><Title hl='0'>brett favre</Title></Item><Item type='ImageSuggestion'><Image xmlns='http://schemas.microsoft.com/Search/2008/suggestions' source='images/mstsp_gp35cn.jpg' alt='brad pitt' width='255' height='150'></Image></Item><Item type='SearchSuggestion'><Title hl='0'>brad pitt</Title></Item><Item type='SearchSuggestion'><Title hl='0'>brookstone</Title></Item><Item type='SearchSuggestion'><Title hl='0'>britney's blackout</Title></Item><Item type='SearchSuggestion'><Title hl='0'>bravo</Title></Item><Item type='ImageSuggestion'><Image xmlns='http://schemas.microsoft.com/Search/2008/suggestions' source='images/mstsp_gp35cn.jpg' alt='brown recluse spider' width='255' height='150'></Image></Item><Item type='SearchSuggestion'><Title hl='0'>brown recluse spider</Title></Item><Item type='BestMatch' fav='1'><Title hl='0,8'>CNN.com-cnn Breaking news</Title><Desc></Desc><Url hl='11'>http://www.cnn.com</Url><Icon></Icon><Image></Image></Item><Item type='BrowseHistory'><Title>Product reviews and price</Title><Desc></Desc><Url hl='11'>http://www.cnet.com</Url><Icon></Icon><Image></Image></Item><Item type='BrowseHistory'><Title hl='43'>Politics - News, Opinion and Analysis from CNN</Title><Desc></Desc><Url hl='11'>http://www.cnn.com/POLITICS/latestnewsaboutrecentpoliticfromarountheworld</Url><Icon></Icon><Image></Image></Item><Item type='BrowseHistory'><Title>Stock Market News</Title><Desc></Desc><Url hl='11'>http://www.cnbc.com</Url><Icon></Icon><Image></Image></Item><Item type='SearchHistory'><Title hl='0'>cn railroads lines between Canada and USA</Title><Desc></Desc><Url></Url><Icon></Icon><Image></Image></Item><Item type='SearchHistory'><Title hl='0'>cnd to euro</Title><Desc></Desc><Url></Url><Icon></Icon><Image></Image></Item><Item type='SearchSuggestion'><Title hl='0'>CNN News</Title><Desc></Desc><Url></Url><Icon></Icon><Image></Image></Item><Item type='SearchSuggestion'><Title hl='0'>cnd dollar</Title><Desc></Desc><Url></Url><Icon></Icon><Image></Image></Item><Item type='Answer'><Title>CN</Title><Desc>Canadian National Railway (reporting mark CN) is a Canadian Class I railway operated by the Canadian National Railway Company headquartered in Montreal, Quebec.</Desc><Url></Url><Icon></Icon><Image source='images/mstsp_gp35cn.jpg'></Image></Item></Items></SCDropData>";
        /// <summary>
        /// Default section layout, replaced by Page.LoadConfig. ResetUI reads only each Section's
        /// type and maxItems, so with no maxItems here every section gets one item slot; the order
        /// of Section elements is the display order.
        /// </summary>
        public static string XmlConfig = "<?xml version='1.0' encoding='utf-8' ?><SCDropConfig><Sections narrowModeSize='100' direction='down'><Section type='BestMatch'/><Section type='BrowseHistory' minListSize='1'/><Section type='SearchHistory'/><Section type='SearchSuggestion'/><Section type='ImageSuggestion'/><Section type='Answer'/></Sections></SCDropConfig>";
        /// <summary>
        /// Set by ResetUI from the host's content width, or 265 when the host reports a width under
        /// 1.
        /// </summary>
        public static double DropDownWidth;
        /// <summary>
        /// Last height sent to the host through SetHeight.
        /// </summary>
        public static double TotalHeight;
        public static double TextBlockWidth;
        /// <summary>
        /// These flags are set by LoadConfig from exact matches on "SearchBox" and "true"; any
        /// other string gives false.
        /// </summary>
        public static bool IsSearchBoxMode;
        /// <summary>
        /// Set when LoadConfig receives "Up"; Page then flips the drop-down vertically and swaps
        /// the meaning of the UP and DOWN keys.
        /// </summary>
        public static bool IsReverseMode;
        public static bool IsNoTransparencyMode;
        /// <summary>
        /// Length of the current query, set by Page.Load.
        /// </summary>
        public static int HighlightLength ;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }
        /// <summary>
        /// Stream of the downloaded package; every LoadConfig call extracts assemblies from it
        /// again, so it has to stay open for as long as LoadConfig can be called.
        /// </summary>
        public static Stream resStream;
        private void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // Reading e.Result rethrows any download error, so after a failed download no Page is
            // created.
            resStream = e.Result;
            // The Page is created only here, once the package is available, because its LoadConfig
            // reads from resStream.
            this.RootVisual = new Page();

        }
        /// <summary>
        /// Records the height and asks the host to resize; Page passes the sections' height plus
        /// its fixed 42 of minUiHeight.
        /// </summary>
        public static void SetHeight(int height){
            TotalHeight = height;
            object[] parameters = new object[]{height};
            Page p = (Page)Application.Current.RootVisual;
            p.DropWindowCallback.Invoke("SetHeight", parameters);
        }
        public static void SelectItem(Item item)
        {
            Page p = (Page)Application.Current.RootVisual;
            // With no item, the host receives an empty type, an empty URL, the query text as title
            // and index -1; KeyPress uses this to report that the selection is back on the query.
            // A null Url or Title is sent as an empty string.
            object[] parameters = (item != null) ? new object[] { item.ItemType, (item.Url != null) ? item.Url : string.Empty, (item.Title != null) ? item.Title : string.Empty, p.GetItemIndex(item) } : new object[] { string.Empty, string.Empty, Query, -1 };            
            p.DropWindowCallback.Invoke("ItemSelected", parameters);
        }
        public static void ClickItem(Item item)
        {
            Page p = (Page)Application.Current.RootVisual;
            // Unlike SelectItem there is no null case here; KeyPress calls this only while the
            // selection is on a valid item.
            object[] parameters = new object[] { item.ItemType, (item.Url != null) ? item.Url : string.Empty, (item.Title != null) ? item.Title : string.Empty, p.GetItemIndex(item) };
            p.DropWindowCallback.Invoke("ItemClick", parameters);
        }
        public static void DeleteItem(string sectionId, string url, string title)
        {
            // Page.DeleteItem passes the item's type as sectionId; null URL or title become empty
            // strings.
            object[] parameters = new object[] { sectionId, (url != null) ? url : string.Empty, (title != null) ? title : string.Empty };
            Page p = (Page)Application.Current.RootVisual;
            p.DropWindowCallback.Invoke("DeleteItem", parameters);
        }
        public static void LinkClick(string linkId){
            // KeyPress and the two link handlers send "SEARCH" or "OPTIONS".
            object[] parameters = new object[]{linkId};
            Page p = (Page)Application.Current.RootVisual;
            p.DropWindowCallback.Invoke("LinkClick", parameters);
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            
            WebClient wc = new WebClient();
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wc_OpenReadCompleted);

            string resource = "http://resources.example/AABLoc.xap";
            if (e.InitParams.ContainsKey("AABLoc")) resource = e.InitParams["AABLoc"];
            Uri resourceUri = new Uri(resource);
            
            // The call is asynchronous; the Page appears only when wc_OpenReadCompleted runs.
            wc.OpenReadAsync(resourceUri);
            
        }
        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {

            // With a debugger attached, the exception is left unhandled so the debugger breaks on
            // it.
            if (!System.Diagnostics.Debugger.IsAttached)
            {

                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });

            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            // Any failure while reporting is swallowed, so reporting cannot raise a second
            // unhandled exception.
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Prepares the text for a double-quoted script string literal: backslashes are
                // doubled, double quotes become single quotes, and each CRLF, LF or CR becomes a
                // literal \n, so a two-line message arrives as one line with \n between its parts.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

                // Eval throws a script Error in the hosting page that carries the message and
                // stack trace.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }

}
