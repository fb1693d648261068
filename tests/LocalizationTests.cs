/*
 * Checks the localization helpers: tokens replaced in the order given, resource text with its
 * formatted variant, and a placeholder filled though written without a type suffix.
 */
using TxLocalization;
using Xunit;

public class LocalizationTests
{
    [Fact]
    public void ReplaceFillsEachTokenInOrder()
    {
        Assert.Equal("a 1 b 2", TxLocalizationUtility.ResourceStringFormatReplace(null, "a %x b %y", "%x", 1, "%y", 2));
    }

    [Fact]
    public void TextAndFormatComeFromEmbeddedResources()
    {
        Assert.Equal("About {AddonName}", LocalizedStrings.About);
        Assert.Equal("About Sales", LocalizedStrings.AboutFormat("Sales"));
    }

    [Fact]
    public void FormatFillsPlaceholderWrittenWithoutTypeSuffix()
    {
        Assert.Equal("Installing indexes: step 3 of 10...", LocalizedStrings.InstallingIndexesFormat(3, 10));
    }
}
