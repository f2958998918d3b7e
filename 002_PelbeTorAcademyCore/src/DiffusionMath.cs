/*
 * Declares immutable positional records that carry inputs and results between calculations.
 * Because they are records, two instances compare equal when all their fields are equal.
 */
using System.Buffers;

namespace PelbeTor.Academy.Core;

public sealed record ScientificAssumptions(string English, string Spanish);

public sealed record CurvePoint(double X, double Y);

public sealed record EffectiveGradientSegment(double DurationSeconds, double EffectiveGradientTeslaPerMetre);

public sealed record GradientWaveformResult(
    double BSi,
    double ResidualAngularQ,
    double TotalDurationSeconds,
    bool BalancedEcho,
    ScientificAssumptions Assumptions);

/// <summary>
/// The numeric fields are nullable, so a result can report its point counts and Status while
/// leaving empty any values it could not produce.
/// </summary>
public sealed record ExponentialFitResult(
    double? DiffusionSi,
    double? SignedDiffusionSi,
    double? Amplitude,
    double? R2SignalSpace,
    double? RmseSignalSpace,
    int PointsUsed,
    int ExcludedNonPositivePoints,
    string Status);

public sealed record PulseCalibrationParameters(
    double P180Microseconds,
    double TrueP90Microseconds,
    double NoisePercent,
    int Seed);
