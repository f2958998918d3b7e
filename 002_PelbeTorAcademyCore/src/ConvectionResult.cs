/*
 * Immutable record bundling parameters, a required diffusion value, optional values and fits, a
 * flag, per-point rows and assumptions.
 */
namespace PelbeTor.Academy.Core;

/// <summary>
/// Nullable members may be absent independently of each other.
/// </summary>
public sealed record class ConvectionResult(
    ConvectionParameters Parameters,
    double TrueDiffusion1E9,
    double? CommonMagnitudeDiffusion1E9,
    double? DispersionMagnitudeApparentDiffusion1E9,
    bool DispersionMagnitudeIsNonmonotonic,
    ExponentialFitResult? CommonMagnitudeFit,
    ExponentialFitResult? DispersionMagnitudeFit,
    IReadOnlyList<ConvectionPoint> Points,
    ScientificAssumptions Assumptions);
