/*
 * Checks three small rules: string lookup by language with placeholder filling, version
 * comparison, and setting reads that fall back to a default when the stored value is empty.
 */
using QuariDex;
using Xunit;

public class RulesTests
{
    [Fact]
    public void StringsPickTheLanguageAndFillPlaceholders()
    {
        Assert.Equal("Retry", Strings.T("en", "styles.retry"));
        // The language match is case-sensitive, so "EN" and a null language both get the
        // default-language text.
        Assert.Equal("ลองใหม่", Strings.T("EN", "styles.retry"));
        Assert.Equal("ลองใหม่", Strings.T(null, "styles.retry"));
        // An unknown key is returned unchanged as the text.
        Assert.Equal("no.such.key", Strings.T("en", "no.such.key"));
        // Placeholders are filled by name, and one with no matching argument, here {h}, stays as
        // written.
        Assert.Equal("3 selected · 1.5 × {h} mm", Strings.T("en", "sel.count", ("n", 3), ("w", 1.5)));
        Assert.True(Strings.Has("en", "err.network"));
        Assert.False(Strings.Has("en", "err.http-500"));
    }

    [Fact]
    public void VersionsCompareByTheirFirstThreeNumbers()
    {
        Assert.Equal(0, Api.CompareVersions("1.2", "1.2.0"));
        // A part that is not a number reads as zero, a missing part reads as zero, and anything
        // past the third part is ignored.
        Assert.Equal(0, Api.CompareVersions("1.x.3", "1.0.3.9"));
        Assert.True(Api.CompareVersions(Api.Version, "0.2.1") < 0);
        Assert.True(Api.CompareVersions("2.0.0", "1.9.9") > 0);
        Assert.True(Api.CompareVersions(null, "0.0.1") < 0);
    }

    [Fact]
    public void SettingsFallBackOnAnEmptyValue()
    {
        Settings.Set("tests.value", "en");
        Assert.Equal("en", Settings.Get("tests.value", "th"));
        // An empty stored value counts as unset, so the default is returned.
        Settings.Set("tests.value", "");
        Assert.Equal("th", Settings.Get("tests.value", "th"));
    }
}
