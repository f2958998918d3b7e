namespace PelbeTor.Academy.Tutor;

/// <summary>A source that a tutor answer cites.</summary>
public sealed record TutorSource(string Id, string Title);
