/*
 * Checks that DegradationBudget counts a repeated source id once and that UnquantifiedAddition can
 * be negative. With two distinct sources, 3 and 4, the addition is 3 rather than -2.
 */
using PelbeTor.Academy.Core;

namespace PelbeTor.Academy.Tests;

public sealed class DegradationBudgetTests
{
    [Fact]
    public void RepeatedSourceCountsOnceAndTheAdditionMayBeNegative()
    {
        var budget = new DegradationBudget(0, 1, 10,
            [new(new("noise"), 3), new(new("noise"), 4), new(new("eddy-currents"), 5)]);
        Assert.Equal(2, budget.MeasuredOrTheoreticalContributionCount);
        Assert.Equal(-2, budget.UnquantifiedAddition, 12);
        Assert.Equal(3, new DegradationBudget(0, 1, 10, [new(new("noise"), 3), new(new("gradient"), 4)]).UnquantifiedAddition, 12);
    }
}
