/*
 * Loads a JSON derivation supplement from disk, records a lowercase hex SHA-256 of its raw bytes
 * and keeps a detached copy of the root element. The constructor checks each chapter's id, its
 * Spanish and English titles and its steps, and throws InvalidDataException for a malformed
 * chapter or for an empty or duplicated chapter list. Find then looks up a chapter by exact id.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace PelbeTor.Academy.Core;

public sealed class DerivationCatalogue
{
    public string Sha256 { get; }
    public string Version { get; }
    public JsonElement Document { get; }
    public IReadOnlyList<DerivationChapter> Chapters { get; }
    public int EquationCoverageCount { get; }

    public DerivationCatalogue(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        Sha256 = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
        using var doc = JsonDocument.Parse(bytes, new JsonDocumentOptions { MaxDepth = 64 });
        // Clone detaches the root from the JsonDocument, which the using disposes when the
        // constructor ends; the per-chapter item.Clone() below is needed for the same reason.
        Document = doc.RootElement.Clone();
        Version = Document.GetProperty("version").GetString()
            ?? throw new InvalidDataException("Supplement version missing.");
        var chapters = new List<DerivationChapter>();
        foreach (var item in Document.GetProperty("chapters").EnumerateArray())
        {
            string id = item.GetProperty("id").GetString() ?? "";
            // Ids must be 1 to 100 characters of ASCII letters, digits or hyphens, so
            // "energy-balance-2" passes and "a/b" or "" throws.
            if (id.Length is < 1 or > 100 || id.Any(c => !char.IsAsciiLetterOrDigit(c) && c != '-'))
                throw new InvalidDataException("Unsafe derivation identifier.");
            var title = item.GetProperty("title");
            string es = title.GetProperty("es").GetString() ?? "";
            string en = title.GetProperty("en").GetString() ?? "";
            if (string.IsNullOrWhiteSpace(es) || string.IsNullOrWhiteSpace(en) ||
                item.GetProperty("steps").GetArrayLength() == 0)
                throw new InvalidDataException("Incomplete bilingual mathematical chapter: " + id);
            chapters.Add(new DerivationChapter(id, new LocalizedText(es, en), item.Clone()));
        }
        // Distinct compares ids by ordinal equality, so ids that differ only in letter case count
        // as different chapters.
        if (chapters.Count == 0 || chapters.Select(c => c.Id).Distinct().Count() != chapters.Count)
            throw new InvalidDataException("Mathematical chapters must be unique and nonempty.");
        Chapters = chapters;
        EquationCoverageCount = Document.GetProperty("equationCoverage").GetArrayLength();
    }

    public DerivationChapter? Find(string id) => Chapters.FirstOrDefault(c => c.Id == id);
}
