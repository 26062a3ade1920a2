/*
 * Turns a module view model into a double for binding by reading the parameter whose Name equals
 * the converter parameter. ConvertBack returns null.
 */
using System;
using System.Globalization;
using EasyIoTCloud.ViewModel;
using Xamarin.Forms;

namespace EasyIoTCloud.CustomCells
{
    public class DoublePropertyValueConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = 0.0;
            foreach (ParameterViewModel param in ((ModuleViewModel)value).Parameters)
            {
                if (param.Name.Equals(parameter))
                {
                    // Parsing uses the invariant culture, so "1,234.5" reads as 1234.5 on any
                    // device locale. A failed parse leaves val at 0, and a module with no matching
                    // name also returns 0.0.
                    double.TryParse(param.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val);
                    break;
                }
            }
            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
