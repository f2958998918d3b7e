/*
 * Builds a minimal scene and simple curves to check SnapshotSignature.CreateForNumericalData. It
 * must return 64 lowercase hex characters and stay the same when curves or assumptions are
 * reordered. It must change when a point value changes, when hints are added, and when only the
 * hints' DropKeyRank band is removed.
 */
using PelbeTor.Academy.Core;
using PelbeTor.Academy.Core.Rendering;

namespace PelbeTor.Academy.Tests;

public sealed class SnapshotSignatureTests
{
    /// <summary>
    /// Scenes built here differ only in their assumption texts, so any signature difference comes
    /// from those.
    /// </summary>
    private static ScientificScene Scene(params string[] assumptions) => new(
        new(new("pgse-attenuation"), "PGSE attenuation", "Stejskal-Tanner", TruthLevel.SyntheticEducationOnly),
        [new(new("b"), "b", new("abscissa"), "s/m2", AxisKind.Linear, AxisDirection.Increasing, 0, 2e9)],
        [new(new("slow"), "diffusion", "stable", new("b"))],
        [new(new("free"), "Free diffusion", "gaussian")],
        [new(new("free-to-restricted"), new("free"), new("restricted"), "S=exp(-bD)", [new("rectangular"), new("narrow")])],
        new(assumptions.Select(text => new ScientificStatement(text)).ToArray()));

    /// <summary>
    /// Two points, (0, 1) and (1, y); y lets a test change a single value.
    /// </summary>
    private static CurveSeries Curve(string id, int order, double y = 0.5) =>
        new(new(id), CurveSource.Simulated, order, "signal", [new(0, 1), new(1, y)]);

    [Fact]
    public void CurveAndAssumptionOrderDoNotChangeTheSignature()
    {
        // "fast" and "alpha" share order 2, so the reversed list also checks that input position
        // does not matter when orders tie.
        string signature = SnapshotSignature.CreateForNumericalData("1", Scene("a", "b"), [Curve("slow", 1), Curve("fast", 2), Curve("alpha", 2)]);
        Assert.Matches("^[0-9a-f]{64}$", signature);
        Assert.Equal(signature, SnapshotSignature.CreateForNumericalData("1", Scene("b", "a"), [Curve("alpha", 2), Curve("fast", 2), Curve("slow", 1)]));
    }

    [Fact]
    public void ChangedPointOrHintsChangeTheSignature()
    {
        var scene = Scene("a");
        string plain = SnapshotSignature.CreateForNumericalData("1", scene, [Curve("slow", 1)]);
        Assert.NotEqual(plain, SnapshotSignature.CreateForNumericalData("1", scene, [Curve("slow", 1, 0.6)]));
        var hints = new RenderHints(true, true, false, true, false, KeySeparationMode.Adjacent, true, false,
            new RenderHintBand(0.1, 0.5, new ScientificStatement("low rank")));
        string hinted = SnapshotSignature.CreateForNumericalData("1", scene, [Curve("slow", 1)], hints);
        Assert.NotEqual(plain, hinted);
        // Removing only the band changes the signature, so the band is part of what is signed.
        Assert.NotEqual(hinted, SnapshotSignature.CreateForNumericalData("1", scene, [Curve("slow", 1)], hints with { DropKeyRank = null }));
    }
}
