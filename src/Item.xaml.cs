/*
 * Shows one clickable result entry. Each text setter fills one TextBlock through Show, which
 * collapses it for a null or empty value. The Title setter then splits the title into plain and
 * bold runs at TitleHighlightPos. A left-button release on the control passes the item to
 * App.ClickItem. RemoveItem collapses the item, then queues a check of its ItemType's section on
 * the root Page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AAB
{
    public partial class Item : UserControl
    {
        public string ItemType;
        /// <summary>
        /// Start indexes of the highlights in the title. The Title setter reads them only at the
        /// moment Title is assigned, so they must be set first; null leaves the title as one plain
        /// run.
        /// </summary>
        public int[] TitleHighlightPos;
        public ItemData ItemData;

        public Item()
        {
            InitializeComponent();
            this.MouseLeftButtonUp += new MouseButtonEventHandler(Item_MouseLeftButtonUp);
        }
        private void Item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            App.ClickItem(this);
        }
        /// <summary>
        /// History entries are the ones the user may remove.
        /// </summary>
        public bool IsRemoveEnabled
        {
            get { return ItemType == "BrowseHistory" || ItemType == "SearchHistory"; }
        }
        /// <summary>
        /// The title, with App.HighlightLength characters in bold at each highlight position.
        /// </summary>
        public string Title
        {
            get { return txtTitle.Text; }
            set
            {
                Show(txtTitle, value);
                if (string.IsNullOrEmpty(value) || TitleHighlightPos == null) return;
                txtTitle.Inlines.Clear();
                int done = 0;
                foreach (int pos in TitleHighlightPos)
                {
                    // Clamping start up to done keeps bold runs from overlapping, and clamping
                    // both ends to the length skips positions past the end. For example, "hello
                    // world" with HighlightLength 3 and positions 0, 6, 7 gives bold "hel" and
                    // "wor", then only "l" at 9..10, and the trailing plain run is "d".
                    int start = Math.Min(Math.Max(pos, done), value.Length);
                    int end = Math.Min(pos + App.HighlightLength, value.Length);
                    if (end <= start) continue;
                    txtTitle.Inlines.Add(new Run { Text = value.Substring(done, start - done) });
                    txtTitle.Inlines.Add(new Run { Text = value.Substring(start, end - start), FontWeight = FontWeights.Bold });
                    done = end;
                }
                txtTitle.Inlines.Add(new Run { Text = value.Substring(done) });
            }
        }
        public string Url
        {
            get { return txtUrl.Text; }
            set { Show(txtUrl, value); }
        }
        public string AnswerAttribution
        {
            set { Show(txtAnswerAttribution, value); }
        }
        public string AnswerDesc
        {
            set { Show(txtAnswerDesc, value); }
        }
        public string ImageSource
        {
            set
            {
                // The Uri constructor throws for a malformed non-empty string; RelativeOrAbsolute
                // lets both a relative path and a full address through.
                imgAnswerImage.Source = string.IsNullOrEmpty(value) ? null : new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
                imgAnswerImage.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public string ImageAltText
        {
            set { Show(txtImageAltText, value); }
        }
        public void RemoveItem()
        {
            // The item only collapses and stays among its parent's children.
            this.Visibility = Visibility.Collapsed;
            // Page.DeleteItem drops the section's count after this call, so the section is looked at on
            // the next dispatcher pass.
            Deployment.Current.Dispatcher.BeginInvoke(delegate { ((Page)Application.Current.RootVisual).HideEmptySection(ItemType); });
        }
        private static void Show(TextBlock text, string value)
        {
            text.Text = value;
            text.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
