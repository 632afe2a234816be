/*
 * Edits a skin index and two flags. The constructor copies the passed values into the public
 * fields and the controls. OK writes the controls back into the fields. Cancel leaves the fields
 * at the constructor values, so the caller can read them after either button.
 */
namespace FenteRo {
    
    
    public partial class SettingsDialog : System.Windows.Window {
        
        public int _skin;
        
        public bool _showNumber;
        
        public bool _headerOnFirstPage;

        public SettingsDialog(int skin, bool showNumber, bool headerOnFirstPage)
        {
            InitializeComponent();
            _skin = skin;
            _showNumber = showNumber;
            _headerOnFirstPage = headerOnFirstPage;
            comboBoxSkin.SelectedIndex = _skin;
            checkBoxShowNumber.IsChecked = _showNumber;
            checkBoxHeaderOnFirstPage.IsChecked = _headerOnFirstPage;
        }

        private void buttonOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
            _skin = comboBoxSkin.SelectedIndex;
            // These casts throw when a check box is indeterminate, because IsChecked is then null.
            _showNumber = (bool)checkBoxShowNumber.IsChecked;
            _headerOnFirstPage = (bool)checkBoxHeaderOnFirstPage.IsChecked;
            Close();
        }

        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
