// Stand-in for the Extended WPF Toolkit's ColorPicker (not served here): a ComboBox of the named
// colours, each shown in its colour; a colour that has no name is added under its hex value.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// This derives from ComboBox, unlike the toolkit's ColorPicker, which is a Control with a
    /// drop-down palette. So ComboBox members such as Items and SelectedItem are exposed here.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged;

        public ColorPicker()
        {
            foreach (PropertyInfo named in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                Items.Add(Swatch((Color)named.GetValue(null), named.Name));
            }
        }

        private static ComboBoxItem Swatch(Color color, string name)
        {
            return new ComboBoxItem { Content = name, Tag = color, Background = new SolidColorBrush(color) };
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is ComboBoxItem item)
            {
                SetCurrentValue(SelectedColorProperty, (Color)item.Tag);
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            Color? color = (Color?)e.NewValue;
            if (color.HasValue)
            {
                ComboBoxItem item = picker.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (Color)i.Tag == color.Value);
                if (item == null)
                {
                    item = Swatch(color.Value, color.Value.ToString());
                    picker.Items.Add(item);
                }
                picker.SelectedItem = item;
            }
            // The bound source holds the new colour before the handlers read it.
            picker.GetBindingExpression(SelectedColorProperty)?.UpdateSource();
            picker.SelectedColorChanged?.Invoke(picker, new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, color));
        }
    }
}
