/*
 * Drives the drop-down page end to end through the Window helper. Each test opens a Window, feeds
 * it configuration and item XML through LoadConfig and Load, and then checks one of three things:
 * the rendered text from Shown, the section headers, or the callback calls that Run, Press and
 * Click collect. In Shown, bold runs appear wrapped in asterisks. Key presses move a selection,
 * and each move is reported as an ItemSelected call carrying type, url, title and index. Selection
 * state carries over between Press calls on the same Window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Xunit;

namespace AAB.Tests
{
    public class DropWindowTests
    {
        /// <summary>
        /// Two sections: SearchHistory capped at two items, then Answer. Used with Data, this makes
        /// Down walk exactly three items before reaching the links.
        /// </summary>
        const string Config = "<SCDropConfig><Sections><Section type='SearchHistory' maxItems='2'/><Section type='Answer'/></Sections></SCDropConfig>";
        /// <summary>
        /// Three items: two history entries, of which only the first has a Url, and one answer.
        /// ItemSelected reports them as indexes 0, 1 and 2.
        /// </summary>
        const string Data = "<Items><Item type='SearchHistory'><Title>one</Title><Url>u1</Url></Item><Item type='SearchHistory'><Title>two</Title></Item><Item type='Answer'><Title>ans</Title></Item></Items>";
        /// <summary>
        /// Footer link text as Shown reports it for en-US. Every Shown list in these tests ends
        /// with it.
        /// </summary>
        static readonly string[] Links = { "lnkLogo", "lnkOptions: Options" };

        /// <summary>
        /// Reads each Section's header text in the order the sections sit in spSections, so tests
        /// can check both ordering and localization.
        /// </summary>
        static string[] Headers(Window w)
        {
            return w.Page.spSections.Children.Cast<Section>().Select(s => s.txtTitle.Text).ToArray();
        }

        [Fact]
        public void StartShowsThePageOnceThePackageArrives()
        {
            // Construction waits until the page registers as thePage or a script is evaluated.
            // Success leaves no scripts and the page as root visual.
            Window w = new Window(Window.Package);
            Assert.Same(w.Page, Application.Current.RootVisual);
            Assert.Empty(w.Scripts);
        }

        [Fact]
        public void StartWithoutThePackageReportsTheErrorAndShowsNoPage()
        {
            // With the package path renamed, the start fails. The only script evaluated is the
            // error report, and no page is registered or shown.
            Window w = new Window(Window.Package.Replace("AABLoc.xap", "Missing.xap"));
            Assert.Null(w.Page);
            Assert.Null(Application.Current.RootVisual);
            Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight 2 Application ", Assert.Single(w.Scripts));
        }

        [Fact]
        public void ConfigureLocalizesAndOrdersTheSections()
        {
            Window w = Window.Open();
            // The default config yields these six headers in this order for the Down direction.
            Assert.Equal(new[] { "Best match", "History", "Recent searches", "Suggestions", "Images", "Answer" }, Headers(w));
            Assert.Equal(Links, w.Shown);

            // The de-DE market localizes both the headers and the options link text.
            w = Window.Open(market: "de-DE");
            Assert.Equal(new[] { "Beste Übereinstimmung", "Verlauf", "Letzte Suchvorgänge", "Vorschläge", "Bilder", "Antwort" }, Headers(w));
            Assert.Equal(new[] { "lnkLogo", "lnkOptions: Optionen" }, w.Shown);

            // Up lists the same six headers in reverse order.
            w = Window.Open(direction: "Up");
            Assert.Equal(new[] { "Answer", "Images", "Suggestions", "Recent searches", "History", "Best match" }, Headers(w));
        }

        [Fact]
        public void LoadShowsEachSectionsItemsWithTheQueryInBold()
        {
            // Each section shows its header and then its items' text. Images appear as "image
            // <source>", and the two links come last.
            Window w = Window.Open(data: Window.Data);
            Assert.Equal(new[] { "Best match", "*CN*N.com-*cn*n Breaking news", "http://www.cnn.com",
                "History", "Product reviews and price", "http://www.cnet.com",
                "Recent searches", "*cn* railroads lines between Canada and USA",
                "Suggestions", "*br*itney spears",
                "Images", "image images/mstsp_gp35cn.jpg", "britney spears",
                "Answer", "image images/mstsp_gp35cn.jpg", "CN",
                "Canadian National Railway (reporting mark CN) is a Canadian Class I railway operated by the Canadian National Railway Company headquartered in Montreal, Quebec.",
                "lnkLogo", "lnkOptions: Options" }, w.Shown);
        }

        [Fact]
        public void LoadKeepsMaxItemsDropsUnknownTypesAndAppendsUnlessReset()
        {
            // Weather has no section in Config, so its item is dropped and only "one" is shown.
            Window w = Window.Open(Config, "<Items><Item type='Weather'><Title>sun</Title></Item><Item type='SearchHistory'><Title>one</Title></Item></Items>");
            Assert.Equal(new[] { "Recent searches", "one" }.Concat(Links), w.Shown);

            // A reset argument of "no" appends, so "two" follows "one". "three" is dropped because
            // maxItems='2' is already reached.
            w.Run(() => w.Page.Load("<Items><Item type='SearchHistory'><Title>two</Title></Item><Item type='SearchHistory'><Title>three</Title></Item></Items>", "br", "no"));
            Assert.Equal(new[] { "Recent searches", "one", "two" }.Concat(Links), w.Shown);

            // "yes" clears the section first, so only the newly loaded "three" remains.
            w.Run(() => w.Page.Load("<Items><Item type='SearchHistory'><Title>three</Title></Item></Items>", "br", "yes"));
            Assert.Equal(new[] { "Recent searches", "three" }.Concat(Links), w.Shown);

            // A new LoadConfig replaces the sections. After it only Answer exists, so the
            // appending Load shows just "ans".
            w.Run(() => w.Page.LoadConfig("<SCDropConfig><Sections><Section type='Answer'/></Sections></SCDropConfig>", "SearchBox", "false", "Down", "en-US"));
            w.Run(() => w.Page.Load("<Items><Item type='Answer'><Title>ans</Title></Item></Items>", "br", "no"));
            Assert.Equal(new[] { "Answer", "ans" }.Concat(Links), w.Shown);
        }

        [Fact]
        public void LoadBoldsClampedHighlightsAndSplitsTheAttributionAtTheLastBracket()
        {
            // Query "ab" has length 2. hl='0,3' bolds "ab" at offsets 0 and 3, giving *ab*-*ab*.
            // hl='1' on "xa" would run past the end, so the run is clamped to "a". The description
            // splits at its last '[' into "A [x] text " and "[Src]".
            Window w = Window.Open(Config, "<Items><Item type='SearchHistory'><Title hl='0,3'>ab-ab</Title></Item><Item type='SearchHistory'><Title hl='1'>xa</Title></Item>"
                + "<Item type='Answer'><Title>ans</Title><Desc>A [x] text [Src]</Desc></Item></Items>", "ab");
            Assert.Equal(new[] { "Recent searches", "*ab*-*ab*", "x*a*", "Answer", "ans", "A [x] text ", "[Src]" }.Concat(Links), w.Shown);
        }

        [Fact]
        public void ResetGivesEveryImageColumnItsWidthAnew()
        {
            // Two images first fill the three columns with widths 150 and 140.
            Window w = Window.Open("<SCDropConfig><Sections><Section type='ImageSuggestion' maxItems='3'/></Sections></SCDropConfig>",
                "<Items><Item type='ImageSuggestion'><Image source='a.jpg' width='150' height='70'/></Item><Item type='ImageSuggestion'><Image source='b.jpg' width='140' height='70'/></Item></Items>");
            w.Run(() => w.Page.Load("<Items><Item type='ImageSuggestion'><Image source='a.jpg' width='150' height='70'/></Item></Items>", "br", "yes"));
            Section images = w.Page.spSections.Children.Cast<Section>().Single();
            // After the resetting Load with one image, the second column is back at 1 rather than
            // keeping 140.
            Assert.Equal(new double[] { 150, 1, 1 }, images.spItemsImageSuggestion.ColumnDefinitions.Select(c => c.Width.Value));
        }

        [Fact]
        public void DownCyclesThroughItemsLinksAndBackToTheQuery()
        {
            // Seven Downs: the three items by index, then two link stops reported as LINK with the
            // query, then the query itself at index -1, and finally a wrap back to the first item.
            Window w = Window.Open(Config, Data, "q");
            Assert.Equal(new[] { "ItemSelected(SearchHistory,u1,one,0)", "ItemSelected(SearchHistory,,two,1)", "ItemSelected(Answer,,ans,2)",
                "ItemSelected(LINK,,q,-1)", "ItemSelected(LINK,,q,-1)", "ItemSelected(,,q,-1)", "ItemSelected(SearchHistory,u1,one,0)" },
                w.Press("DOWN", "DOWN", "DOWN", "DOWN", "DOWN", "DOWN", "DOWN"));
        }

        [Fact]
        public void ReverseModeSwapsUpAndDown()
        {
            // In Up mode, UP selects the first item. DOWN then moves out to the query and on to a
            // link.
            Window w = Window.Open(Config, Data, "q", direction: "Up");
            Assert.Equal(new[] { "ItemSelected(SearchHistory,u1,one,0)", "ItemSelected(,,q,-1)", "ItemSelected(LINK,,q,-1)" }, w.Press("UP", "DOWN", "DOWN"));
        }

        [Fact]
        public void ReturnAndClicksActivateItemsAndLinks()
        {
            Window w = Window.Open(Config, Data, "q");
            Assert.Equal("ItemClick(SearchHistory,u1,one,0)", w.Press("DOWN", "RETURN").Last());
            // Selection continues from the first item. Three Downs reach the first link, which
            // activates SEARCH, and one more Down reaches OPTIONS.
            Assert.Equal("LinkClick(SEARCH)", w.Press("DOWN", "DOWN", "DOWN", "RETURN").Last());
            Assert.Equal("LinkClick(OPTIONS)", w.Press("DOWN", "RETURN").Last());

            // Clicks find the element by its shown text and report the same item with its index.
            Assert.Equal(new[] { "ItemClick(SearchHistory,,two,1)" }, w.Click("two"));
            Assert.Equal(new[] { "LinkClick(SEARCH)" }, w.Click("lnkLogo"));
            Assert.Equal(new[] { "LinkClick(OPTIONS)" }, w.Click("lnkOptions: Options"));
        }

        [Fact]
        public void DeleteRemovesHistoryItemsOnlyAndHidesAnEmptiedSection()
        {
            Window w = Window.Open(Config, Data, "q");
            // Selects "one" so that DELETE acts on it.
            w.Press("DOWN");
            List<string> calls = w.Press("DELETE");
            // Deletion reports DeleteItem, selects the next item (now at index 0), and sends a
            // fresh SetHeight.
            Assert.Equal(new[] { "DeleteItem(SearchHistory,u1,one)", "ItemSelected(SearchHistory,,two,0)", w.Height }, calls);
            Assert.Equal(new[] { "Recent searches", "two", "Answer", "ans" }.Concat(Links), w.Shown);

            calls = w.Press("DELETE");
            // Removing the last history item hides Recent searches entirely, and the selection
            // moves on to Answer.
            Assert.Equal(new[] { "DeleteItem(SearchHistory,,two)", "ItemSelected(Answer,,ans,0)", w.Height }, calls);
            Assert.Equal(new[] { "Answer", "ans" }.Concat(Links), w.Shown);

            // With "ans" selected, DELETE makes no call and changes nothing, since Answer items
            // are not deleted.
            Assert.Empty(w.Press("DELETE"));
            Assert.Equal(new[] { "Answer", "ans" }.Concat(Links), w.Shown);
        }

        [Fact]
        public void SetHeightIsTheSectionsHeightPlus42()
        {
            Window w = Window.Open();
            // Before any data, RESIZE reports SetHeight(42), meaning the section panel measures 0.
            Assert.Equal(new[] { "SetHeight(42)" }, w.Press("RESIZE"));
            // Loading data sends one SetHeight on its own. The positive ActualHeight confirms the
            // value is more than the 42 base.
            List<string> calls = w.Run(() => w.Page.Load(Window.Data, "br", "yes"));
            Assert.Equal(new[] { w.Height }, calls);
            Assert.True(w.Page.spSections.ActualHeight > 0);
            Assert.Equal(new[] { w.Height }, w.Press("RESIZE"));
        }
    }
}
