using System.ComponentModel.DataAnnotations;

namespace Callano.Bas.Analytics.Apis.DTOs.Interfaces
{
    /// <summary>
    /// Do not use this interface reference without implementing Measurement class.
    /// For example:
    ///     public class Measurement : ClassWithPseudoConstructor, IMeasurement
    ///     {
    ///     }
    /// This class supports to display data into timeseries that overshows a graph for analytics purpose.
    /// It must used by another class that inherits ClassWithPseudoConstructor base class.
    /// While Type is a kind of measurable hearing function such as RECD (dB) = |\./\.| " Unit = Decibel (dB).
    /// XAxis is a collection of frequency coresspond to its YAxis
    /// YAxis is a collection of measurement.
    /// This can be example for kind of equality expression:
    /// Value = Decibel (dB) = |\/\/\/\/\| " Unit = Decibel (dB) = Hearing Acuity (Rumbling Engine).
    /// XAxis = Frequency (Hz) = { 125,  250,  500,  750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 }.
    /// YAxis = Decibel (dB)  = { -20,  -15,  -5,    0,    0,   -6,   -1,   -9,   -5,   -7,   -4 }.
    /// </summary>
    /// <typeparamref name="T">X Axis dimension as a type of dependent variable</typeparamref>
    /// <typeparamref name="U">Y Axis dimension as a type of independent value</typeparamref>
    public interface IMeasurement<out T, out U> : IMeasurement
        where T : struct
        where U : struct
    {
        string Type { get; }

        T[] XAxis { get; }

        U[] YAxis { get; }
    }
}
