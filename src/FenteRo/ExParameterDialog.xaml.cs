// Parameter dialog of the Event page (PageEvent.DoReport by id): ParameterDialog plus filter type and event list.
using System.Windows;

namespace FenteRo
{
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
