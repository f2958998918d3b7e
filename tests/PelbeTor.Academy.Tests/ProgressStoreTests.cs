/*
 * Each test gets its own temp folder, deleted in Dispose, and uses the sample course hash. The
 * tests show that grading stores only answers to the module's questions. They show that refused
 * answer sets write no file. Progress from another course, or a damaged file, is copied to
 * RecoveryPath and the store starts empty, leaving the original file where it was. Save keeps the
 * prior file as ".previous" and leaves no ".tmp" behind.
 */
using PelbeTor.Academy.Core;

namespace PelbeTor.Academy.Tests;

public sealed class ProgressStoreTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("pelbetor-progress-").FullName;
    private readonly CourseRepository repository = new(CourseRepositoryTests.Sample);
    private string ProgressPath => Path.Combine(folder, "progress.json");

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void GradedAttemptSurvivesAReloadEvenWithExtraKeys()
    {
        // "extra" is not a question of the module; after a reload only q1 and q2 remain. One of
        // the two answers is right, so the attempt does not pass.
        var answers = new Dictionary<string, int> { ["q1"] = 0, ["q2"] = 1, ["extra"] = 2 };
        var result = new ProgressStore(ProgressPath, repository.Sha256).Grade(repository.Course.Modules[0], answers);
        Assert.Equal(1, result.Correct);
        Assert.False(result.Passed);
        var reloaded = new ProgressStore(ProgressPath, repository.Sha256);
        Assert.Null(reloaded.RecoveryNotice);
        Assert.Equal(["q1", "q2"], reloaded.Progress.Attempts["pulse"].Answers.Keys.Order());
    }

    [Fact]
    public void PassedNeedsEveryAnswerRightAndAnUnansweredQuestionIsRefused()
    {
        var store = new ProgressStore(ProgressPath, repository.Sha256);
        var module = repository.Course.Modules[0];
        Assert.Throws<ArgumentException>(() => store.Grade(module, new Dictionary<string, int> { ["q1"] = 0 }));
        // Index 2 for q2 is refused as well.
        Assert.Throws<ArgumentException>(() => store.Grade(module, new Dictionary<string, int> { ["q1"] = 0, ["q2"] = 2 }));
        // Refused grades write nothing to disk.
        Assert.False(File.Exists(ProgressPath));
        Assert.True(store.Grade(module, new Dictionary<string, int> { ["q1"] = 0, ["q2"] = 0 }).Passed);
        // A result with zero questions does not count as passed.
        Assert.False(new QuizResult("empty", 0, 0, DateTimeOffset.UtcNow, []).Passed);
    }

    [Fact]
    public void ProgressOfAnotherCourseStartsFreshAndIsCopiedAside()
    {
        // Progress is saved under a different course hash, so the store opened next reports
        // course_changed.
        new ProgressStore(ProgressPath, "other-course").Grade(repository.Course.Modules[0], new Dictionary<string, int> { ["q1"] = 0, ["q2"] = 0 });
        var store = new ProgressStore(ProgressPath, repository.Sha256);
        Assert.Equal("course_changed", store.RecoveryNotice);
        Assert.Empty(store.Progress.Attempts);
        // The recovery copy matches the file still at ProgressPath, which is left in place.
        Assert.Equal(File.ReadAllText(ProgressPath), File.ReadAllText(store.RecoveryPath!));
    }

    [Theory]
    [InlineData("{ not json")]
    [InlineData("null")]
    [InlineData("""{"attempts":{"pulse":{"moduleId":"gradient","correct":1,"total":1,"answers":{"q1":0}}}}""")]
    public void DamagedProgressIsPreserved(string damaged)
    {
        File.WriteAllText(ProgressPath, damaged);
        var store = new ProgressStore(ProgressPath, repository.Sha256);
        Assert.Equal("invalid_progress_preserved", store.RecoveryNotice);
        Assert.Empty(store.Progress.Attempts);
        Assert.Equal(damaged, File.ReadAllText(store.RecoveryPath!));
        // The damaged file is not overwritten when the store is opened.
        Assert.Equal(damaged, File.ReadAllText(ProgressPath));
    }

    [Fact]
    public void SaveKeepsThePreviousFile()
    {
        var store = new ProgressStore(ProgressPath, repository.Sha256);
        store.Save();
        string first = File.ReadAllText(ProgressPath);
        store.Progress.SelectedModule = "gradient";
        store.Save();
        // The second save moved the first file's content to ".previous".
        Assert.Equal(first, File.ReadAllText(ProgressPath + ".previous"));
        Assert.Equal("gradient", new ProgressStore(ProgressPath, repository.Sha256).Progress.SelectedModule);
        Assert.False(File.Exists(ProgressPath + ".tmp"));
    }
}
