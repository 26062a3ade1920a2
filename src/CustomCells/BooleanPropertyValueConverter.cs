/*
 * Turns a module view model into a bool for binding by finding the parameter whose Name equals the
 * converter parameter and checking whether its Value is "1". ConvertBack returns null.
 */
using System;
using System.Globalization;
using EasyIoTCloud.ViewModel;
using Xamarin.Forms;

namespace EasyIoTCloud.CustomCells
{
    public class BooleanPropertyValueConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool val = false;
            foreach (ParameterViewModel param in ((ModuleViewModel)value).Parameters)
            {
                // The first parameter with a matching name decides the result: "1" gives true, and
                // any other value gives false. A module with no match also gives false.
                if (param.Name.Equals(parameter))
                {
                    if (param.Value.Equals("1"))
                    {
                        val = true;
                        break;
                    }
                    else
                    {
                        break;
                    }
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
