/*
 * Computes a lowercase hex SHA-256 signature over a scene, its curves and optional render hints.
 * CreateForNumericalData maps the scene and hints into contract records and the curves into
 * anonymous objects, with stable ordering. Canonicalize turns each part into compact JSON, and
 * CreateFromCanonicalData joins the parts as labelled lines and hashes the UTF-8 text. Callers
 * that pass their own canonical strings must build them the same way for signatures to match.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PelbeTor.Academy.Core.Rendering;

public static class SnapshotSignature
{
    /// <summary>
    /// Compact output with default naming, so property names appear as declared; changing these
    /// options changes every signature.
    /// </summary>
    private static readonly JsonSerializerOptions DeterministicDataOptions = new()
    {
        WriteIndented = false
    };

    public static string CreateForNumericalData(
        string rendererVersion,
        ScientificScene scene,
        IReadOnlyList<CurveSeries> curves,
        RenderHints? hints = null)
    {
        // Curves are sorted by Order, then by id with ordinal comparison, so the caller's list
        // order does not matter; two curves with Order 1 and ids "b" and "a" always serialize "a"
        // first.
        var curveData = curves
            .OrderBy(static curve => curve.Order)
            .ThenBy(static curve => curve.Id.Value, StringComparer.Ordinal)
            .Select(static curve => new
            {
                curve.Id.Value,
                Source = curve.Source.ToContractValue(),
                curve.Order,
                curve.Kind,
                Points = curve.Points.Select(static point => new
                {
                    x = point.X,
                    y = point.Y
                })
            });

        // Every part goes through Canonicalize, so the renderer version 1.0 becomes the JSON
        // string "1.0" with quotes. Null hints serialize to the text null, so this path always
        // appends a hints line.
        return CreateFromCanonicalData(
            Canonicalize(rendererVersion),
            Canonicalize(ToScientificSceneContractValue(scene)),
            Canonicalize(curveData),
            Canonicalize(hints is null ? null : ToRenderHintsContractValue(hints)));
    }

    /// <summary>
    /// Builds "renderer=…\nscene=…\ncurves=…" with no trailing newline, adding "\nhints=…" only
    /// when hints are given, then hashes it.
    /// </summary>
    public static string CreateFromCanonicalData(
        string rendererVersion,
        string canonicalScene,
        string canonicalCurves,
        string? canonicalHints = null)
    {
        var builder = new StringBuilder();
        builder.Append("renderer=");
        builder.Append(rendererVersion);
        builder.Append('\n');
        builder.Append("scene=");
        builder.Append(canonicalScene);
        builder.Append('\n');
        builder.Append("curves=");
        builder.Append(canonicalCurves);

        // A null hints value omits the line, while an empty string still appends "hints=", so the
        // two produce different signatures.
        if (canonicalHints is not null)
        {
            builder.Append('\n');
            builder.Append("hints=");
            builder.Append(canonicalHints);
        }

        var bytes = Encoding.UTF8.GetBytes(builder.ToString());
        // SHA-256 gives 32 bytes, which become 64 hex characters, lowercased after conversion.
        var digest = SHA256.HashData(bytes);
        return Convert.ToHexString(digest).ToLowerInvariant();
    }

    /// <summary>
    /// Properties are written in declaration order, and sequences in enumeration order, so
    /// unordered collections must be sorted before they reach here.
    /// </summary>
    public static string Canonicalize(object? value)
    {
        return JsonSerializer.Serialize(value, DeterministicDataOptions);
    }

    /// <summary>
    /// Axes, keys, regimes and transforms keep the scene's order. Only assumption texts, at scene
    /// level and per transform, are sorted ordinally. Enum-like values are converted to their
    /// contract strings.
    /// </summary>
    private static ScientificSceneContractValue ToScientificSceneContractValue(ScientificScene scene)
    {
        return new(
            new SceneMetadataContractValue(
                scene.Metadata.Id.Value,
                scene.Metadata.Title,
                scene.Metadata.ScientificReference,
                scene.Metadata.TruthLevel.ToContractValue()),
            scene.Axes.Select(static axis => new AxisContractValue(
                axis.Id.Value,
                axis.Label,
                axis.Role.Value,
                axis.Unit,
                axis.Kind.ToContractValue(),
                axis.Direction.ToContractValue(),
                axis.Minimum,
                axis.Maximum)),
            scene.Keys.Select(static key => new SemanticKeyContractValue(
                key.Id.Value,
                key.KeyType,
                key.Stability,
                key.Axis.Value)),
            scene.Regimes.Select(static regime => new RegimeContractValue(
                regime.Id.Value,
                regime.Name,
                regime.Category)),
            scene.Transforms.Select(static transform => new TransformContractValue(
                transform.Id.Value,
                transform.FromRegime.Value,
                transform.ToRegime.Value,
                transform.Law,
                transform.Assumptions.Select(static assumption => assumption.Text)
                    .OrderBy(static text => text, StringComparer.Ordinal))),
            scene.Assumptions.Statements
                .OrderBy(static statement => statement.Text, StringComparer.Ordinal)
                .Select(static statement => statement.Text));
    }

    /// <summary>
    /// A missing DropKeyRank becomes a JSON null property, and its Explanation text may itself be
    /// null.
    /// </summary>
    private static RenderHintsContractValue ToRenderHintsContractValue(RenderHints hints)
    {
        return new(
            hints.ShowAxesLabels,
            hints.ShowLegend,
            hints.ShowSemanticSeparators,
            hints.ShowCurves,
            hints.EmphasizeLowRankPersistence,
            hints.ComputeKeySeparation.ToContractValue(),
            hints.ComputeRetainedKeyRank,
            hints.ComputeKeyPersistence,
            hints.DropKeyRank == null
                ? null
                : new RenderHintBandContractValue(
                    hints.DropKeyRank.From,
                    hints.DropKeyRank.To,
                    hints.DropKeyRank.Explanation?.Text));
    }
}

internal sealed record SnapshotSignatureEnvelope(
    string RendererVersion,
    ScientificSceneContractValue Scene,
    IReadOnlyList<CurveSeriesContractValue> Curves,
    RenderHintsContractValue? Hints);

/// <summary>
/// The parameter order of each contract record fixes the property order in the JSON, so renaming or
/// reordering parameters changes every signature.
/// </summary>
internal sealed record ScientificSceneContractValue(
    SceneMetadataContractValue Metadata,
    IEnumerable<AxisContractValue> Axes,
    IEnumerable<SemanticKeyContractValue> Keys,
    IEnumerable<RegimeContractValue> Regimes,
    IEnumerable<TransformContractValue> Transforms,
    IEnumerable<string> Assumptions);

internal sealed record SceneMetadataContractValue(
    string Id,
    string Title,
    string ScientificReference,
    string TruthLevel);

internal sealed record AxisContractValue(
    string Id,
    string Label,
    string Role,
    string Unit,
    string Kind,
    string Direction,
    double Minimum,
    double Maximum);

internal sealed record SemanticKeyContractValue(
    string Id,
    string KeyType,
    string Stability,
    string Axis);

internal sealed record RegimeContractValue(
    string Id,
    string Name,
    string Category);

internal sealed record TransformContractValue(
    string Id,
    string FromRegime,
    string ToRegime,
    string Law,
    IEnumerable<string> Assumptions);

internal sealed record RenderHintsContractValue(
    bool ShowAxesLabels,
    bool ShowLegend,
    bool ShowSemanticSeparators,
    bool ShowCurves,
    bool EmphasizeLowRankPersistence,
    string ComputeKeySeparation,
    bool ComputeRetainedKeyRank,
    bool ComputeKeyPersistence,
    RenderHintBandContractValue? DropKeyRank);

internal sealed record RenderHintBandContractValue(
    double From,
    double To,
    string? Explanation);
