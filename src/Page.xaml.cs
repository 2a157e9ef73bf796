/*
 * Renders the drop-down list and handles what host script drives through its scriptable members.
 * LoadConfig sets the culture and mode flags, loads the localized resources and, through ResetUI,
 * builds one Section per configured type with a fixed number of Item slots. Load parses the item
 * XML into itemData, grouped by section in config order, and BindData copies that data into the
 * slots and shows the non-empty sections. KeyPress moves a selection index over the items, then
 * the logo link and the Options link, and reports each change or click through App to the host's
 * DropWindowCallback. LoadConfig has to run before Load, because Load needs the sections and slots
 * that ResetUI creates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Xml;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Resources;

namespace AAB
{
    public partial class Page : UserControl
    {
        /// <summary>
        /// Current selection index; ResetUI and a reset load set it to -1, the query itself.
        /// </summary>
        private int selectedItem;
        /// <summary>
        /// Every Item control ResetUI creates, maxItems per section in config order. A section's
        /// first slot therefore sits at the sum of the earlier sections' maxItems, and BindData
        /// relies on that.
        /// </summary>
        private List<Item> items = new List<Item>();
        /// <summary>
        /// Loaded entries only, grouped by section in config order; their indexes are the ones
        /// reported to the host.
        /// </summary>
        private List<ItemData> itemData = new List<ItemData>();
        /// <summary>
        /// Added to the sections' height in every height report.
        /// </summary>
        private double minUiHeight = 42;
        /// <summary>
        /// Lookup by type; sectionPositions below holds the same Section objects in config order,
        /// and each one's SectionPosition equals its index there.
        /// </summary>
        private Dictionary<string,Section> sections = new Dictionary<string,Section>();
        private List<Section> sectionPositions = new List<Section>();
        
        public Page()
        {
            InitializeComponent();
            // Exposes the scriptable members to browser script under the name thePage.
            HtmlPage.RegisterScriptableObject("thePage", this);
            this.lnkOptions.Click += new RoutedEventHandler(lnkOptions_Click);
            this.lnkLogo.Click += new RoutedEventHandler(lnkLogo_Click);
            // Every size change of the section stack is reported to the host as a new height.
            this.spSections.SizeChanged += new SizeChangedEventHandler(spSections_SizeChanged);
        }
         /// <summary>
         /// Assigned by host script; every report App sends goes through its Invoke.
         /// </summary>
         [ScriptableMember]
        public ScriptObject DropWindowCallback { get; set; }

         [ScriptableMember]
         public void KeyPress(string keyCode)
         {
             bool enterPressed=false;
             bool deletePressed = false;
             bool isFinal=false;
             object[] parameters;
             switch (keyCode)
             {
                 case "RESIZE":
                     // Reports the height without touching the selection; isFinal skips the
                     // selection report below.
                     App.SetHeight( Convert.ToInt32(spSections.ActualHeight + this.minUiHeight) );
                     isFinal = true;
                     break;
                 case "DOWN":
                     // In reverse mode the list is drawn flipped, so DOWN moves to the previous
                     // index and UP to the next.
                     if (App.IsReverseMode)
                         SelectPreviousItem();
                     else
                         SelectNextItem();
                     break;
                 case "UP":
                     if (!App.IsReverseMode)
                         SelectPreviousItem();
                     else
                         SelectNextItem();
                     break;
                 case "DELETE":
                     // Only a real item with removal enabled is deleted. deletePressed skips the
                     // report below in either case, because DeleteItem sends its own report.
                     if (selectedItem > -1 && selectedItem < itemData.Count && itemData[selectedItem].Item.IsRemoveEnabled)
                     {
                         itemData[selectedItem].Item.RemoveItem();
                         DeleteItem(itemData[selectedItem]);
                     }
                     deletePressed = true;
                     break;
                 case "RETURN":
                     enterPressed = true;
                     break;
             }

             if (!deletePressed && !isFinal)
             {
                 if (selectedItem > -1)
                 {
                     if (selectedItem < itemData.Count)
                     {
                         if (enterPressed)
                         {
                             App.ClickItem(itemData[selectedItem].Item);
                             return;
                         }
                         App.SelectItem(itemData[selectedItem].Item);
                         return;
                     }
                     else
                     {
                         // Past the items, index itemData.Count is the logo link, which clicks as
                         // SEARCH, and itemData.Count + 1 is Options.
                         if (enterPressed)
                         {
                             if (selectedItem == itemData.Count)
                                 App.LinkClick("SEARCH" );
                             else
                                 App.LinkClick("OPTIONS");
                             return;
                         }

                         // Moving onto either link reports type LINK with the query as title and
                         // index -1.
                         parameters = new object[] { "LINK", string.Empty, App.Query , -1 };
                         DropWindowCallback.Invoke("ItemSelected", parameters);
                         return;
                     }
                 }
                 // Reached only for selection -1, which reports the query itself through
                 // SelectItem(null).
                 App.SelectItem(null);
             }
         }
         /// <summary>
         /// Tells the host first, then removes the entry and keeps the selection on the same entry
         /// where possible. With entries 0 to 3 and entry 3 selected, deleting entry 1 moves the
         /// index to 2, which is the same entry. Deleting the selected entry keeps the index, so
         /// the entry that followed is highlighted, or the logo link if the deleted entry was last.
         /// </summary>
         public void DeleteItem(ItemData item)
         {
             App.DeleteItem(item.ItemType,item.Url, item.Title);
             int position = itemData.IndexOf(item);
             string sectionType = item.ItemType;
             itemData.Remove(item);

             // The section count must drop together with itemData, because GetNewItemPosition and
             // BindData rely on it.
             sections[sectionType].ItemCount -=1;

             if(selectedItem>position)
                 SelectPreviousItem();
             if (selectedItem == position)
                 SelectCurrentItem();

             // The host hears of the new selection only when it lands on an item.
             if (selectedItem > -1 && selectedItem < itemData.Count)
             {
                 App.SelectItem(itemData[selectedItem].Item); 
             }
         }
         public void HideEmptySection(string sectionType)
         {
             // Collapses the section once its count drops below 1; DeleteItem does not call this
             // itself.
             if(sections[sectionType].ItemCount<1)
                sections[sectionType].Visibility=Visibility.Collapsed;
         }
         public int GetItemIndex(Item item)
         {
             // IndexOf gives -1 when the item's data is not in itemData.
             int index = itemData.IndexOf(item.ItemData);
             return index;
         }
        [ScriptableMember]
        public bool Load(string xmlData, string query,string reset)
        {
            App.Query=query;
            App.XmlData = xmlData;
            // HighlightLength is taken from the length of the query.
            App.HighlightLength = query.Length;
            // Only the exact string "yes" clears the previous items; any other value appends to
            // itemData and keeps the current selection.
            LoadData(reset=="yes");
            return true;
        }

        [ScriptableMember]
        public bool LoadConfig(string xmlConfig, string isSearchBoxMode, string IsNoTransparencyMode,string IsReverseMode,string market)
        {

            CultureInfo culture=null;
            try
            {
                // If market is not a culture name the runtime accepts, the catch tries its first
                // two characters as a language name.
                culture = new CultureInfo(market);
            }
            catch (ArgumentException )
            {

                culture = new CultureInfo(market.Substring(0,2));
            }
            if (culture != null)
            {
                // Both cultures are set, so the satellite lookup below and the resource strings
                // follow market.
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
           
            App.XmlConfig = xmlConfig;
            // Each flag needs its exact string; any other value gives false.
            App.IsSearchBoxMode = isSearchBoxMode=="SearchBox";
            App.IsNoTransparencyMode = IsNoTransparencyMode == "true";
            App.IsReverseMode = IsReverseMode=="Up";

            {
                Assembly a = null;
                AssemblyPart part = new AssemblyPart();

                // Extracts the main resource assembly from the downloaded package and loads it;
                // the ResourceManager below is built on this assembly.
                StreamResourceInfo resMerge = Application.GetResourceStream(new StreamResourceInfo(App.resStream, "application/binary"), new Uri("AABLoc.dll", UriKind.Relative));
                a = part.Load(resMerge.Stream);

                // First tries the satellite for the full culture name, such as a folder named
                // fr-FR, then the two-letter language folder. If neither exists, only the main
                // assembly's neutral resources are available.
                StreamResourceInfo resLocFull = Application.GetResourceStream(new StreamResourceInfo(App.resStream, "application/binary"), new Uri(Thread.CurrentThread.CurrentCulture.Name + "/AABLoc.resources.dll", UriKind.Relative));
                if (resLocFull != null) part.Load(resLocFull.Stream);
                else
                {
                    StreamResourceInfo resLoc = Application.GetResourceStream(new StreamResourceInfo(App.resStream, "application/binary"), new Uri(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName + "/AABLoc.resources.dll", UriKind.Relative));
                    if (resLoc != null) part.Load(resLoc.Stream);
                }

                // ResourceMan must be set before ResetUI, which reads section headers and the
                // Options text through it.
                App.ResourceMan = new ResourceManager("AABLoc.Resources.AdvancedAddressBarLocalizedStrings", a);
            }

            // Rebuilding clears all items and the selection, so a later Load call is needed to
            // show data again.
            ResetUI();
            return true;
        }
        private void ResetUI(){
            // Rebuilds sections and slots from App.XmlConfig after dropping every previous item,
            // section and selection.
            selectedItem = -1;
            UnselectCurrentItem();
            items.Clear();
            itemData.Clear();
            sections.Clear();
            sectionPositions.Clear();
            this.spSections.Children.Clear();
            App.DropDownWidth = Application.Current.Host.Content.ActualWidth;
            if (App.DropDownWidth < 1)
                App.DropDownWidth = 265;
            int IC = 0;
            // grdUI is mirrored vertically. spSections and grdFooter get a second flip so their
            // contents are drawn upright inside the mirrored layout.
            if (App.IsReverseMode)
            {
                ScaleTransform scale = new ScaleTransform();
                scale.ScaleY = -1;
                this.grdUI.RenderTransform = scale;
                this.spSections.RenderTransform = new ScaleTransform { ScaleY = -1 };
                this.grdFooter.RenderTransform = new ScaleTransform { ScaleY = -1 };
                this.recHeaderSeparator.VerticalAlignment = VerticalAlignment.Bottom;
            }
            else
            {
                this.grdUI.RenderTransform = null;
                this.spSections.RenderTransform = null;
                this.grdFooter.RenderTransform = null;
                this.recHeaderSeparator.VerticalAlignment = VerticalAlignment.Top;
            }

            StringReader stream = new StringReader(App.XmlConfig);
            XmlReader reader = XmlReader.Create(stream);            

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Section")
                    {
                        string type = reader.GetAttribute("type");
                        // A missing maxItems means one slot; a non-numeric value makes Convert
                        // throw.
                        int max = (!string.IsNullOrEmpty(reader.GetAttribute("maxItems"))) ? Convert.ToInt32(reader.GetAttribute("maxItems")) : 1;
                        Section s = new Section();
                        s.SectionPosition = sectionPositions.Count;
                        s.SectionType = type;
                        s.maxItems = max;
                        s.Visibility = Visibility.Collapsed;
                        // All of a section's slots are created now, inside a section that stays
                        // collapsed until BindData finds items for it.
                        for (int i = 0; i < max; i++)
                        {
                            Item item = new Item();
                            items.Add(item);
                            if (type == "ImageSuggestion")
                            {
                                // The first image slot clears the grid's existing columns, and
                                // each image slot then gets its own column. IC counts across the
                                // whole config, not per section.
                                if (IC < 1) s.spItemsImageSuggestion.ColumnDefinitions.Clear();

                                s.spItemsImageSuggestion.ColumnDefinitions.Add(new ColumnDefinition());
                                s.spItemsImageSuggestion.Children.Add(item);
                                Grid.SetColumn(item, IC);
                                IC++;
                            }
                            else
                            {
                                // Inserting at the front reverses the order. Under the double
                                // flip, the first configured item and section are then drawn last,
                                // at the bottom.
                                if (App.IsReverseMode)
                                    s.spItems.Children.Insert(0, item);
                                else
                                    s.spItems.Children.Add(item);
                            }
                        }

                        sectionPositions.Add(s);
                        // Each type may appear once; a duplicate makes Add throw
                        // ArgumentException.
                        sections.Add(type, s);

                        // The header text comes from the resource key "SectionHeader" plus the
                        // type, such as SectionHeaderBestMatch.
                        s.Title = App.ResourceMan.GetString("SectionHeader" + type);

                        if (App.IsReverseMode)
                        {
                            s.grdHeader.VerticalAlignment = VerticalAlignment.Bottom;
                            s.spItemsMain.VerticalAlignment = VerticalAlignment.Bottom;
                            s.spItemsMain.Margin = new Thickness(0, 0, 0, 20);
                            s.spItemsImageSuggestion.Margin = new Thickness(0, 0, 0, 20);

                            this.spSections.Children.Insert(0, s);
                        }
                        else
                        {
                            this.spSections.Children.Add(s);
                        }


                    }
                }
            }
            lnkOptions.Content = App.ResourceMan.GetString("Options");
        }
        private void spSections_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For example, sections 300 high give SetHeight(342) after the 42 of minUiHeight is
            // added.
            double height = e.NewSize.Height;
            App.SetHeight(Convert.ToInt32(height+this.minUiHeight));
        }
        private void lnkLogo_Click(object sender, RoutedEventArgs e)
        {
            App.LinkClick("SEARCH");
        }
        private void SelectNextItem()
        {
            UnselectCurrentItem();
            // Valid indexes run from -1 (nothing, the query itself) through itemData.Count - 1
            // (items), itemData.Count (logo link) and itemData.Count + 1 (Options); with 3 items the
            // cycle is -1,0,1,2,3,4,-1.
            selectedItem++;
            if(selectedItem>itemData.Count+1)
                selectedItem=-1;
            SelectCurrentItem();
        }
        private void SelectPreviousItem()
        {
            UnselectCurrentItem();
            selectedItem--;
            if(selectedItem<-1)
                selectedItem=itemData.Count+1;
            SelectCurrentItem();
        }
        private void UnselectCurrentItem()
        {
            // The links are always reset, but an item only when the index is a valid itemData
            // index.
            if(selectedItem>-1 && selectedItem<itemData.Count)
                VisualStateManager.GoToState(itemData[selectedItem].Item, "Unselected", true);
            VisualStateManager.GoToState(this.lnkOptions, "Unfocused", true);
            VisualStateManager.GoToState(this.lnkLogo, "Unfocused", true); 
        }
       private void SelectCurrentItem()
        {
            // At -1 nothing is drawn as selected, because the query has no control here.
            if (selectedItem > -1)
            {
                if (selectedItem < itemData.Count)
                    VisualStateManager.GoToState(itemData[selectedItem].Item, "Selected", true);
                else
                {
                    if (selectedItem == itemData.Count)
                        VisualStateManager.GoToState(this.lnkLogo, "Focused", true);
                    else
                        VisualStateManager.GoToState(this.lnkOptions, "Focused", true);
                }
                
            }

        }
        private void lnkOptions_Click(object sender, RoutedEventArgs e)
        {
            App.LinkClick("OPTIONS");
        }
        private int GetNewItemPosition(string sectionType)
        {
            int sectionIndex = sections[sectionType].SectionPosition;
            int totalPosition = 0;
            for (int i = 0; i <= sectionIndex; i++)
            {
                totalPosition += sectionPositions[i].ItemCount;
            }
            return totalPosition;
        }

        private void LoadData(bool reset)
        {
            if (reset)
            {
                selectedItem = -1;
                UnselectCurrentItem();
                itemData.Clear();
                for (int i = 0; i < sectionPositions.Count; i++)
                {
                    sectionPositions[i].ItemCount = 0;
                    sectionPositions[i].Visibility = Visibility.Collapsed;
                    foreach (Item item in items)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }

                // Every image column is reset to one star; BindData then overwrites the widths of the
                // columns in use.
                if (sections.ContainsKey("ImageSuggestion") && sections["ImageSuggestion"] != null)
                    for (int i = 0; i < sections["ImageSuggestion"].maxItems; i++)
                    {
                        sections["ImageSuggestion"].spItemsImageSuggestion.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Star);
                    }

            }

            // After a reset, empty data returns before BindData, so every section stays collapsed.
            if (string.IsNullOrEmpty(App.XmlData)) return;
            StringReader stream = new StringReader(App.XmlData);
            XmlReader reader = XmlReader.Create(stream);

            string type;
            int position = -1;
            bool discardItem = false;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Item":
                            type = reader.GetAttribute("type");
                            // Unknown types, and items beyond a section's maxItems, set
                            // discardItem so their child elements are skipped. continue here
                            // resumes the reader loop, not the switch.
                            if (!sections.ContainsKey(type))
                            {
                                discardItem = true;
                                continue;
                            }
                            if (sections[type].maxItems <= sections[type].ItemCount)
                            {
                                discardItem = true;
                                continue;
                            }
                            discardItem = false;
                            ItemData item = new ItemData();
                            item.ItemType = type;
                            position = GetNewItemPosition(type);
                            // Items go in at the end of their section, keeping itemData in config
                            // order however the host interleaves types.
                            itemData.Insert(position, item);
                            sections[type].ItemCount += 1;

                            break;
                        case "Title":
                            if (discardItem) continue;
                            string highlightHl = reader.GetAttribute("hl");
                            int[] highlight = null;
                            if (highlightHl != null)
                            {
                                // For example, hl "0,8" gives {0, 8}; with no hl attribute, the
                                // highlight is null.
                                string[] strHighlight = highlightHl.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                highlight = new int[strHighlight.Length];
                                for (int i = 0; i < strHighlight.Length; i++)
                                {
                                    highlight[i] = System.Convert.ToInt32(strHighlight[i]);
                                }
                            }
                            itemData[position].TitleHighlightPos = highlight;
                            // Read moves to the text node. For an empty element it lands on the
                            // end tag, whose Value is empty.
                            reader.Read();
                            itemData[position].Title = reader.Value;
                           
                            break;
                        case "Url":
                            if (discardItem) continue;
                            reader.Read();
                            itemData[position].Url = reader.Value;
                            break;
                        case "Desc":
                            if (discardItem) continue;
                            reader.Read();
                            // Text from the last '[' onward becomes the attribution. For example,
                            // "Some text [Source]" gives "[Source]" as the attribution and "Some
                            // text " as the description.
                            int index = reader.Value.LastIndexOf('[');
                            if (index > -1)
                            {
                                itemData[position].AnswerAttribution = reader.Value.Substring(index);
                                itemData[position].AnswerDesc = reader.Value.Remove(index);                              
                            }
                            else
                            {
                                itemData[position].AnswerAttribution = "";
                                itemData[position].AnswerDesc = reader.Value;
                            }
                            break;
                        case "Image":
                            if (discardItem) continue;
                            string src = reader.GetAttribute("source");
                            // A missing height or width is stored as 0; BindData then uses a
                            // column width of 1 for image items.
                            double Height = (!string.IsNullOrEmpty(reader.GetAttribute("height"))) ? System.Convert.ToDouble(reader.GetAttribute("height")) : 0.0;
                            double Width = (!string.IsNullOrEmpty(reader.GetAttribute("width"))) ? System.Convert.ToDouble(reader.GetAttribute("width")) : 0.0;
                            string alt = reader.GetAttribute("alt");
                            itemData[position].ImageSource = (!string.IsNullOrEmpty(src)) ? src : string.Empty;
                            itemData[position].ImageAltText = (!string.IsNullOrEmpty(alt)) ? alt : string.Empty;
                            itemData[position].Height = Height;
                            itemData[position].Width = Width;

                            break;
                    }

                }
            }
            BindData();


        }

        private void BindData()
        {


            int position = 0;
            int itemPosition = -1;
            int j = 0;
            foreach (ItemData data in itemData)
            {
                if (position < sections[data.ItemType].SectionPosition)
                {
                    position = sections[data.ItemType].SectionPosition;
                    itemPosition = 0;
                    for (int i = 0; i < position; i++)
                    {
                        itemPosition += sectionPositions[i].maxItems;
                    }
                }
                else
                    itemPosition++;

                Item item = items[itemPosition];
                item.ItemType = data.ItemType;
                item.TitleHighlightPos = data.TitleHighlightPos;
                item.Title = data.Title;
                item.Url = data.Url;
                item.AnswerAttribution = data.AnswerAttribution;
                item.AnswerDesc = data.AnswerDesc;
                item.ImageSource = data.ImageSource;
                item.ImageAltText = data.ImageAltText;
                if (data.ItemType == "ImageSuggestion")
                {
                    double width = 1;
                    if(data.Height!=0 && data.Width!=0)
                        width = data.Width * 70 / data.Height;
                    sections["ImageSuggestion"].spItemsImageSuggestion.ColumnDefinitions[j].Width = new GridLength(width, GridUnitType.Star);
                    j++;
                }
                if (data.ItemType == "Answer")
                {
                    // Without a height attribute this is 0.
                    item.imgAnswerImage.MaxHeight = data.Height;
                    
                }

                data.Item = item;
                // The two-way link lets GetItemIndex find an Item's position in itemData.
                item.ItemData = data;
                VisualStateManager.GoToState(item, "Unselected", false);
                item.Visibility = Visibility.Visible;

            }
            foreach (Section s in sectionPositions)
            {
                // Only non-empty sections are shown here; empty ones keep the collapsed state set
                // by ResetUI or a reset load.
                if(s.ItemCount>0) s.Visibility = Visibility.Visible;
            }


        }
    }
}
