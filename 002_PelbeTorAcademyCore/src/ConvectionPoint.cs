/*
 * Immutable positional record of ten doubles with value equality; two groups of three share a
 * real, imaginary, magnitude pattern.
 */
namespace PelbeTor.Academy.Core;

public sealed record class ConvectionPoint(
    double GradientPercent,
    double BSi,
    double AngularQ,
    double DiffusionSignal,
    double CommonVelocityReal,
    double CommonVelocityImaginary,
    double CommonVelocityMagnitude,
    double VelocityDispersionReal,
    double VelocityDispersionImaginary,
    double VelocityDispersionMagnitude);
