using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EasyPay.Model
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Null shows the element. Any other value must be a bool, or the unboxing cast throws
        /// InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //取到传过来的value是否是空的
            if (value == null)
            {
                //要是空的，改成visible
                return Visibility.Visible;
            }
            //要是不是空的，判断value是否是True或者False
            if ((bool)value == true)
            {
                //如果是True就改为可见
                return Visibility.Visible;
            }
            else
            {
                //如果是false，就改成折叠
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// One-way only: a binding that writes back from the target fails here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
