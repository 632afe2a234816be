/*
 * Shows the program name and a "v" version line followed by the version's date text. Clicking OK
 * sets DialogResult to true and closes the window.
 */
using System.Windows;
using SharpLib;

namespace FenteRo
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            textBlockName.Text = Program.ExeName;
            textBlockVersion.Text = string.Format("v{0} {1}", Program.Version, Program.Version.DateTimeText);
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
