using System.ComponentModel.DataAnnotations;

namespace Callano.Bas.Analytics.Apis.DTOs.Interfaces
{
    /// <summary>
    /// Do not use this interface reference without Audiogram class which must implement this interface.
    /// For example:
    ///     public class Audiogram : ClassWithPseudoConstructor, IAudiogram
    ///     {
    ///     }
    /// While Type is a kind of received acoustics signal such as unaided thresholds, aided thresholds,
    /// unaided response and aided response.
    /// Side is a kind of placement or location where the device is placed.
    /// XAxis is a collection of frequency coresspond to its YAxis
    /// XAxis is a colletion of threshold /acoustics signal level
    /// Marker is a place where the hearing threshold occure.
    /// This can be example for kind of equality:
    /// Side (Right)    =|Unaided Response (dB) /------------\ Aided Response (dB)|
    /// Marker (<)      =|Unaided Threshold (> or <) /-------\ Aided Threshold (> or <)|
    /// XAxis (Baha5)   = Frequency (Hz) = { 125,  250,  500,  750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 }.
    /// YAxis (Recipient X) = Decibel (dB)  = { -20,  -15,  -5,    0,    0,   -6,   -1,   -9,   -5,   -7,   -4 }.        
    /// Value = Decibel (dB) = |\/\/\/\/\| " Unit = Decibel (dB) = Hearing Acuity (Rumbling Engine).
    /// </summary>
    /// <typeparamref name="T">X Axis dimension as a type of dependent variable</typeparamref>
    /// <typeparamref name="U">Y Axis dimension as a type of independent value</typeparamref>
    public interface IAudiogram<out T, out U> : IAudiogram
        where T : struct
        where U : struct
    {
        /// <summary>
        /// Please select a valid value based on platform.
        /// This constance is reference from AudiogramType class.
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Please select a valid value based on platform.
        /// This constance is reference from AudiogramSide class.
        /// </summary>
        string Side { get; }
        
        T[] XAxis { get; }
        U[] YAxis { get; }        
        string[] Markers { get; }
    }
}
