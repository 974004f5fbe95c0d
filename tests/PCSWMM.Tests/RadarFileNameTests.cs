/*
 * Checks that DateTimeFormatParser takes each field from the positions its pattern gives, and that
 * text too short or out of range returns false rather than throwing.
 */
using System;
using Xunit;

public class RadarFileNameTests
{
    [Fact]
    public void DateIsReadAtThePatternsPositions()
    {
        var parser = new DateTimeFormatParser("radar_yyyyMMdd_HHmm.bin");
        Assert.True(parser.IsValid);
        Assert.True(parser.TryParse("radar_20240917_0835.bin", out DateTime when));
        Assert.Equal(new DateTime(2024, 9, 17, 8, 35, 0), when);
    }

    [Fact]
    public void ShortOrBadTextIsRefusedWithoutThrowing()
    {
        var parser = new DateTimeFormatParser("yyyyMMddHH");
        Assert.False(parser.TryParse("2024091", out _));
        Assert.False(parser.TryParse("2024139901", out _));
        Assert.False(new DateTimeFormatParser("HHmm").IsValid);
    }
}
