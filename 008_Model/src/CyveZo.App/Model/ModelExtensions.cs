using System;
using System.Linq;
using System.Reflection;

namespace Model
{
  public static class ModelExtensions
  {
    //
    // GainInfo
    //

    //
    // Convert GainInfo -> GainInfoBLE
    //
    public static CyveZo.App.HI.BaseTypes.GainInfoBLE ToBLE(this GainInfo gain)
    {
      // For P4/P5, we will only consider BSF and TSF in the comparison.
      // For P6 and up, we will consider BSF,SSF, TSF and the two CF/Low and CF/High
      if (gain.IsP4P5)
      {
        // The P4/P5 layout carries only bass, treble and cutoff. Middle, crossover and gain
        // handles are dropped.
        return new CyveZo.App.HI.BaseTypes.GainInfoBLE((sbyte)gain.Bass, (sbyte)gain.Treble, (byte)gain.CutoffFrequencySelector);
      }
      else
      {
        return new CyveZo.App.HI.BaseTypes.GainInfoBLE((sbyte)gain.Bass, (sbyte)gain.Middle, (sbyte)gain.Treble, (byte)gain.CrossoverFrequencyLowSelector, (byte)gain.CrossoverFrequencyHighSelector, gain.IsOTC, gain.GainHandles.ToArray());
      }
    }

    //
    // Convert GainInfoBLE -> GainInfo
    // All digits are enums
    //
    public static GainInfo ToModel(this CyveZo.App.HI.BaseTypes.GainInfoBLE gainInfoBLE)
    {
      // The IsP4P5 flag picks the layout, so only the fields of that layout survive a round trip
      // through ToBLE and ToModel.
      if (gainInfoBLE.IsP4P5)
      {
        return new GainInfo(gainInfoBLE.Bass, gainInfoBLE.Treble, (GainInfo.CutoffFrequencySelectorType)gainInfoBLE.CutoffFrequencySelector);
      }
      else
      {
        return new GainInfo(gainInfoBLE.Bass, gainInfoBLE.Middle, gainInfoBLE.Treble, (GainInfo.CrossoverFrequencySelectorType)gainInfoBLE.CrossoverFrequencyLowSelector, (GainInfo.CrossoverFrequencySelectorType)gainInfoBLE.CrossoverFrequencyHighSelector, gainInfoBLE.IsOTC, gainInfoBLE.GainHandles);
      }
    }

    /// <summary>
    /// Parameter types are compared by simple Name only, so types with the same name in different
    /// namespaces match. The first match is returned, or null if there is none.
    /// </summary>
    public static MethodInfo GetRuntimeMethodsExt(this Type type, string name, params Type[] types)
    {
      return type.GetRuntimeMethods()
              .Where(ele => ele.Name.Equals(name)) // search method by name
              .Select(ele => new { ele, param = ele.GetParameters() })
              .Where(c => c.param.Length == types.Length && // match the argument size
                    // and match the argument type
                    c.param.Select(p => p.ParameterType.Name).SequenceEqual(types.Select(t => t.Name)))
              .Select(c => c.ele).FirstOrDefault();
    }
  }
}
