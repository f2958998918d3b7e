/*
 * Loads the shipped derivations.json and checks its hash, chapter order, Find by id (null for an
 * unknown id) and a non-zero equation coverage count. A theory then writes minimal catalogue
 * files, each broken in one way, and expects InvalidDataException.
 */
using System.Security.Cryptography;
using PelbeTor.Academy.Core;

namespace PelbeTor.Academy.Tests;

public sealed class DerivationCatalogueTests
{
    private static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "Web", "derivations.json");

    [Fact]
    public void ShippedCatalogueLoadsAndFindsItsChapters()
    {
        var catalogue = new DerivationCatalogue(Shipped);
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(Shipped))).ToLowerInvariant(), catalogue.Sha256);
        Assert.Equal(["pulse-calibration", "gradient-calibration", "attenuation-design", "convection", "ilt-conditioning"], catalogue.Chapters.Select(c => c.Id));
        Assert.Equal("Convection: phase and the sinc factor", catalogue.Find("convection")!.Title.In("en"));
        Assert.Null(catalogue.Find("missing"));
        Assert.True(catalogue.EquationCoverageCount > 0);
    }

    /// <summary>
    /// The cases, in order: an id containing a slash, a duplicated id, a blank English title, and a
    /// chapter with no steps.
    /// </summary>
    [Theory]
    [InlineData("""[{"id":"a/b","title":{"es":"x","en":"x"},"steps":[1]}]""")]
    [InlineData("""[{"id":"a","title":{"es":"x","en":"x"},"steps":[1]},{"id":"a","title":{"es":"y","en":"y"},"steps":[1]}]""")]
    [InlineData("""[{"id":"a","title":{"es":"x","en":" "},"steps":[1]}]""")]
    [InlineData("""[{"id":"a","title":{"es":"x","en":"x"},"steps":[]}]""")]
    public void UnsafeDuplicateOrIncompleteChaptersAreRefused(string chapters)
    {
        string path = Path.GetTempFileName();
        try
        {
            // The $$ raw string keeps single braces literal, so only {{chapters}} is interpolated
            // into the otherwise fixed JSON.
            File.WriteAllText(path, $$"""{"version":"1","chapters":{{chapters}},"equationCoverage":[]}""");
            Assert.Throws<InvalidDataException>(() => new DerivationCatalogue(path));
        }
        finally { File.Delete(path); }
    }
}
