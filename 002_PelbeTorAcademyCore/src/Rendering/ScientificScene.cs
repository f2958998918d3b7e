/*
 * Immutable records and enums that describe a scientific plot: its metadata and truth level, axes,
 * semantic keys bound to axes, regimes and the laws that link them, assumptions, curve series and
 * render hints. ContractValues turns any enum member into the lowercase kebab-case text used as
 * its contract value. CurveSeriesContractValue holds the fields of a CurveSeries with its Source
 * written as text, the form that ToContractValue produces.
 */
using System.Text.RegularExpressions;

namespace PelbeTor.Academy.Core.Rendering;

/// <summary>The scene data that <see cref="SnapshotSignature"/> signs.</summary>
public sealed record ScientificScene(
    SceneMetadata Metadata,
    IReadOnlyList<SceneAxis> Axes,
    IReadOnlyList<SemanticKey> Keys,
    IReadOnlyList<Regime> Regimes,
    IReadOnlyList<RegimeTransform> Transforms,
    SceneAssumptions Assumptions);

/// <summary>An identifier of a scene element, curve or axis role.</summary>
public sealed record ContractId(string Value);

/// <summary>A statement with its text: an assumption or an explanation.</summary>
public sealed record ScientificStatement(string Text);

public sealed record SceneAssumptions(IReadOnlyList<ScientificStatement> Statements);

public sealed record SceneMetadata(
    ContractId Id,
    string Title,
    string ScientificReference,
    TruthLevel TruthLevel);

public sealed record SceneAxis(
    ContractId Id,
    string Label,
    ContractId Role,
    string Unit,
    AxisKind Kind,
    AxisDirection Direction,
    double Minimum,
    double Maximum);

public sealed record SemanticKey(
    ContractId Id,
    string KeyType,
    string Stability,
    ContractId Axis);

public sealed record Regime(
    ContractId Id,
    string Name,
    string Category);

/// <summary>
/// FromRegime and ToRegime hold regime ids, and Law is the text of the relation, such as
/// "S=exp(-bD)".
/// </summary>
public sealed record RegimeTransform(
    ContractId Id,
    ContractId FromRegime,
    ContractId ToRegime,
    string Law,
    IReadOnlyList<ScientificStatement> Assumptions);

public sealed record CurveSeries(
    ContractId Id,
    CurveSource Source,
    int Order,
    string Kind,
    IReadOnlyList<CurvePoint> Points);

/// <summary>
/// DropKeyRank defaults to null, so callers can leave out the band.
/// </summary>
public sealed record RenderHints(
    bool ShowAxesLabels,
    bool ShowLegend,
    bool ShowSemanticSeparators,
    bool ShowCurves,
    bool EmphasizeLowRankPersistence,
    KeySeparationMode ComputeKeySeparation,
    bool ComputeRetainedKeyRank,
    bool ComputeKeyPersistence,
    RenderHintBand? DropKeyRank = null);

public sealed record RenderHintBand(double From, double To, ScientificStatement? Explanation = null);

public enum TruthLevel { SyntheticEducationOnly, Theoretical, Measured }

public enum AxisKind { Linear, Logarithmic }

public enum AxisDirection { Increasing, Decreasing }

public enum CurveSource { Simulated, Fitted, Measured }

public enum KeySeparationMode { None, Adjacent, All }

/// <summary>
/// The lookbehind inserts a hyphen only before a capital that follows a lowercase letter or digit,
/// so a leading capital gets none: KeySeparationMode.Adjacent gives "adjacent", and
/// AxisKind.Logarithmic gives "logarithmic".
/// </summary>
public static class ContractValues
{
    /// <summary>The contract value of an enum member is its name in lowercase kebab case: SyntheticEducationOnly gives synthetic-education-only.</summary>
    public static string ToContractValue(this Enum value) =>
        Regex.Replace(value.ToString(), "(?<=[a-z0-9])([A-Z])", "-$1").ToLowerInvariant();
}

internal sealed record CurveSeriesContractValue(
    string Id,
    string Source,
    int Order,
    string Kind,
    IEnumerable<CurvePoint> Points);
