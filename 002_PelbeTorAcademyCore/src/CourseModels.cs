/*
 * Immutable records hold course content: a course has a version, title and module array; each
 * module bundles localized text with steps, examples, questions, pitfalls and sources; a slide
 * lists linked module ids.
 */
namespace PelbeTor.Academy.Core;
public sealed record CourseModule(string Id,string Scene,int Order,LocalizedText Chapter,LocalizedText Title,LocalizedText Objective,LocalizedText Why,LocalizedText Purpose,LocalizedText Mechanism,LessonStep[] Steps,LessonExample[] Examples,LessonQuestion[] Questions,LocalizedText[] Pitfalls,LocalizedText Takeaway,LessonSource[] Sources);
public sealed record Course(string Version,LocalizedText Title,CourseModule[] Modules);
public sealed record Slide(int SlideNumber,string Title,string Text,string Notes,string Image,string[] ModuleIds);
