using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CyveZo.App.HI;
using StandardFeaturesBLE = CyveZo.App.HI.StandardFeaturesBLE;

namespace Model
{
    public class StandardFeatures
    {
        public const int NbOfStandardFeaturesP5P6 = 8;
        public const int NbOfStandardFeaturesDooku = 9;

        public const byte StandardFeatureDisabled = 0xFF;

        [JsonIgnore]
        private StandardFeaturesBLE standardFeaturesBLE;

        [JsonProperty("Features")]
        private List<byte> StandardFeaturesList 
        { 
            get => new List<byte>(standardFeaturesBLE.StandardFeaturesArray);
            set => standardFeaturesBLE = new StandardFeaturesBLE(value.ToArray());
        }

        [JsonIgnore]
        public StandardFeaturesBLE StandardFeaturesBLE => new StandardFeaturesBLE(standardFeaturesBLE.StandardFeaturesArray);

        [JsonIgnore]
        public byte NbOfStandardFeatures => standardFeaturesBLE.NbOfStandardFeatures;

        [JsonIgnore]
        public bool IsP5P6 => NbOfStandardFeatures == NbOfStandardFeaturesP5P6;

        [JsonIgnore]
        public bool IsDooku => NbOfStandardFeatures == NbOfStandardFeaturesDooku;

        internal StandardFeatures(byte nbOfStandardFeatures)
        {
            standardFeaturesBLE = StandardFeaturesBLE.Default(nbOfStandardFeatures);
        }

	    /// <summary>
	    /// This constructor is a hack needed to support equality on StandardFeatures inside the JSON session object from company cloud 
	    /// Without this constructor the right constructor would not be used depending on the number of standard features
	    /// </summary>
	    /// <param name="dummy"></param>
        [JsonConstructor]
        public StandardFeatures(int dummy)
        {
        }

        public StandardFeatures(StandardFeaturesBLE standardFeaturesBLEParam)
        {
            var nbOfStandardFeatures = standardFeaturesBLEParam.NbOfStandardFeatures;
            standardFeaturesBLE = StandardFeaturesBLE.Default(nbOfStandardFeatures);

            Buffer.BlockCopy(standardFeaturesBLEParam.StandardFeaturesArray, 0, this.standardFeaturesBLE.StandardFeaturesArray, 0, nbOfStandardFeatures);
        }

	public static StandardFeatures Default(byte nbOfStandardFeatures)
	{
	    if ((nbOfStandardFeatures != NbOfStandardFeaturesP5P6) && (nbOfStandardFeatures != NbOfStandardFeaturesDooku))
	    {
		throw new ArgumentException($"Number of standard features must be either {NbOfStandardFeaturesP5P6} or {NbOfStandardFeaturesDooku}");
	    }
	    return new StandardFeatures(nbOfStandardFeatures);
	}
	    
        public StandardFeatures Clone()
	{
	    return new StandardFeatures(standardFeaturesBLE);
	}

	public bool SanityCheck()
	{
	    if(standardFeaturesBLE.StandardFeaturesArray == null)
	    {
		return false;
	    }

	    if (NbOfStandardFeatures != NbOfStandardFeaturesP5P6 && NbOfStandardFeatures != NbOfStandardFeaturesDooku)
	    {
		return false;
	    }

	    return true;
	}

	public byte this[int index]
	{
	    get { return standardFeaturesBLE[index]; }

	    set
	    {
		standardFeaturesBLE[index] = value;
	    }
	}

	public override string ToString()
	{
	    var sb = new System.Text.StringBuilder();

	    sb.Append("(");

	    for (byte i = 0; i<NbOfStandardFeatures; i++)
	    {
		var featureValue = standardFeaturesBLE[i];

		if (featureValue != StandardFeatureDisabled)
		{
		    sb.AppendFormat("0x{0}", featureValue.ToString("X2"));
		}
		else
		{
		    sb.Append("----");
		}

		// Add space between each value
		if (i < (NbOfStandardFeatures - 1))
		{
		    sb.Append(" ");
		}
	    }

	    sb.Append(")");

	    return sb.ToString();
	}

	/// <summary>
	/// Given a FeatureValue command ID returns the index of the standard feature containing this command ID
	/// returns -1 if not found
	/// </summary>
	/// <param name="commandId">FeatureValue command ID to find in standard feature array</param>
	/// <returns>The index of the standard feature not found or -1 if not found</returns>
	public int FindIndexOfFeatureWithCommandId(byte commandId)
	{
	    var index = -1;

	    for (var i = 0; i < NbOfStandardFeatures; i++)
	    {
		if (standardFeaturesBLE[i] == commandId)
		{
		    index = i;
		    break;
		}
	    }

	    return index;
	}

	/// <summary>
	/// Returns the index of the standard feature that is disabled (or -1 if none found)
	/// </summary>
	/// <returns></returns>
	public int FindIndexOfDisabledFeature()
	{
	    return FindIndexOfFeatureWithCommandId(StandardFeatureDisabled);
	}

	/// <summary>
	/// Value comparison for StandardFeatures object so that all values must be the same
	/// An optimization here is to check first if one of the arrays is not null and only compare values if both aren't null
	/// </summary>
	/// <param name="other"></param>
	/// <returns></returns>
	public bool Equals(StandardFeatures other)
	{
	    if (other == null)
		return false;

	    if (object.ReferenceEquals(this, other))
		return true;

	    return (this.standardFeaturesBLE == other.standardFeaturesBLE);
	}

	public override bool Equals(object obj)
	{
	    var standardFeatures = obj as StandardFeatures;

	    return standardFeatures != null && Equals(standardFeatures);
	}

	public static bool operator ==(StandardFeatures lhs, StandardFeatures rhs)
	{
	    if (((object)lhs == null) || ((object)rhs == null))
		return object.Equals(lhs, rhs);

	    return lhs.Equals(rhs);
	}
	public static bool operator !=(StandardFeatures lhs, StandardFeatures rhs)
	{
	    if (((object)lhs == null) || ((object)rhs == null))
		return !object.Equals(lhs, rhs);

	    return !lhs.Equals(rhs);
	}

	public override int GetHashCode()
	{
	    return this.standardFeaturesBLE.GetHashCode();
	}
    }
}
