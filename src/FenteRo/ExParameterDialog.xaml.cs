/*
 * Only reports which button was pressed: OK sets DialogResult to true, Cancel sets it to false,
 * and either one closes the window.
 */
using System.Windows;

namespace FenteRo
{
    /// <summary>
    /// Interaction logic for ExParameterDialog.xaml
    /// </summary>
    public partial class ExParameterDialog : Window
    {
        public ExParameterDialog()
        {
            InitializeComponent();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
