/*
 * Holds one conditioning analysis outcome: singular values and their relative sizes, rank and
 * unresolved counts, condition number, candidate curves with difference metrics, plus the
 * parameters and assumptions used.
 */
namespace PelbeTor.Academy.Core;

public sealed record IltConditioningResult(
    IltConditioningParameters Parameters,
    IReadOnlyList<double> SingularValues,
    IReadOnlyList<double> RelativeSingularValues,
    int EffectiveRank,
    int UnresolvedDirections,
    double NumericalRelativeFloor,
    double ResolvedSubspaceConditionNumber,
    bool HasUnresolvedSingularTail,
    double MaxCandidateSignalDifference,
    double? CandidateDifferenceToNoiseRatio,
    IReadOnlyList<IltCandidatePoint> CandidateCurves,
    ScientificAssumptions Assumptions);
