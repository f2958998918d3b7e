using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PelbeTor.Academy.Core;

/// <summary>
/// Texto bilingüe: cada campo lleva la versión ES y EN.
/// El idioma activo se elige al renderizar con <see cref="In"/>.
/// </summary>
public sealed record LocalizedText(string Es = "", string En = "")
{
    /// <summary>
    /// Only the exact string "en" selects English; any other value, including "EN", "en-US" or
    /// null, falls back to Spanish.
    /// </summary>
    public string In(string language) => language == "en" ? En : Es;
}

public sealed record LessonStep(LocalizedText Title, LocalizedText Body);

public sealed record LessonExample(
    string Id,
    LocalizedText Title,
    LocalizedText Instruction,
    string? Preset = null,
    Dictionary<string, double>? Params = null);

/// <summary>
/// CorrectIndex points into Options, so reordering Options means updating CorrectIndex too.
/// </summary>
public sealed record LessonQuestion(
    string Id,
    LocalizedText Question,
    LocalizedText[] Options,
    int CorrectIndex,
    LocalizedText Explanation);

/// <summary>Enlace a la fuente original (paper/slide); <see cref="LocalPath"/> si se provee una copia local.</summary>
public sealed record LessonSource(
    string Id,
    string Title,
    string? Url = null,
    string? LocalPath = null,
    int? Slide = null);
