/*
 * Carries one tutor answer: its text, engine label, sources, status, hash strings, elapsed time,
 * and optional course-quote, generated-text and supplemental-evidence details.
 */
namespace PelbeTor.Academy.Tutor;

using System.Collections.Generic;

/// <summary>
/// Record equality compares the source lists by reference, not by their contents. The trailing
/// parameters have defaults, so callers can leave them out.
/// </summary>
public sealed record TutorAnswer(
    string Text,
    string EngineLabel,
    IReadOnlyList<TutorSource> Sources,
    bool IsModelAnswer,
    string Status,
    string ModelSha256,
    string PromptSha256,
    double ElapsedSeconds,
    bool IncludesCourseQuote = false,
    string? CourseQuote = null,
    string? GeneratedText = null,
    IReadOnlyList<TutorSource>? CourseQuoteSources = null,
    IReadOnlyList<TutorSource>? GeneratedSources = null,
    bool IncludesSupplementalEvidence = false,
    string? SupplementalSha256 = null,
    bool SupplementalIncludedInTraining = false);
