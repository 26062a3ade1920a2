/*
 * One-way binding converter that turns a ModuleViewModel into an image URL by joining
 * GetBasePicUrl with an icon file name chosen from the module's ModuleType. Digital input and
 * output modules pick between two icons based on their Sensor.Parameter1 state. Every other type,
 * including unrecognized ones, uses a fixed default icon that a Settings.Icon1 parameter can
 * replace. ConvertBack throws, so the binding cannot write back.
 */
using System;
using System.Globalization;
using EasyIoTCloud.ViewModel;
using Xamarin.Forms;

namespace EasyIoTCloud.CustomCells
{
    public class ImageValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = "";

            // The bound value must be a ModuleViewModel, otherwise the cast throws. A null value
            // passes the cast but fails at the ModuleType access below.
            var module = (ModuleViewModel)value;

            // The type comparison is an exact, case-sensitive string match. Any type not listed in
            // these branches falls through to the generic icon at the end.
            if(module.ModuleType.Equals("MT_DIGITAL_INPUT"))
            {
                var iconName1 = "di_1.png";
                var iconName2 = "di_2.png";
                // Defaulting to "0" means a module with no Sensor.Parameter1 shows the second
                // icon.
                var paraValue = "0";

                // A single pass collects the state and both icon overrides. If a name repeats, its
                // last value wins.
                foreach (var para in module.Parameters)
                {
                    if (para.Name.Equals("Sensor.Parameter1"))
                    {
                        paraValue = para.Value;
                    }
                    else if (para.Name.Equals("Settings.Icon1"))
                    {
                        iconName1 = para.Value;
                    }
                    else if (para.Name.Equals("Settings.Icon2"))
                    {
                        iconName2 = para.Value;
                    }
                }

                // Only the exact string "1" selects the first icon. For example "1" gives base +
                // "di_1.png", while "0", "true" or " 1" all give base + "di_2.png".
                if (paraValue.Equals("1"))
                {
                    result = module.GetBasePicUrl() + iconName1;
                }
                else
                {
                    result = module.GetBasePicUrl() + iconName2;
                }
            }
            else if (module.ModuleType.Equals("MT_DIGITAL_OUTPUT"))
            {
                // Same state-driven choice as the digital input branch, only with output icon
                // defaults.
                var iconName1 = "do_1.png";
                var iconName2 = "do_2.png";
                var paraValue = "0";

                foreach (var para in module.Parameters)
                {
                    if (para.Name.Equals("Sensor.Parameter1"))
                    {
                        paraValue = para.Value;
                    }
                    else if (para.Name.Equals("Settings.Icon1"))
                    {
                        iconName1 = para.Value;
                    }
                    else if (para.Name.Equals("Settings.Icon2"))
                    {
                        iconName2 = para.Value;
                    }
                }

                if (paraValue.Equals("1"))
                {
                    result = module.GetBasePicUrl() + iconName1;
                }
                else
                {
                    result = module.GetBasePicUrl() + iconName2;
                }
            }
            else if (module.ModuleType.Equals("MT_ANALOG_OUTPUT"))
            {
                // The default URL is set first, so it survives when no Settings.Icon1 exists. For
                // example, Icon1 = "pump.png" produces base + "pump.png".
                result = module.GetBasePicUrl() + "ao.png";
                foreach (var para in module.Parameters)
                {
                    if (para.Name.Equals("Settings.Icon1"))
                    {
                        result = module.GetBasePicUrl() + para.Value;
                    }
                }
            }
            else if (module.ModuleType.Equals("MT_ANALOG_INPUT"))
            {
                result = module.GetBasePicUrl() + "ai.png";
                foreach (var para in module.Parameters)
                {
                    if (para.Name.Equals("Settings.Icon1"))
                    {
                        result = module.GetBasePicUrl() + para.Value;
                    }
                }
            }
            else if (module.ModuleType.Equals("MT_DIMMER"))
            {
                result = module.GetBasePicUrl() + "dimmer.png";
                foreach (var para in module.Parameters)
                {
                    if (para.Name.Equals("Settings.Icon1"))
                    {
                        result = module.GetBasePicUrl() + para.Value;
                    }
                }
            }
            else if (module.ModuleType.Equals("MT_RGB_DIMMER"))
            {
                // RGB dimmers share the plain dimmer's default icon.
                result = module.GetBasePicUrl() + "dimmer.png";
                foreach (var para in module.Parameters)
                {
                    if (para.Name.Equals("Settings.Icon1"))
                    {
                        result = module.GetBasePicUrl() + para.Value;
                    }
                }
            }
            else if (module.ModuleType.Equals("MT_IMAGE"))
            {
                result = module.GetBasePicUrl() + "camera.png";
                foreach (var para in module.Parameters)
                {
                    if (para.Name.Equals("Settings.Icon1"))
                    {
                        result = module.GetBasePicUrl() + para.Value;
                    }
                }
            }
            else
            {
                // The catch-all branch for every unrecognized ModuleType. It still honours a
                // Settings.Icon1 override.
                result = module.GetBasePicUrl() + "generic.png";
                foreach (var para in module.Parameters)
                {
                    if (para.Name.Equals("Settings.Icon1"))
                    {
                        result = module.GetBasePicUrl() + para.Value;
                    }
                }
            }

            // Unlike ImagePropertyValueConverter, no query suffix is added, so the same module
            // state always yields the same string.
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter is one-way, so a TwoWay binding that tries to write back gets
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
