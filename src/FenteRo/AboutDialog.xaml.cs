// About window (MainWindow toolbar): program name and version from SharpLib.Program.
using System.Windows;
using SharpLib;

namespace FenteRo
{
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
