/*
 * Holds an attenuation as raw property bytes, either one byte alone or a program index followed by
 * the attenuation. The current active program is fetched from the platform once and cached. When
 * the held data has the two-byte form, every outgoing payload gets that index as its first byte.
 * Writes that repeat the held bytes are dropped before reaching the base property.
 */
namespace CyveZo.App.HI
{
    using CyveZo.App.HI.GN;
    using System;
    using System.Threading.Tasks;

    public class AttenuationProperty : CyveZo.App.HI.Platform.PlatformProperty
    {
        /// <summary>
        /// Loaded lazily on first need, by whichever method gets there first, then reused.
        /// </summary>
        private GNCurrentActiveProgram currentProgram;

        public byte GetAttenuation()
        {
            if (Data == null || Data.Length == 0)
                return 0;

            // The two-byte form is index then attenuation, so {2, 7} yields 7; any other non-empty
            // length reads the first byte.
            if (Data.Length == 2)
                return Data[1];

            return Data[0];
        }

        public async Task SetAttenuation(byte attenuation)
        {
            if (currentProgram == null)
                currentProgram = await platform.Get<GNCurrentActiveProgram>();

            // The payload's length follows the form of the data already held, so a property never
            // read yet gets the one-byte form.
            if (Data != null && Data.Length == 2)
                await Write(new byte[] { currentProgram.GetCurrentActiveProgram(), attenuation });
            else await Write(new byte[] { attenuation });
        }

        public override async Task<byte[]> InternalRead()
        {
            // Loads the program before the base read, so later calls normally find it cached.
            if (currentProgram == null)
                currentProgram = await platform.Get<GNCurrentActiveProgram>();
            return await base.InternalRead();
        }

        public byte GetProgramIndex()
        {
            // In the two-byte form the index comes from the data itself; otherwise the cached
            // program answers, waited on synchronously if not loaded yet.
            if (Data != null && Data.Length == 2)
                return Data[0];
            if (currentProgram == null)
                currentProgram = platform.Get<GNCurrentActiveProgram>().Result;

            return currentProgram.GetCurrentActiveProgram();
        }

        public override string ToString()
        {
            return GetAttenuation().ToString();
        }

        public async override Task Write(byte[] data)
        {
            if(Data != null && Data.Length == 2)
            {
                if(currentProgram == null) currentProgram = await platform.Get<GNCurrentActiveProgram>();
                // Overwrites the first byte of the caller's array in place.
                data[0] = currentProgram.GetCurrentActiveProgram();
            }
            await base.Write(data);
        }

        public async override Task InternalWrite(byte[] data)
        {
            if(data != null && Data != null)
            {
                // A payload equal to the held bytes is skipped, e.g. {3, 12} over held {3, 12}
                // writes nothing.
                if (data.Length == 1 && Data.Length == 1 && data[0] == Data[0])
                    return;
                if (data.Length == 2 && Data.Length == 2 && data[0] == Data[0] && data[1] == Data[1])
                    return;
            }
            await base.InternalWrite(data);
        }

    }
}
