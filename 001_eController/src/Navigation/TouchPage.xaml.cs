using System.Windows.Controls;

namespace eController.Navigation
{
    /// <summary>
    /// TouchPage.xaml 的互動邏輯
    /// </summary>
    public partial class TouchPage : Page
    {
        /// <summary>
        /// 構造函數
        /// </summary>
        public TouchPage()
        {
            // This page only loads its empty XAML layout.
            this.InitializeComponent();
        }
    }
}
