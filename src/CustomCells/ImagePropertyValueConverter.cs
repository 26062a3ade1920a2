/*
 * Binding converter that looks up the parameter whose Name matches the converter parameter and
 * returns its value with a time-based query suffix. ConvertBack returns null.
 */
using System;
using System.Globalization;
using EasyIoTCloud.ViewModel;
using Xamarin.Forms;

namespace EasyIoTCloud.CustomCells
{
    public class ImagePropertyValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = "";

            // If several parameters share the name, the last one wins. If none match, the result
            // starts with an empty string.
            foreach (var para in ((ModuleViewModel)value).Parameters)
            {
                if (para.Name.Equals(parameter))
                {
                    result = para.Value;
                }
            }

            // DateTime.Now.Ticks makes every conversion produce a different string, for example
            // "cam.jpg?638..." then "cam.jpg?639...", so repeated bindings never yield the same
            // value.
            return result + "?" + DateTime.Now.Ticks;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
