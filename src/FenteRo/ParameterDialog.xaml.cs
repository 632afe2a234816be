/*
 * Modal parameter window whose OK and Cancel buttons set DialogResult to true or false, so the
 * caller's ShowDialog tells which button was pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenteRo
{
    /// <summary>
    /// Interaction logic for ParameterDialog.xaml
    /// </summary>
    public partial class ParameterDialog : Window
    {
        public ParameterDialog()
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
