/*
 * Immutable record of a pulse calibration outcome: the P90 value from the selected null, the true
 * P90, the first-180 and next-360 nulls, which null was chosen, and the curve.
 */
using System.Collections.Generic;

namespace PelbeTor.Academy.Core;

public sealed record PulseCalibrationResult(
    PulseCalibrationParameters Parameters,
    double P90FromSelectedNullMicroseconds,
    double TrueP90Microseconds,
    double First180NullMicroseconds,
    double Next360NullMicroseconds,
    bool SelectedNullIsFirst180,
    IReadOnlyList<CurvePoint> Curve,
    ScientificAssumptions Assumptions);
