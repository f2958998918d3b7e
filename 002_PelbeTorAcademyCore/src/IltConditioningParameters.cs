/*
 * Immutable record of four settings: two doubles and two integer counts.
 */
namespace PelbeTor.Academy.Core;

public sealed record class IltConditioningParameters(
    double MaxB1E9,
    int PointCount,
    int DiffusionBins,
    double NoisePercent);
