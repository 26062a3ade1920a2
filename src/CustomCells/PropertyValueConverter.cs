/*
 * Formats one parameter of a module view model as a label line, for use in one-way bindings. The
 * parameter's name must equal the binding's converter parameter.
 */
using System;
using Xamarin.Forms;
using System.Globalization;
using EasyIoTCloud.ViewModel;

namespace EasyIoTCloud.CustomCells
{
    public class PropertyValueConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            
            // The bound value must be a ModuleViewModel, or the cast throws. The first parameter
            // whose name matches wins.
            foreach (ParameterViewModel p in ((ModuleViewModel)value).Parameters)
            {
                if (p.Name.Equals(parameter))
                {
                    // Description "Temp", value "21" and unit "C" give "Temp: 21 C". An empty
                    // description falls back to the name, and an empty unit adds no trailing
                    // space.
                    return (p.Description.Equals("") ? p.Name : p.Description) + ": " + p.Value + (p.Unit.Equals("") ? "" : " " + p.Unit);
                }
            }
            // No matching name yields null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
