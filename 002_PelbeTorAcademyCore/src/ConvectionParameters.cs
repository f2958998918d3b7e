namespace PelbeTor.Academy.Core;

/// <summary>
/// Inputs for the optional signed Maxwell-velocity convection prototype.
/// The model is moment-correct for a single-sign sensitivity response,
/// not a full convection/counter-flow separation protocol.
/// </summary>
public sealed record ConvectionParameters(
    double GradientMilliTeslaPerMetre,
    double DeltaMilliseconds,
    double BigDeltaMilliseconds,
    double Diffusion1E9,
    double MeanVelocityMicrometresPerSecond,
    double VelocityHalfWidthMicrometresPerSecond,
    double NoisePercent,
    int Seed);
