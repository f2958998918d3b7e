/*
 * Records one module quiz attempt, its answers, and whether it passed.
 */
using System;
using System.Collections.Generic;

namespace PelbeTor.Academy.Core;

public sealed record QuizResult(
    string ModuleId,
    int Correct,
    int Total,
    DateTimeOffset AttemptedAt,
    Dictionary<string, int> Answers)
{
    /// <summary>
    /// Only a perfect score passes; 0 of 0 fails.
    /// </summary>
    public bool Passed => Correct == Total && Total > 0;
}
