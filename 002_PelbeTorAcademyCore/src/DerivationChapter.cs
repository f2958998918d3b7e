using System.Text.Json;

namespace PelbeTor.Academy.Core;

/// <summary>
/// A derivation chapter. The <see cref="Document"/> is the raw JSON token.
/// </summary>
public sealed record DerivationChapter(
    string Id,
    LocalizedText Title,
    JsonElement Document);
