using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class UtilsTests : GameTest
{
    [Fact]
    public void PricesAreAbbreviatedToOneDecimalFromAThousand()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal("999", StringUtils.GetConvertedPriceString(999));
        Assert.Equal("1K", StringUtils.GetConvertedPriceString(1000));
        Assert.Equal("2.5M", StringUtils.GetConvertedPriceString(2500000));
        Assert.Equal("1.5B", StringUtils.GetConvertedPriceString(1500000000));
    }

    [Fact]
    public void TimesShowMinutesAndSecondsOrTheTwoLargestUnits()
    {
        Assert.Equal("2:05", StringUtils.GetTimeIntervalRepresentation(125.5f));
        Assert.Equal("62:05", StringUtils.GetTimeIntervalRepresentation(3725f));
        Assert.Equal("1d 3h", StringUtils.GetTimeIntervalRepresentation(new TimeSpan(1, 3, 20, 0)));
        Assert.Equal("1d ", StringUtils.GetTimeIntervalRepresentation(new TimeSpan(1, 0, 20, 0)));
        Assert.Equal("2h 30m", StringUtils.GetTimeIntervalRepresentation(new TimeSpan(0, 2, 30, 15)));
        Assert.Equal("3m 7s", StringUtils.GetTimeIntervalRepresentation(new TimeSpan(0, 0, 3, 7)));
        Assert.Equal("0s", StringUtils.GetTimeIntervalRepresentation(TimeSpan.Zero));
    }

    [Fact]
    public void AWeightedPickFollowsTheWeightsAndNeverTakesAZeroWeight()
    {
        var weights = new Dictionary<string, int> { { "never", 0 }, { "one", 1 }, { "three", 3 } };
        List<string> picks = Enumerable.Range(0, 4000).Select(i => RandomUtils.GetRandomElementWeighted(weights)).ToList();
        Assert.DoesNotContain("never", picks);
        Assert.InRange(picks.Count(p => p == "one"), 900, 1100);
        Assert.Null(RandomUtils.GetRandomElementWeighted(new Dictionary<string, int>()));
    }

    [Fact]
    public void GaussianSamplesHaveTheGivenMeanAndSpread()
    {
        List<double> samples = Enumerable.Range(0, 4000).Select(i => (double)RandomUtils.Gaussian(10, 2)).ToList();
        double mean = samples.Average();
        Assert.InRange(mean, 9.9, 10.1);
        Assert.InRange(Math.Sqrt(samples.Average(s => (s - mean) * (s - mean))), 1.9, 2.1);
    }

    [Fact]
    public void MissingValuesGiveTheDefaultAndClearingEverythingIsSaved()
    {
        PersistentDataManager data = PersistentDataManager.Instance;
        data.SetValue("coins", 5);
        Assert.Equal(5, data.GetValueWithDefault("coins", 9));
        Assert.Equal(9, data.GetValueWithDefault("gems", 9));
        Assert.True(data.ContainsKey("coins"));
        Assert.False(data.ContainsKey("gems"));
        Engine.RunSeconds(1.1f);

        data.ClearAllValues();
        Assert.False(data.ContainsKey("coins"));
        Restart();
        Assert.False(PersistentDataManager.Instance.ContainsKey("coins"));
    }
}
