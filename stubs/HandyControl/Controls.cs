// Stand-in for HandyControl (HandyControl.Controls): MessageBox.Success, BlurWindow and NumericUpDown as plain WPF.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Data;

namespace HandyControl.Controls
{
    public static class MessageBox
    {
        /// <summary>
        /// Shows a standard Windows message box with the Information icon here, unlike
        /// HandyControl's styled message box with its success icon.
        /// </summary>
        public static MessageBoxResult Success(string messageBoxText, string caption = null)
        {
            return System.Windows.MessageBox.Show(messageBoxText, caption ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// A plain Window in this stub; HandyControl's BlurWindow draws a blurred background behind its
    /// content.
    /// </summary>
    public class BlurWindow : Window
    {
    }

    /// <summary>A text box holding a number no smaller than Minimum; raises ValueChanged when the number changes.</summary>
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MinValue));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(EventHandler<FunctionEventArgs<double>>), typeof(NumericUpDown));

        public NumericUpDown()
        {
            Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public event EventHandler<FunctionEventArgs<double>> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            return Math.Max((double)value, ((NumericUpDown)d).Minimum);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            var text = ((double)e.NewValue).ToString(CultureInfo.CurrentCulture);
            if (control.Text != text)
            {
                control.Text = text;
            }
            control.RaiseEvent(new FunctionEventArgs<double>(ValueChangedEvent, control) { Info = (double)e.NewValue });
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var number))
            {
                Value = number;
            }
        }
    }
}

namespace HandyControl.Data
{
    public class FunctionEventArgs<T> : RoutedEventArgs
    {
        public FunctionEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        public T Info { get; set; }
    }
}
