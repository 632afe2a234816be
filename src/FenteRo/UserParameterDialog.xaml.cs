/*
 * Carries no state of its own: OK sets DialogResult to true, Cancel sets it to false, and either
 * one closes the window.
 */
namespace FenteRo {
    
    
    public partial class UserParameterDialog : System.Windows.Window {
        
        public UserParameterDialog()
        {
            InitializeComponent();
        }

        private void buttonOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
