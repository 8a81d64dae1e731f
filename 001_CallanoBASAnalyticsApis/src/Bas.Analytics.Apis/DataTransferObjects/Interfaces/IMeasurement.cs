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
    /// While Type is a kind of measurable hearing function such as
    /// Volume Control (%), Program, Push Button 2, BalanceControl (%), No Packages,
    /// Zoom Control (%), ACTIVE LIMITER or Sensitivity (%).
    /// Value is a measurement property such as 76%, P1, No Packages, ON or OFF
    /// </summary>
    /// <typeparamref name="T">Value dimension as a type of measurement property</typeparamref>
    public interface IMeasurement<out T> : IMeasurement
        where T : struct
    {
        /// <summary>
        /// Please select a valid value based on platform.
        /// E.g. VolumeControl (%), Sensitivity (%), PushButton2, etc.
        /// This constance is reference from MeasurementType class.
        /// </summary>
        string Type { get; }

        T Value { get; }
    }
}
