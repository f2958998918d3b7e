namespace PelbeTor.Academy.Core;

/// <summary>One quantified source of degradation inside a <see cref="DegradationBudget"/>.</summary>
public sealed record DegradationContribution(
    DegradationSourceId SourceId,
    double Value);

/// <summary>The id text of a degradation source; ids are compared ordinally.</summary>
public sealed record DegradationSourceId(string Value)
{
    public static readonly IEqualityComparer<DegradationSourceId> Comparer = EqualityComparer<DegradationSourceId>.Default;
}
