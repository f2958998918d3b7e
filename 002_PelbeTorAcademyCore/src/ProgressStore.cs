/*
 * Persists a learner's progress as JSON tied to a course hash. The constructor loads an existing
 * file, checks its collections and scores, and adopts it only when its CourseSha256 matches. If
 * the hash differs or the file is invalid, it starts fresh and first copies the old file to a
 * uniquely named recovery file. Grade checks a module's answers, stores the result under the
 * module id and calls Save. Save keeps a ".previous" copy and writes through a temporary file.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PelbeTor.Academy.Core;

public sealed class LearningProgress
{
    public string CourseSha256 { get; set; } = "";
    public string Language { get; set; } = "es";
    public string SelectedModule { get; set; } = "";
    public Dictionary<string, QuizResult> Attempts { get; set; } = [];
    public Dictionary<string, string> Notes { get; set; } = [];
    public HashSet<string> Visited { get; set; } = [];
    public DateTimeOffset UpdatedAt { get; set; }
}

public sealed class ProgressStore
{
    private readonly string path;
    public string PathName => path;
    public LearningProgress Progress { get; private set; }
    public string? RecoveryNotice { get; }
    public string? RecoveryPath { get; }

    public ProgressStore(string path, string courseSha)
    {
        this.path = Path.GetFullPath(path);
        var fresh = new LearningProgress { CourseSha256 = courseSha };
        if (File.Exists(path))
        {
            try
            {
                var loaded = JsonSerializer.Deserialize<LearningProgress>(File.ReadAllBytes(path), CourseRepository.Json)
                             ?? throw new InvalidDataException("Empty progress.");
                // Each attempt must be keyed by its own module id, and Total must equal the number
                // of stored answers. Correct must lie between 0 and Total. For example, Total 3
                // with only 2 answers is rejected.
                if (loaded.Attempts is null || loaded.Notes is null || loaded.Visited is null ||
                    loaded.Attempts.Any(pair => pair.Value is null || pair.Value.Answers is null ||
                        pair.Value.ModuleId != pair.Key || pair.Value.Total <= 0 ||
                        pair.Value.Total != pair.Value.Answers.Count ||
                        pair.Value.Correct < 0 || pair.Value.Correct > pair.Value.Total ||
                        pair.Value.Answers.Values.Any(i => i < 0)) ||
                    loaded.Notes.Any(pair => pair.Value is null))
                    throw new InvalidDataException("Invalid learning-progress collections or scores.");
                // A valid file for a different course is still not adopted; only the notice is
                // set, which triggers the recovery copy below.
                if (loaded.CourseSha256 == courseSha) fresh = loaded;
                else RecoveryNotice = "course_changed";
            }
            catch (Exception e) when (e is JsonException or InvalidDataException)
            {
                RecoveryNotice = "invalid_progress_preserved";
            }
            if (RecoveryNotice is not null)
            {
                RecoveryPath = this.path + ".recovery-" +
                    DateTimeOffset.UtcNow.ToString("yyyyMMddTHHmmssfff") + "-" +
                    Guid.NewGuid().ToString("N")[..8] + ".json";
                // With overwrite set to false, an existing file at the recovery path raises an
                // IOException instead of being replaced.
                File.Copy(this.path, RecoveryPath, false);
            }
        }
        Progress = fresh;
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        if (File.Exists(path)) File.Copy(path, path + ".previous", overwrite: true);
        Progress.UpdatedAt = DateTimeOffset.UtcNow;
        string temp = path + ".tmp";
        File.WriteAllBytes(temp, JsonSerializer.SerializeToUtf8Bytes(Progress, CourseRepository.Json));
        // The bytes go to ".tmp" first and then replace the target in one move, so a write that
        // fails part-way leaves the existing progress file intact.
        File.Move(temp, path, overwrite: true);
    }

    public QuizResult Grade(CourseModule module, IReadOnlyDictionary<string, int> answers)
    {
        // Every question needs an answer inside its option range; extra keys for unknown questions
        // are ignored, so only the module's questions are stored.
        if (!module.Questions.All(q => answers.TryGetValue(q.Id, out int answer) && answer >= 0 && answer < q.Options.Length))
            throw new ArgumentException("Answer every question before checking the lesson.");
        // Indexing answers directly is safe here because the check above guarantees that every
        // question id is present.
        int correct = module.Questions.Count(q => answers[q.Id] == q.CorrectIndex);
        var result = new QuizResult(module.Id, correct, module.Questions.Length, DateTimeOffset.UtcNow,
            module.Questions.ToDictionary(q => q.Id, q => answers[q.Id]));
        Progress.Attempts[module.Id] = result;
        Save();
        return result;
    }
}
