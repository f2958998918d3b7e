/*
 * Loads course.json from a content directory, hashes its raw bytes with SHA-256, deserializes them
 * into a Course and rejects it unless Validate passes. Slides rereads source-index.json from the
 * same directory on each call, and ResolveAsset maps relative asset paths to full paths that must
 * stay inside it.
 */
using System.Security.Cryptography; using System.Text.Json;
namespace PelbeTor.Academy.Core;
public sealed class CourseRepository{public static readonly JsonSerializerOptions Json=new(){PropertyNameCaseInsensitive=true,WriteIndented=true};public Course Course{get;}public string Sha256{get;}public string ContentDirectory{get;}
 /// <summary>
 /// The hash covers the exact file bytes, so any byte edit, even whitespace, changes it; the
 /// trailing separator is trimmed so ResolveAsset appends exactly one.
 /// </summary>
 public CourseRepository(string contentDirectory){ContentDirectory=Path.TrimEndingDirectorySeparator(Path.GetFullPath(contentDirectory));byte[] bytes=File.ReadAllBytes(Path.Combine(ContentDirectory,"course.json"));Sha256=Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();Course=JsonSerializer.Deserialize<Course>(bytes,Json)??throw new InvalidDataException("Course file is empty.");Validate(Course);}
 /// <summary>
 /// Fewer distinct ids than modules means a repeat: ids a, b, a give 2 distinct against 3 modules.
 /// </summary>
 public static void Validate(Course course){if(course.Modules.Length==0||course.Modules.Select(m=>m.Id).Distinct().Count()!=course.Modules.Length)throw new InvalidDataException("Course modules must be unique and nonempty.");
 foreach(var m in course.Modules){if(string.IsNullOrWhiteSpace(m.Id)||string.IsNullOrWhiteSpace(m.Scene))throw new InvalidDataException("Module identifiers are required.");foreach(LocalizedText t in new[]{m.Title,m.Objective,m.Why,m.Purpose,m.Mechanism,m.Takeaway}) if(string.IsNullOrWhiteSpace(t.Es)||string.IsNullOrWhiteSpace(t.En))throw new InvalidDataException("Missing bilingual explanation: "+m.Id);
 if(m.Questions.Length<2||m.Steps.Length==0||m.Examples.Length==0||m.Sources.Length==0)throw new InvalidDataException("Incomplete lesson: "+m.Id);if(m.Questions.Select(q=>q.Id).Distinct().Count()!=m.Questions.Length)throw new InvalidDataException("Duplicate question IDs: "+m.Id);
 // CorrectIndex must point at an option: with 3 options only 0 to 2 pass.
 foreach(var q in m.Questions)if(q.Options.Length<2||q.CorrectIndex<0||q.CorrectIndex>=q.Options.Length)throw new InvalidDataException("Invalid quiz: "+m.Id+"/"+q.Id);
 // A null Params makes the comparison false, so it passes, while NaN or infinity fails.
 if(m.Examples.Any(e=>e.Params?.Values.Any(v=>!double.IsFinite(v))==true))throw new InvalidDataException("Invalid example parameters: "+m.Id);}}
 /// <summary>
 /// Missing required properties throw, moduleIds defaults to empty, and null strings become empty.
 /// </summary>
 public IReadOnlyList<Slide> Slides(){using var json=JsonDocument.Parse(File.ReadAllBytes(Path.Combine(ContentDirectory,"source-index.json")));return json.RootElement.GetProperty("slides").EnumerateArray().Select(s=>new Slide(s.GetProperty("slide").GetInt32(),s.GetProperty("title").GetString()??"",s.GetProperty("text").GetString()??"",s.GetProperty("notes").GetString()??"",s.GetProperty("image").GetString()??"",s.TryGetProperty("moduleIds",out var ids)?ids.EnumerateArray().Select(i=>i.GetString()??"").ToArray():Array.Empty<string>())).ToArray();}
 /// <summary>
 /// Adding the separator to the prefix keeps a sibling such as /c/course2 from matching /c/course,
 /// and paths using .. that leave the directory fail.
 /// </summary>
 public string ResolveAsset(string relativePath){if(Path.IsPathRooted(relativePath))throw new InvalidDataException("Course assets must be relative.");string p=Path.GetFullPath(Path.Combine(ContentDirectory,relativePath));if(!p.StartsWith(ContentDirectory+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Asset is outside the course.");return p;}
}
