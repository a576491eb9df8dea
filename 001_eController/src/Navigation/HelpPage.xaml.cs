/*
 * Fills the help page's rich text box with RTF text embedded in the assembly when the page loads,
 * then makes the box read-only.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace eController.Navigation
{
    /// <summary>
    /// Interaction logic for HelpPage.xaml
    /// </summary>
    public partial class HelpPage : Page
    {
        public HelpPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var assembly = Assembly.GetExecutingAssembly();

            Stream stream = assembly.GetManifestResourceStream("eController.Resources.File.Help.rtf");

            // Selecting everything first makes Load replace the whole document instead of
            // inserting at the caret.
            HelpBox.SelectAll();
            HelpBox.Selection.Load(stream, System.Windows.DataFormats.Rtf);
            HelpBox.IsReadOnly = true;
        }
    }
}
