// Stand-in for the Extended WPF Toolkit's IntegerUpDown (not served here): a TextBox that holds a
// whole number; typing edits it and the Up and Down keys step it by one.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Minimum and Maximum are plain properties here, unlike the toolkit's dependency
        /// properties, so they cannot be bound or styled. Only typed or stepped values are clamped.
        /// </summary>
        public int? Minimum { get; set; }

        public int? Maximum { get; set; }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IntegerUpDown upDown = (IntegerUpDown)d;
            string text = e.NewValue?.ToString() ?? "";
            if (upDown.Text != text)
            {
                upDown.Text = text;
            }
            // The bound source holds the new value before the handlers read it.
            upDown.GetBindingExpression(ValueProperty)?.UpdateSource();
            upDown.ValueChanged?.Invoke(upDown, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue));
        }

        private void Step(int typed)
        {
            if (Minimum.HasValue && typed < Minimum.Value)
            {
                typed = Minimum.Value;
            }
            if (Maximum.HasValue && typed > Maximum.Value)
            {
                typed = Maximum.Value;
            }
            SetCurrentValue(ValueProperty, typed);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (int.TryParse(Text, out int typed) && typed != Value)
            {
                Step(typed);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Step((Value ?? 0) + (e.Key == Key.Up ? 1 : -1));
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
