/*
 * Prompts for one line of text, optionally with a labelled checkbox. The constructor fills the
 * caption, message and default text and stores the checkbox label; Window_Loaded shows the
 * checkbox only when that label is non-empty. On OK the text and checkbox state are copied into
 * public fields for the caller to read after ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace FenteRo
{
    /// <summary>
    /// Interaction logic for PromptDialog.xaml
    /// </summary>
    public partial class PromptDialog : Window
    {
        public String resultText;
        public Boolean resultFlag;
        
        /// <summary>
        /// An empty label means no checkbox. Starting at "" keeps IsShowFlag from reading a null
        /// string when the parameterless constructor is used.
        /// </summary>
        public string flagName = "";

        private Boolean IsShowFlag
        {
            get
            {
                return flagName.Length > 0;
            }
        }

        private string FlagName
        {
            get
            {
                return flagName;
            }
        }
        
        public PromptDialog()
        {
            InitializeComponent();
        }

        public PromptDialog(string caption, string message, string defaultValue = "", string flName = "")
        {
            InitializeComponent();

            this.Title = caption;
            this.label.Content = message;
            this.textBox.Text = defaultValue;

            // Only stored here; the checkbox is updated in Window_Loaded.
            flagName = flName;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // Results are filled only on OK; after Cancel both fields keep their defaults.
            resultText = textBox.Text;
            resultFlag = checkBox.IsChecked.Value;
            this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            checkBox.Content = FlagName;
            // Hidden rather than Collapsed, so the checkbox keeps its space in the layout.
            checkBox.Visibility = IsShowFlag ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Maps true to Visible and anything else, including null or non-bool values, to Collapsed.
        /// </summary>
        public class BooleanToVisibilityConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is bool)
                {
                    return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
                }

                return Visibility.Collapsed;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // ConvertBack throws, so this converter works only in one-way bindings.
                throw new NotSupportedException();
            }

        }

    }
}
