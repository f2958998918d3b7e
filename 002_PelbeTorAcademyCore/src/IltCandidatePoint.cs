/*
 * Immutable record pairing one B1E9 value with two signal values.
 */
namespace PelbeTor.Academy.Core;

public sealed record class IltCandidatePoint(
    double B1E9,
    double TwoComponentSignal,
    double SingleComponentSignal);
