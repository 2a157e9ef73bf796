/*
 * Groups one item's values as public mutable fields (strings, an int array, two doubles and an
 * Item reference), with no methods or validation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AAB {
    public class ItemData {

        public string ItemType;
        /// <summary>
        /// Nothing here initializes the fields, so this array, every string and Item stay null, and
        /// Height and Width stay zero, until a caller assigns them.
        /// </summary>
        public int[] TitleHighlightPos;
        public string Title;
        public string Url;
        public string AnswerAttribution;
        public string AnswerDesc;
        public string ImageSource;
        public string ImageAltText;
        public double Height;
        public double Width;
        public Item Item;
    }
}
