using TxLocalization;
using Xunit;

public class LocalizationTests
{
    [Fact]
    public void ReplaceFillsEachTokenInOrder()
    {
        Assert.Equal("a 1 b 2", TxLocalizationUtility.ResourceStringFormatReplace(null, "a %x b %y", "%x", 1, "%y", 2));
    }
}
