/*
 * Holds a section header: the Title setter only writes its TextBlock, and the public fields carry
 * no logic here.
 */
using System.Windows.Controls;

namespace AAB
{
    public partial class Section : UserControl
    {
        public int SectionPosition;
        public string SectionType;
        public int maxItems;
        public int ItemCount;

        public Section()
        {
            InitializeComponent();
        }
        public string Title
        {
            set { txtTitle.Text = value; }
        }
    }
}
