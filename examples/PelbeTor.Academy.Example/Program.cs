// The Core library as its callers use it: load a course, list it, grade one module's quiz.
// Usage: [--course DIR] [--progress DIR] [moduleId questionId=index ...]
using PelbeTor.Academy.Core;

// The default course is the "sample" folder next to the binary, and progress is written under the
// temp folder.
string course = Path.Combine(AppContext.BaseDirectory, "sample");
string progress = Path.Combine(Path.GetTempPath(), "pelbetor-academy-example");
var rest = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    // A flag takes the next argument only if one exists; a trailing "--course" or "--progress"
    // falls through to the positional list.
    if (args[i] == "--course" && i + 1 < args.Length) course = args[++i];
    else if (args[i] == "--progress" && i + 1 < args.Length) progress = args[++i];
    else rest.Add(args[i]);
}

var repository = new CourseRepository(course);
Console.WriteLine($"{repository.Course.Title.In("en")} · {repository.Course.Title.In("es")}");
foreach (var module in repository.Course.Modules.OrderBy(m => m.Order))
    Console.WriteLine($"  {module.Id}: {module.Title.In("en")} ({module.Questions.Length} questions)");
Console.WriteLine($"Slides: {repository.Slides().Count}");
// With no module given, the example only lists the course and exits with 0.
if (rest.Count == 0) return 0;

// The first positional argument names the module to grade; every later one must be
// questionId=index.
var graded = repository.Course.Modules.FirstOrDefault(m => m.Id == rest[0]);
if (graded is null) { Console.WriteLine("Unknown module: " + rest[0]); return 1; }
var answers = new Dictionary<string, int>();
foreach (var pair in rest.Skip(1))
{
    // Splits at the first '=' only, so "q1=a=b" keeps "a=b" as the index text and is then rejected
    // as not a number.
    var parts = pair.Split('=', 2);
    if (parts.Length != 2 || !int.TryParse(parts[1], out int index)) { Console.WriteLine("Expected questionId=index: " + pair); return 1; }
    // A repeated question id keeps its last index.
    answers[parts[0]] = index;
}

// The store is tied to the course's SHA-256, which lets it tell apart progress saved for a
// different course file.
var store = new ProgressStore(Path.Combine(progress, "progress.json"), repository.Sha256);
if (store.RecoveryNotice is not null) Console.WriteLine($"Progress recovered ({store.RecoveryNotice}): {store.RecoveryPath}");
try
{
    var result = store.Grade(graded, answers);
    Console.WriteLine($"Score: {result.Correct}/{result.Total} · passed: {result.Passed}");
    Console.WriteLine("Progress: " + store.PathName);
    return 0;
}
catch (ArgumentException e)
{
    // Grade refuses incomplete or out-of-range answer sets with an ArgumentException; the message
    // is printed and the exit code is 1.
    Console.WriteLine(e.Message);
    return 1;
}
