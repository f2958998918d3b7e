namespace PelbeTor.Academy.Core;

/// <summary>
/// Inputs for the slow-fast attenuation designer. The slow free-water reference loses most
/// of its signal at the end of the gradient axis while the fast reference should remain above
/// the configured noise floor.
/// </summary>
public sealed record AttenuationDesignParameters(
    double GradientMilliTeslaPerMetre,
    double DeltaMilliseconds,
    double BigDeltaMilliseconds,
    double SlowDiffusion1E9,
    double FastDiffusion1E9,
    double NoisePercent);

/// <summary>A gradient-sweep point in the slow-fast diffusion attenuation design.</summary>
public sealed record AttenuationPoint(
    double GradientPercent,
    double BSi,
    double SlowSignal,
    double FastSignal);

/// <summary>A compact gradient/time-window design. This is not a protocol-optimal SNR calculator.</summary>
public sealed record AttenuationDesignResult(
    AttenuationDesignParameters Parameters,
    double BMaximumSi,
    double SlowEndSignal,
    double FastEndSignal,
    double? FastSignalToNoise,
    bool SlowAttenuatedEnough,
    bool FastAboveNoiseFloor,
    IReadOnlyList<AttenuationPoint> Points,
    ScientificAssumptions Assumptions);
