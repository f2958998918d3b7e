/*
 * Holds the total degradation between two x positions with its per-source contributions, and
 * derives a distinct-source count and the remainder no contribution accounts for.
 */
namespace PelbeTor.Academy.Core;

public sealed record DegradationBudget(
    double FromX,
    double ToX,
    double TotalDegradation,
    IReadOnlyList<DegradationContribution> Contributions)
{
    public double MeasuredOrTheoreticalContributionCount =>
        Contributions.Select(static contribution => contribution.SourceId)
            .Distinct(DegradationSourceId.Comparer)
            .Count();

    /// <summary>
    /// With no contributions the sum is zero, so this equals the total.
    /// </summary>
    public double UnquantifiedAddition =>
        TotalDegradation - Contributions.Sum(static contribution => contribution.Value);
}
