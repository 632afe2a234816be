// Stand-in for Xceed.Wpf.Toolkit.DateTimePicker (the toolkit is not served here).
// A plain control: a text box that shows and edits Value as a date and time.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTimePicker()
        {
            var box = new FrameworkElementFactory(typeof(TextBox));
            // The format and the ru-RU culture are fixed here; Xceed's picker takes them from its
            // Format and CultureInfo settings and adds a calendar dropdown.
            box.SetBinding(TextBox.TextProperty, new Binding("Value")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay,
                StringFormat = "dd.MM.yyyy HH:mm:ss",
                ConverterCulture = CultureInfo.GetCultureInfo("ru-RU"),
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
            });
            Template = new ControlTemplate(typeof(DateTimePicker)) { VisualTree = box };
        }
    }
}
