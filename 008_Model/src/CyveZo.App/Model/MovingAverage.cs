using System.Linq;
using System.Collections.Generic;

namespace Model
{
  /// <summary>
  /// Class to calculate the average of a fixed number of values, where the most recent values replaces an old value.
  /// </summary>
  public class MovingAverage
  {
    #region Properties/Fields
    /// <summary>
    /// The size of the moving average. This determines how many values is used when the next average is calculated.
    /// </summary>
    public uint Size { get; private set; }
    private readonly Queue<int> Values = new Queue<int>();
    #endregion

    #region Constructors
    /// <summary>
    /// Creates an instance of MovingAverage that take a fixed number of values when calculating the next average
    /// </summary>
    /// <param name="size">The number of values to include in the calculation of the next average.</param>
    public MovingAverage(uint size)
    {
      Size = size;
    }
    #endregion

    #region moving average functions
    /// <summary>
    /// Resets the current values in the moving average accumulation.
    /// </summary>
    public void Reset()
    {
      Values.Clear();
    }

    /// <summary>
    /// Add a new value and recalculate the moving average.
    /// </summary>
    /// <param name="value">The latest value.</param>
    public void AddValue(int value)
    {
      Values.Enqueue(value);
      if (Values.Count > Size)
      {
        Values.Dequeue();
      }
    }

    /// <summary>
    /// Returns the latest added value. If no values are added yet, 0 is returned.
    /// </summary>
    public int LatestValue
    {
      get
      {
        return Values.Any() ? Values.Last() : 0;
      }
    }

    /// <summary>
    /// Returns the current average.
    /// </summary>
    public int Average
    {
      get
      {
        return Values.Any() ? (int)System.Math.Round(Values.Average()) : 0;
      }
    }

    /// <summary>
    /// Returns a string representation of the instance
    /// </summary>
    public override string ToString()
    {
      return $"(Size={Size}, Values=[{string.Join(", ", Values)}], Average={Average})";
    }
    #endregion
  }
}
