/*
 * Immutable records hold the inputs, per-gradient sample points and outcome of a gradient
 * calibration; the result record bundles these parameters with an exponential fit and the point
 * list.
 */
using System.Collections.Generic;

namespace PelbeTor.Academy.Core;

public sealed record GradientCalibrationParameters(
    double NominalMaxGradientMilliTeslaPerMetre,
    double DeltaMilliseconds,
    double BigDeltaMilliseconds,
    double ReferenceDiffusion1E9,
    double ActualToNominalGradientRatio,
    double NoisePercent,
    int Seed);

public sealed record GradientPoint(
    double GradientPercent,
    double BNominalSi,
    double BTrueSi,
    double Signal);

/// <summary>
/// The recovered scale, nominal apparent diffusion and recovered gradient are nullable, so readers
/// must handle each being absent.
/// </summary>
public sealed record GradientCalibrationResult(
    GradientCalibrationParameters Parameters,
    double TrueGradientScale,
    double? RecoveredGradientScale,
    double? NominalApparentDiffusion1E9,
    double? RecoveredGradientMilliTeslaPerMetre,
    ExponentialFitResult Fit,
    IReadOnlyList<GradientPoint> Points,
    ScientificAssumptions Assumptions);
