using System.ComponentModel.DataAnnotations;

namespace Callano.Bas.Analytics.Apis.DTOs.Interfaces
{
    /// <summary>
    /// Do not use this interface reference without inheriting GainCurve class.
    /// For example:
    ///     public class GainCurve : IGainCurve
    ///     {
    ///     }    
    /// This class supports to display data into timeseries that overshows a graph for analytics purpose.
    /// It must used by another class that inherits ClassWithPseudoConstructor base class.
    /// While Type is a kind of measurable hearing function such as SPL (dB), AdaptiveProgram,
    /// INPUTxOUTPUT (dB), No Packages, ACTIVE LIMITER, T&K (ms).
    /// XAxis is a collection of frequency coresspond to its YAxis
    /// YAxis is a collection of measurement of the gain curve.
    /// This can be example for kind of equality expression:
    /// Value (Recipient X) = Decibel SPL (dB) = |\/\/\/\/\| " Unit = Decibel (dB) = Hearing Acuity (Rumbling Engine).
    /// XAxis (Baha5)      = Frequency (Hz) = { 125,  250,  500,  750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 }.
    /// YAxis (Recipient X) = Decibel (dB)  = { -20,  -15,  -5,    0,    0,   -6,   -1,   -9,   -5,   -7,   -4 }.
    /// </summary>
    /// <typeparamref name="T">X Axis dimension as a type of dependent variable</typeparamref>
    /// <typeparamref name="U">Y Axis dimension as a type of independent value</typeparamref>
    public interface IGainCurve<out T, out U> : IGainCurve
        where T : struct
        where U : struct
    {
        /// <summary>
        /// Please select a valid value based on platform.
        /// E.g. Maximum Power Output, Functional Gain, Real or Out of Ear Response, Attenuation, or Auxillary Input
        /// This constance is reference from GainCuveValue class.
        /// </summary>
        string Value { get; }
        string Type { get; }
        
        T[] XAxis { get; }
        
        U[] YAxis { get; }               
    }
}
