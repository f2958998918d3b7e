/*
 * Exercises CourseRepository on the sample folder copied next to the test binaries. Sha256 must
 * equal the lowercase hex SHA-256 of the raw course.json bytes. Validate must refuse courses
 * broken in one rule each. Slides must be numbered from 1, with module ids where the file gives
 * them. ResolveAsset must accept only relative paths that stay inside the content directory.
 */
using System.Security.Cryptography;
using PelbeTor.Academy.Core;

namespace PelbeTor.Academy.Tests;

public sealed class CourseRepositoryTests
{
    /// <summary>
    /// Shared with ProgressStoreTests, which grades this same sample course.
    /// </summary>
    internal static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample");

    [Fact]
    public void SampleCourseLoadsWithTheFileFingerprint()
    {
        var repository = new CourseRepository(Sample);
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(Path.Combine(Sample, "course.json")))).ToLowerInvariant(), repository.Sha256);
        Assert.Equal(["pulse", "gradient"], repository.Course.Modules.Select(m => m.Id));
    }

    [Fact]
    public void ValidateRefusesBrokenCourses()
    {
        var course = new CourseRepository(Sample).Course;
        var module = course.Modules[0];
        var question = module.Questions[0];
        // Each candidate breaks a single rule: a duplicated module, a blank English title, a
        // correct index one past the last option, and an infinite example parameter.
        Course[] broken =
        [
            course with { Modules = [module, module] },
            course with { Modules = [module with { Title = new("Pulso", " ") }] },
            course with { Modules = [module with { Questions = [question with { CorrectIndex = question.Options.Length }, module.Questions[1]] }] },
            course with { Modules = [module with { Examples = [module.Examples[0] with { Params = new() { ["p180"] = double.PositiveInfinity } }] }] },
        ];
        foreach (var candidate in broken)
            Assert.Throws<InvalidDataException>(() => CourseRepository.Validate(candidate));
        // An example with null Params is still valid.
        CourseRepository.Validate(course with { Modules = [module with { Examples = [module.Examples[0] with { Params = null }] }] });
    }

    [Fact]
    public void SlidesReadModuleIdsWhenGiven()
    {
        var slides = new CourseRepository(Sample).Slides();
        Assert.Equal([1, 2, 3], slides.Select(s => s.SlideNumber));
        Assert.Empty(slides[0].ModuleIds);
        Assert.Equal(["pulse"], slides[1].ModuleIds);
    }

    [Fact]
    public void ResolveAssetStaysInsideTheCourse()
    {
        var repository = new CourseRepository(Sample);
        Assert.Equal(Path.Combine(repository.ContentDirectory, "slides", "01.png"), repository.ResolveAsset("slides/01.png"));
        // An absolute path is refused even when it points inside the course.
        Assert.Throws<InvalidDataException>(() => repository.ResolveAsset(Path.Combine(repository.ContentDirectory, "slides", "01.png")));
        Assert.Throws<InvalidDataException>(() => repository.ResolveAsset("../course.json"));
        // "sample-old" begins with the course folder's name, so this checks that containment is
        // not tested by string prefix alone.
        Assert.Throws<InvalidDataException>(() => repository.ResolveAsset("../sample-old/course.json"));
        // "." resolves to the content directory itself, which is not a file asset and is refused.
        Assert.Throws<InvalidDataException>(() => repository.ResolveAsset("."));
    }
}
