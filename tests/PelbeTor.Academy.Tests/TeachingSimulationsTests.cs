/*
 * Checks the teaching simulations against hand-derived values, status codes and argument range
 * checks. It covers pulse and gradient calibration, attenuation design, convection, inverse
 * Laplace conditioning, PGSE and sequence b values, and exponential fitting.
 */
using PelbeTor.Academy.Core;

namespace PelbeTor.Academy.Tests;

public sealed class TeachingSimulationsTests
{
    [Fact]
    public void PulseCalibrationAcceptsOnlyTheFirst180Null()
    {
        // A null at 22 µs taken as the first 180° gives a 90° pulse of 11 µs and a 360° null at 44
        // µs. Choosing 44 is then not accepted as the first 180°.
        var first = TeachingSimulations.PulseCalibration(22, 11);
        Assert.True(first.SelectedNullIsFirst180);
        Assert.Equal(11, first.P90FromSelectedNullMicroseconds);
        Assert.Equal(44, first.Next360NullMicroseconds);
        Assert.False(TeachingSimulations.PulseCalibration(44, 11).SelectedNullIsFirst180);
    }

    [Fact]
    public void GradientCalibrationRecoversTheScaleWithoutNoise()
    {
        // The apparent diffusion grows with the square of the gradient scale, since b goes with
        // g²: 0.8 × 1.1² = 0.968. The 462 mT/m is 1.1 times 420.
        var result = TeachingSimulations.GradientCalibration(actualToNominalGradientRatio: 1.1, noisePercent: 0);
        Assert.Equal(1.1, result.RecoveredGradientScale!.Value, 9);
        Assert.Equal(0.8 * 1.21, result.NominalApparentDiffusion1E9!.Value, 9);
        Assert.Equal(462, result.RecoveredGradientMilliTeslaPerMetre!.Value, 6);
    }

    [Fact]
    public void AttenuationDesignFlagsTheTeachingWindow()
    {
        var window = TeachingSimulations.AttenuationDesign();
        Assert.True(window.SlowAttenuatedEnough);
        Assert.True(window.FastAboveNoiseFloor);
        // The design's last point is at full gradient.
        Assert.Equal(100, window.Points[^1].GradientPercent);
        // A 0.5 ms delta leaves the slow component too little attenuated, and 5 % noise pushes the
        // fast component below the noise floor. With zero noise no signal-to-noise value is given.
        Assert.False(TeachingSimulations.AttenuationDesign(deltaMilliseconds: 0.5).SlowAttenuatedEnough);
        Assert.False(TeachingSimulations.AttenuationDesign(noisePercent: 5).FastAboveNoiseFloor);
        Assert.Null(TeachingSimulations.AttenuationDesign(noisePercent: 0).FastSignalToNoise);
    }

    [Fact]
    public void ConvectionSeparatesCommonFlowFromVelocityDispersion()
    {
        var result = TeachingSimulations.Convection();
        // A common flow leaves the magnitude decay at the 0.8 diffusion value. Only a velocity
        // spread makes it nonmonotonic, and a zero half-width removes that.
        Assert.Equal(0.8, result.CommonMagnitudeDiffusion1E9!.Value, 6);
        Assert.True(result.DispersionMagnitudeIsNonmonotonic);
        Assert.False(TeachingSimulations.Convection(velocityHalfWidthMicrometresPerSecond: 0).DispersionMagnitudeIsNonmonotonic);
    }

    [Fact]
    public void InverseLaplaceConditioningReportsRankAndUnresolvedTail()
    {
        // 32 singular values are normalised so the largest is 1. The unresolved directions are 40
        // minus the effective rank, and a smaller last argument, 0.001, raises that rank.
        var result = TeachingSimulations.InverseLaplaceConditioning(3, 32, 40, 1);
        Assert.Equal(32, result.SingularValues.Count);
        Assert.Equal(1, result.RelativeSingularValues[0], 12);
        Assert.InRange(result.EffectiveRank, 2, 6);
        Assert.Equal(40 - result.EffectiveRank, result.UnresolvedDirections);
        Assert.True(result.HasUnresolvedSingularTail);
        Assert.True(TeachingSimulations.InverseLaplaceConditioning(3, 32, 40, 0.001).EffectiveRank > result.EffectiveRank);
    }

