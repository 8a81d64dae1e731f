/*
 * Presents the active program's slice of the shared all-gain-data buffer as this property's data,
 * choosing the layout by buffer length: 132 bytes hold 12 bytes per program, 117 bytes hold 13 per
 * program, and 24 bytes are taken whole. Reads rebuild the slice and notify listeners, and after
 * the first read a subscription to the active-program property rebuilds it whenever the program
 * changes or is written. Writes patch the slice back into the cached shared buffer before the base
 * write, and the gain-info methods convert by the same lengths.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using CyveZo.App.HI.BaseTypes;
using BLE;

namespace CyveZo.App.HI.GN
{
    public class GNGainDataP6 : GNGainData
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNGainDataP6>();
        /// <summary>
        /// Guards the one-time subscription to the active-program property so repeated reads do not
        /// add duplicate handlers.
        /// </summary>
        private bool didAttachListener = false; 

        public override async Task<byte[]> InternalRead()
        {
            try
            {
                var gnAllGainData = await platform.Get<GNAllGainData>();
                var gnActiveProgram = await platform.Get<GNCurrentActiveProgram>();

                // Only on the first read is the active program read from the device before
                // subscribing; later reads use its current value.
                if (!this.didAttachListener)
                {
                    this.didAttachListener = true;
                    await gnActiveProgram.InternalRead();
                    gnActiveProgram.OnPropertyChanged += this.PropertyChanged;
                    gnActiveProgram.OnPropertyWritten += this.PropertyChanged;
                }

                var allGainData = await gnAllGainData.InternalRead();
                var program = gnActiveProgram.GetCurrentActiveProgram();

                // Twelve zero bytes remain the result when the shared buffer is null or has none
                // of the three known lengths.
                var tmpData = new byte[12];

                if (allGainData != null)
                {
                    if (allGainData.Length == 132)
                    {
                        // For program 2 this copies bytes 24 to 35.
                        Array.Copy(allGainData, program * 12, tmpData, 0, 12);
                    }
                    else if (allGainData.Length == 117)
                    {
                        //Dooku+
                        tmpData = new byte[14];
                        // The 14-byte form puts the program number first, then its 13 bytes;
                        // program 2 takes bytes 26 to 38.
                        tmpData[0] = program;
                        Array.Copy(allGainData, program * 13, tmpData, 1, 13);
                    }
                    else if (allGainData.Length == 24)
                    {
                        //Wolverine
                        tmpData = new byte[24];
                        Array.Copy(allGainData, 0, tmpData, 0, 24);
                    }
                }

                Data = tmpData;
                NotifyListeners(this);

            }
            catch (BLEDeviceException ex)
            {
                // Only device errors are swallowed; Data then keeps its previous value and is
                // returned as is.
                logger.Error(ex, "Ignoring that we could not read the gain data");
            }
            return Data;
        }

        public override bool MiddleSupported
        {
            get { return true; }
        }

        public override bool CutoffFrequencySelectorSupported
        {
            get { return false; }
        }

        public override bool CrossoverFrequencySelectorsSupported
        {
            get { return true; }
        }

        public override async Task InternalWrite(byte[] data)
        {
            var gnAllGainData = await platform.Get<GNAllGainData>();
            var gnActiveProgram = await platform.Get<GNCurrentActiveProgram>();

            // When the shared buffer has never been read there is nothing to patch, and only the
            // base write happens.
            if (gnAllGainData.Data != null)
            {
                var activeProgram = gnActiveProgram.GetCurrentActiveProgram();
                var allGainData = gnAllGainData.Data;
                if (allGainData.Length == 132)
                {
                    // Writes the 12-byte slice back at the active program's offset, the inverse of
                    // the copy in InternalRead.
                    Array.Copy(data, 0, allGainData, activeProgram * 12, 12);
                }
                else if (allGainData.Length == 117)
                {
                    //Dooku+
                    if (data.Length != 14)
                    {
                        data = new byte[14];
                    }
                    // Byte 0 of the 14-byte form is the program number and is skipped; the active
                    // program decides the offset.
                    Array.Copy(data, 1, allGainData, activeProgram * 13, 13);
                }
                else if (allGainData.Length == 24)
                {
                    //Wolverine
                    Array.Copy(data, 0, allGainData, 0, 24);
                }
                gnAllGainData.Data = allGainData;
            }

            await base.InternalWrite(data);
        }

        /// <summary>
        /// Runs on active-program change or write notifications and repeats the InternalRead slice
        /// logic, so Data follows the newly selected program; device errors are dropped.
        /// </summary>
        private async void PropertyChanged(IHIProperty property)
        {
            try
            {
                var gnAllGainData = await platform.Get<GNAllGainData>();
                var gnActiveProgram = await platform.Get<GNCurrentActiveProgram>();

                if (!this.didAttachListener)
                {
                    this.didAttachListener = true;
                    gnActiveProgram.OnPropertyChanged += this.PropertyChanged;
                }

                var allGainData = await gnAllGainData.InternalRead();
                var program = gnActiveProgram.GetCurrentActiveProgram();

                var tmpData = new byte[12];

                if (allGainData != null)
                {
                    if (allGainData.Length == 132)
                    {
                        Array.Copy(allGainData, program * 12, tmpData, 0, 12);
                    }
                    else if (allGainData.Length == 117)
                    {
                        //Dooku+
                        tmpData = new byte[14];
                        tmpData[0] = program;
                        Array.Copy(allGainData, program * 13, tmpData, 1, 13);
                    }
                    else if (allGainData.Length == 24)
                    {
                        //Wolverine
                        tmpData = new byte[24];
                        Array.Copy(allGainData, 0, tmpData, 0, 24);
                    }
                }
                
                Data = tmpData;
                NotifyListeners(this);
            }
            catch (BLEDeviceException)
            {
                // The device could not be reached; ignore this activation
            }
        }

        public override GainInfoBLE GetGainInfo()
        { 
            // Chooses the decoder by Data length: 24 and 14 bytes have their own, and any other
            // length, including the 12-byte slice, uses the default one.
            if (Data?.Length == 24)
            {//Wolverine
                return GainDataUtility.CreateGainInfoFromGainDataWolverine(Data);
            }
            else if (Data?.Length == 14)
            {//Dooku+
                // Drops the leading program number before decoding the 13 gain bytes.
                byte[] data = new byte[13];
                Array.Copy(Data, 1, data, 0, 13);
                return GainDataUtility.CreateGainInfoFromGainDataDooku(data);
            }
            return GainDataUtility.CreateGainInfoFromGainDataP6(Data);
        }

        public override async Task SetGainInfo(GainInfoBLE value)
        {
            // OTC values use their own encoder; values flagged IsDooku get the active program
            // number prepended so the write matches the 14-byte form InternalWrite expects.
            if(value.IsOTC)
            {
                await Write(GainDataUtility.CreateGainDataFromGainInfoOTC(value));
            }
            else if (value.IsDooku)
            {
                var gainData = GainDataUtility.CreateGainDataFromGainInfo(value);
                var writeArr = new byte[gainData.Length + 1];
                var activeProgram = await platform.Get<GNCurrentActiveProgram>();
                writeArr[0] = activeProgram.GetCurrentActiveProgram();
                Array.Copy(gainData, 0, writeArr, 1, gainData.Length);
                await Write(writeArr);
            }
            else
            {
                await Write(GainDataUtility.CreateGainDataFromGainInfo(value));
            }
        }
    }
}
