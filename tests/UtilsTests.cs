/*
 * Samples a weighted pick 4000 times to check that zero weights are never chosen, that frequencies
 * follow the weights, and that an empty dictionary gives null.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class UtilsTests : GameTest
{
    [Fact]
    public void AWeightedPickFollowsTheWeightsAndNeverTakesAZeroWeight()
    {
        var weights = new Dictionary<string, int> { { "never", 0 }, { "one", 1 }, { "also never", 0 }, { "three", 3 } };
        List<string> picks = Enumerable.Range(0, 4000).Select(i => RandomUtils.GetRandomElementWeighted(weights)).ToList();
        Assert.DoesNotContain("never", picks);
        Assert.DoesNotContain("also never", picks);
        // Weight 1 out of a total of 4 expects about 1000 of the 4000 picks, and the band allows
        // for random spread.
        Assert.InRange(picks.Count(p => p == "one"), 900, 1100);
        Assert.Null(RandomUtils.GetRandomElementWeighted(new Dictionary<string, int>()));
    }
}