    [Fact]
    public void PgseBEqualsSequenceBForTheRectangularWaveform()
    {
        // With g = 0.42 T/m, δ = 1.4 ms and Δ = 80 ms, the waveform is +g for δ, zero for Δ−δ,
        // then −g for δ. Its total length is Δ+δ = 81.4 ms, and its b must match PgseB to 12
        // digits.
        double g = 0.42, delta = 0.0014, bigDelta = 0.08;
        var sequence = TeachingSimulations.SequenceB([new(delta, g), new(bigDelta - delta, 0), new(delta, -g)]);
        double pgse = TeachingSimulations.PgseB(g, delta, bigDelta);
        Assert.True(sequence.BalancedEcho);
        Assert.Equal(1, sequence.BSi / pgse, 12);
        Assert.Equal(bigDelta + delta, sequence.TotalDurationSeconds, 12);
    }

    [Fact]
    public void SequenceBRefusesAnUnbalancedWaveform()
    {
        // A single lobe does not return to zero phase. It is refused unless requireBalancedEcho is
        // false, in which case the assumptions say "unbalanced".
        EffectiveGradientSegment[] lobe = [new(0.0014, 0.42)];
        Assert.Throws<ArgumentException>(() => TeachingSimulations.SequenceB(lobe));
        var open = TeachingSimulations.SequenceB(lobe, requireBalancedEcho: false);
        Assert.False(open.BalancedEcho);
        Assert.Contains("unbalanced", open.Assumptions.English);
    }

    [Fact]
    public void FitExponentialReportsItsStatuses()
    {
        // b values run from 0 to 3e9 s/m², and the signal exp(−b·0.8e-9) must fit back to D =
        // 0.8e-9 m²/s.
        double[] b = [0, 1e9, 2e9, 3e9];
        var ok = TeachingSimulations.FitExponential(b, b.Select(x => Math.Exp(-x * 0.8e-9)).ToArray());
        Assert.Equal("ok", ok.Status);
        Assert.Equal(0.8e-9, ok.DiffusionSi!.Value, 15);
        // Only two positive points give insufficient_positive_points, and equal b values give
        // no_b_range. A rising signal yields a negative slope: DiffusionSi is null but
        // SignedDiffusionSi keeps the sign. [1, 0.45, 0.2, 0] uses three points and excludes the
        // zero.
        Assert.Equal("insufficient_positive_points", TeachingSimulations.FitExponential(b, [1, 0.5, 0, -0.1]).Status);
        Assert.Equal("no_b_range", TeachingSimulations.FitExponential([1e9, 1e9, 1e9], [1, 0.9, 0.8]).Status);
        var rising = TeachingSimulations.FitExponential(b, [0.5, 0.6, 0.7, 0.8]);
        Assert.Equal("non_physical_negative_D", rising.Status);
        Assert.Null(rising.DiffusionSi);
        Assert.True(rising.SignedDiffusionSi < 0);
        var partial = TeachingSimulations.FitExponential(b, [1, 0.45, 0.2, 0]);
        Assert.Equal("partial_positive_signal", partial.Status);
        Assert.Equal(3, partial.PointsUsed);
        Assert.Equal(1, partial.ExcludedNonPositivePoints);
    }

    [Fact]
    public void ArgumentsOutsideTheirRangeAreRefused()
    {
        // Each call breaks one range: 101 % noise, δ longer than Δ, point counts of 3 and 129, and
        // a slow diffusion above the fast one.
        Assert.Throws<ArgumentOutOfRangeException>(() => TeachingSimulations.PulseCalibration(noisePercent: 101));
        Assert.Throws<ArgumentOutOfRangeException>(() => TeachingSimulations.PgseB(0.42, 0.002, 0.001));
        Assert.Throws<ArgumentOutOfRangeException>(() => TeachingSimulations.InverseLaplaceConditioning(pointCount: 3));
        Assert.Throws<ArgumentOutOfRangeException>(() => TeachingSimulations.InverseLaplaceConditioning(pointCount: 129));
        Assert.Throws<ArgumentOutOfRangeException>(() => TeachingSimulations.AttenuationDesign(slowDiffusion1E9: 2, fastDiffusion1E9: 1));
    }
}
