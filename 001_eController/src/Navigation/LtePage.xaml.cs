using System.Windows;
using System.Windows.Controls;

namespace eController.Navigation
{
    /// <summary>
    /// Interaction logic for LtePage.xaml
    /// </summary>
    public partial class LtePage : Page
    {
        public LtePage()
        {
            // Builds the page from its markup, which holds only an empty grid.
            InitializeComponent();
        }
    }
}
