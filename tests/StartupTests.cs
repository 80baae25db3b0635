extern alias BrariVo;
using System;
using System.Globalization;
using DraroRel.Util;
using Xunit;

public class StartupTests
{
    [Fact]
    public void InstallerCultureFollowsThreadAndOverride()
    {
        CheckCulture(() => CultureHelper.Instance);
    }

    [Fact]
    public void UninstallerCultureFollowsThreadAndOverride()
    {
        CheckCulture(() => BrariVo::BrariVo.Util.CultureHelper.Instance);
    }

    // The first read of Instance takes the thread's UI culture, as MainWindow's constructor does;
    // SetCulture is App.OnStartup's lc: override, and a name of three parts keeps the thread's.
    static void CheckCulture(Func<dynamic> instance)
    {
        CultureInfo.CurrentUICulture = new CultureInfo("nb-NO");
        dynamic helper = instance();
        Assert.Equal("no-nb", (string)helper.CultureObject.FullNameCode);
        Assert.Equal("no", (string)helper.CultureObject.LanguageCode);

        CultureInfo.CurrentUICulture = new CultureInfo("zh-HK");
        helper.SetCulture("zh-Hant-HK");
        Assert.Equal("zh-tw", (string)helper.CultureObject.FullNameCode);

        helper.SetCulture("fr");
        Assert.Equal("fr-fr", (string)helper.CultureObject.FullNameCode);

        // A neutral thread culture has no region part; the override still applies.
        CultureInfo.CurrentUICulture = new CultureInfo("fr");
        helper.SetCulture("de-AT");
        Assert.Equal("de-AT", (string)helper.CultureObject.FullNameCode);
        Assert.Equal("de", (string)helper.CultureObject.LanguageCode);
        Assert.Equal("at", (string)helper.CultureObject.CultureCode);
    }

    [Fact]
    public void SecondOpenRegistrationIsRefused()
    {
        Assert.True(MutexHelper.RegisterMessage(MutexHelper.Messages.Open));
        Assert.False(MutexHelper.RegisterMessage(MutexHelper.Messages.Open));
        MutexHelper.ReleaseAll();
    }
}
