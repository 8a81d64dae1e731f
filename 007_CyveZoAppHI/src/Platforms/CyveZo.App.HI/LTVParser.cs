/*
 * Splits a buffer of length-type-value records into a map from type byte to value; each length
 * byte counts the type byte plus the value.
 */
using System;
using System.Collections.Generic;
using CyveZo.App.Common.DataStructures;
using CyveZo.XPlatform.Logging;

namespace CyveZo.App.HI
{
    public class LTVParser
    {
	    protected static readonly global::Common.Logging.ILogger Logger = global::Common.Logging.LogProvider.LogManager.GetLogger<LTVParser>();

	    public static IDictionary<byte,byte[]> Parse(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            
            var dictionary = new Dictionary<byte, byte[]>();
            var idx = 0;
            while (idx < data.Length)
            {
                var len = data[idx];
                //Note; since the value can have 0 bytes of data, a minimum value of 1 is needed for length-handling.
                if (idx + Math.Max(1,(int)len) > data.Length-1)
                {
                    break;
                }
                var type = data[idx+1];
                if (len > 0)
                {
                    var val = ByteHelper.GetRange(data, idx + 2, len - 1);
                    // On a repeated type the first value is kept and later ones are only logged.
                    if (dictionary.ContainsKey(type))
                    {
                        Logger.Warn("Dictionary already contains key={0}",type);
                    }
                    else
                    {
                        dictionary.Add(type, val);
                    }
                }
                idx += len + 1;
            }

            return dictionary;
        }
    }
}
