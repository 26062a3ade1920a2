/*
 * Builds a short status string for a module view model, choosing the layout by its ModuleType.
 * Analog modules show the formatted Sensor.Parameter1. Digital modules show one of two status
 * texts, picked by whether the sensor reads "1". Dimmers show their level when on and an off text
 * otherwise. RGB dimmers show three formatted channels under the same on/off rule. MT_GENERIC and
 * any unlisted type give an empty string.
 */
using System;
using EasyIoTCloud.ViewModel;
using Xamarin.Forms;

namespace EasyIoTCloud.CustomCells
{
    public class StatusValueConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a ModuleViewModel, or the cast throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = "";
            ModuleViewModel m = (ModuleViewModel)value;
            // The break keeps only the first Sensor.Parameter1. Description "", value "3.2" and
            // unit "V" give "3.2 V".
            if (m.ModuleType.Equals("MT_ANALOG_OUTPUT") || m.ModuleType.Equals("MT_ANALOG_INPUT"))
            {
                foreach (ParameterViewModel p in m.Parameters)
                {
                    if (p.Name.Equals("Sensor.Parameter1"))
                    {
                        s = (p.Description.Equals("") ? p.Value : p.Description + ": " + p.Value);
                        s = (p.Unit.Equals("") ? s : s + " " + p.Unit);
                        break;
                    }
                }
            }
            else if (m.ModuleType.Equals("MT_DIGITAL_OUTPUT") || m.ModuleType.Equals("MT_DIGITAL_INPUT"))
            {
                // These defaults apply when the module has no status-text settings. Because sensor
                // starts at "0", a module without Sensor.Parameter1 shows the off text.
                string value1 = "ON";
                string value2 = "OFF";
                string sensor = "0";
                foreach (ParameterViewModel p in m.Parameters)
                {
                    if (p.Name.Equals("Sensor.Parameter1"))
                    {
                        sensor = p.Value;
                    }
                    else if (p.Name.Equals("Settings.StatusText1"))
                    {
                        value1 = p.Value;
                    }
                    else if (p.Name.Equals("Settings.StatusText2"))
                    {
                        value2 = p.Value;
                    }
                }
                // Only the exact string "1" counts as on, so "1.0" or "true" shows value2.
                if (sensor.Equals("1"))
                {
                    s = value1;
                }
                else
                {
                    s = value2;
                }
            }
            else if (m.ModuleType.Equals("MT_DIMMER"))
            {
                // For dimmers, Sensor.Parameter2 is the on flag and Sensor.Parameter1 is the
                // displayed level.
                string value2 = "OFF";
                string sensor = "0";
                foreach (ParameterViewModel p in m.Parameters)
                {
                    if (p.Name.Equals("Sensor.Parameter2"))
                    {
                        sensor = p.Value;
                    }
                    else if (p.Name.Equals("Settings.StatusText2"))
                    {
                        value2 = p.Value;
                    }
                    // This check sits outside the else-if chain, so every parameter is tested for
                    // it. A later duplicate overwrites an earlier one.
                    if (p.Name.Equals("Sensor.Parameter1"))
                    {
                        s = (p.Description.Equals("") ? p.Value : p.Description + ": " + p.Value);
                        s = (p.Unit.Equals("") ? s : s + " " + p.Unit);
                    }
                }
                // When the dimmer is off, the off text replaces the level that was just built.
                if (!sensor.Equals("1"))
                {
                    s = value2;
                }
            }
            else if (m.ModuleType.Equals("MT_RGB_DIMMER"))
            {
                // For RGB dimmers, Sensor.Parameter4 is the on flag and Sensor.Parameter1 to
                // Parameter3 are the three channels.
                string value2 = "OFF";
                string sensor = "0";
                string r = "", g = "", b = "";
                foreach (ParameterViewModel p in m.Parameters)
                {
                    if (p.Name.Equals("Sensor.Parameter4"))
                    {
                        sensor = p.Value;
                    }
                    else if (p.Name.Equals("Settings.StatusText2"))
                    {
                        value2 = p.Value;
                    }
                    if (p.Name.Equals("Sensor.Parameter1"))
                    {
                        r = (p.Description.Equals("") ? p.Value : p.Description + ": " + p.Value);
                        r = (p.Unit.Equals("") ? r : r + " " + p.Unit);
                    }
                    if (p.Name.Equals("Sensor.Parameter2"))
                    {
                        g = (p.Description.Equals("") ? p.Value : p.Description + ": " + p.Value);
                        g = (p.Unit.Equals("") ? g : g + " " + p.Unit);
                    }
                    if (p.Name.Equals("Sensor.Parameter3"))
                    {
                        b = (p.Description.Equals("") ? p.Value : p.Description + ": " + p.Value);
                        b = (p.Unit.Equals("") ? b : b + " " + p.Unit);
                    }

                }
                // Channels "255", "128" and "0" with no descriptions or units give "255 128 0". A
                // missing channel stays "", which leaves a doubled space.
                s = r + " " + g + " " + b;
                if (!sensor.Equals("1"))
                {
                    s = value2;
                }
            }
            else if (m.ModuleType.Equals("MT_GENERIC"))
            {
                // This gives the same empty result as an unmatched module type.
                s = "";
            }
            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
