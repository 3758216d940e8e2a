/*
 * One-way WPF binding converter that calls a public parameterless method, named by the converter
 * parameter, on the bound value's runtime type and returns its result; e.g. the parameter ToString
 * yields value.ToString(). A null value, a non-string parameter or no matching method gives null,
 * and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Flight.FutureTrader.CapturePackage
{
    public sealed class JsonValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            string name = parameter as string;
            if (value == null || name == null)
            {
                return (null);
            }

            MethodInfo methodInfo
            = value.GetType().GetMethod(name, Type.EmptyTypes);
            if (methodInfo == null)
            {
                return (null);
            }

            return (methodInfo.Invoke(value, null));
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException(
                this.GetType().Name + " can only be used for one way conversion.");
        }

    }
}
