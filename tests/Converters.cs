// The rules by which a cell turns a module's parameters into its status text, icon and lines.
using System.Globalization;
using System.Linq;
using EasyIoTCloud.CustomCells;
using EasyIoTCloud.ViewModel;
using Xunit;

/// <summary>
/// Each test builds a ModuleViewModel with no server or page behind it and calls a converter's
/// Convert directly, with null target type and culture, and the parameter's name as the converter
/// parameter where one is needed.
/// </summary>
public class Converters
{
    // Parameters as "Name=Value" or "Name=Value|Description|Unit", separated by commas.
    static ModuleViewModel Module(string type, string parameters)
    {
        var module = new ModuleViewModel { ModuleType = type };
        // Splitting on both '=' and '|' turns "Sensor.Parameter1=60|Level|%" into
        // Sensor.Parameter1, 60, Level and %, while "Sensor.Parameter2=0" gives only two fields,
        // so its Description and Unit become empty; values therefore cannot hold a comma, '=' or
        // '|'.
        foreach (var fields in parameters.Split(',').Select(p => p.Split('=', '|')))
            module.Parameters.Add(new ParameterViewModel
            {
                Name = fields[0], Value = fields[1], Description = fields.ElementAtOrDefault(2) ?? "", Unit = fields.ElementAtOrDefault(3) ?? ""
            });
        return module;
    }

    /// <summary>
    /// A dimmer at level 60 with Parameter2 at 0 shows "OFF", so its status comes from the on/off
    /// parameter and not the level; a digital output at 0 and an RGB dimmer with Parameter4 at 0
    /// show their Settings.StatusText2 text, and an analog input shows its raw value.
    /// </summary>
    [Theory]
    [InlineData("MT_DIGITAL_OUTPUT", "Sensor.Parameter1=0,Settings.StatusText2=Closed", "Closed")]
    [InlineData("MT_DIMMER", "Sensor.Parameter1=60|Level|%,Sensor.Parameter2=0", "OFF")]
    [InlineData("MT_RGB_DIMMER", "Sensor.Parameter1=1,Sensor.Parameter2=2,Sensor.Parameter3=3,Sensor.Parameter4=0,Settings.StatusText2=Dark", "Dark")]
    [InlineData("MT_ANALOG_INPUT", "Sensor.Parameter1=5", "5")]
    public void StatusTextFollowsTheModuleType(string type, string parameters, string expected) =>
        Assert.Equal(expected, new StatusValueConverter().Convert(Module(type, parameters), null, null, null));

    /// <summary>
    /// The expected icon is the module's base picture URL plus a file name: a digital output at 0
    /// gives do_2.png, a digital input at 1 gives di_1.png, and an analog output takes the file
    /// named in Settings.Icon1.
    /// </summary>
    [Theory]
    [InlineData("MT_DIGITAL_OUTPUT", "Sensor.Parameter1=0", "do_2.png")]
    [InlineData("MT_DIGITAL_INPUT", "Sensor.Parameter1=1", "di_1.png")]
    [InlineData("MT_ANALOG_OUTPUT", "Settings.Icon1=valve.png", "valve.png")]
    [InlineData("MT_ANALOG_INPUT", "Sensor.Parameter1=5", "ai.png")]
    [InlineData("MT_DIMMER", "Sensor.Parameter1=5", "dimmer.png")]
    [InlineData("MT_RGB_DIMMER", "Sensor.Parameter1=5", "dimmer.png")]
    [InlineData("MT_IMAGE", "Sensor.Parameter1=5", "camera.png")]
    [InlineData("MT_GENERIC", "Sensor.Parameter1=5", "generic.png")]
    public void IconFollowsTheModuleTypeAndValue(string type, string parameters, string icon)
    {
        var module = Module(type, parameters);
        Assert.Equal(module.GetBasePicUrl() + icon, new ImageValueConverter().Convert(module, null, null, null));
    }

    [Fact]
    public void SliderValueIsReadWithADotInAnyLocale()
    {
        var culture = CultureInfo.CurrentCulture;
        // German writes decimals with a comma, so this checks that "25.5" is still read as 25.5;
        // the finally puts the previous culture back even when the assertion throws, so later
        // tests are not read in German.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(25.5, new DoublePropertyValueConverter().Convert(
                Module("MT_ANALOG_OUTPUT", "Sensor.Parameter1=25.5"), null, "Sensor.Parameter1", null));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// Sensor.Parameter2 has an empty description, so its line uses the parameter's name, giving
    /// "Sensor.Parameter2: 7".
    /// </summary>
    [Fact]
    public void ExtraLineFallsBackToTheParameterName() =>
        Assert.Equal("Sensor.Parameter2: 7", new PropertyValueConverter().Convert(
            Module("MT_GENERIC", "Sensor.Parameter1=1,Sensor.Parameter2=7"), null, "Sensor.Parameter2", null));
}
