using EasyIoTCloud.Pages;
using Xamarin.Forms;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstRunShowsLoginPage()
    {
        Phone.Launch();
        var login = Phone.Shown<LoginPage>();
        Assert.Equal("Sign Up", Phone.Ui(() => login.ToolbarItems[0].Text));
    }
}
