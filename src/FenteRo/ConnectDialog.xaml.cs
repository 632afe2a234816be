/*
 * Collects connection details for a caller that shows the dialog and then reads the results. Host,
 * port and user live in ConnectViewModel, which is set as the DataContext. Each of its setters
 * raises a change notice named after its property. The password is read straight from the
 * PasswordBox control through GetPassword. OK sets DialogResult to true and Cancel sets it to
 * false, and both close the window.
 */
using System.Windows;
using SharpUtils;

namespace FenteRo
{
    public class ConnectViewModel : ViewModelBase
    {
        private string _host;
        private int _port;
        private string _user;

        public string Host
        {
            get { return _host; }
            set
            {
                _host = value;
                OnPropertyChanged("Host");
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }

        public string User
        {
            get { return _user; }
            set
            {
                _user = value;
                OnPropertyChanged("User");
            }
        }
    }

    /// <summary>
    /// Interaction logic for ConnectDialog.xaml
    /// </summary>
    public partial class ConnectDialog : Window
    {
        public ConnectViewModel _view;

        public ConnectDialog()
        {
            InitializeComponent();
            _view = new ConnectViewModel();
            // Assigning the DataContext after the view model exists lets the XAML bindings resolve
            // Host, Port and User against _view.
            DataContext = _view;
        }

        public string GetPassword()
        {
            return passwordBox.Password;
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
