/*
 * Checks the lookup order of Strings.Get: the language's overlay, then English data, then the key
 * itself.
 */
using BlueZip.App.Localization;
using Xunit;

namespace BlueZip.Tests;

public class StringsTests
{
    [Fact]
    public void An_overlay_hit_wins()
        => Assert.Equal("취소", Strings.Get("ko", "Common.Cancel"));

    [Fact]
    public void A_key_missing_in_the_overlay_falls_back_to_English()
        => Assert.Equal(LanguageData.En["Progress.Preparing"], Strings.Get("ar", "Progress.Preparing"));

    [Fact]
    public void A_key_missing_everywhere_comes_back_as_itself()
        => Assert.Equal("No.Such.Key", Strings.Get("de", "No.Such.Key"));
}
