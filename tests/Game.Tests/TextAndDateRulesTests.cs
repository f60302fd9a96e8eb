using System;
using Xunit;

public class TextAndDateRulesTests
{
    // A room comment's search text turns half-width kana full width, wo among them; the other way,
    // no katakana is lost and the long vowel mark turns too.
    [Fact]
    public void KatakanaChangeWidthWithNoneLost()
    {
        Assert.Equal("ヲタク", JrUtility.convertTextForSearch("ｦﾀｸ"));
        Assert.Equal("ｦｶｹｰヰ", StringWidthConverter.ConvertToHalfWidth("ヲヵヶーヰ"));
    }

    // With border hour 4 the date changes at 04:00: from before it, at 04:00 of the same day or
    // any later day; from after it, at 04:00 of the next day or any day after that.
    [Theory]
    [InlineData("2026-01-05 02:00", "2026-01-05 03:00", false)]
    [InlineData("2026-01-05 02:00", "2026-01-07 03:00", true)]
    [InlineData("2026-01-05 05:00", "2026-01-06 03:00", false)]
    [InlineData("2026-01-05 05:00", "2026-01-07 03:00", true)]
    public void DateChangesOnceABorderHourIsPassed(string baseDate, string compareDate, bool changed)
    {
        Assert.Equal(changed, Utility.isChangeDate(DateTime.Parse(baseDate), DateTime.Parse(compareDate), 4));
    }
}
