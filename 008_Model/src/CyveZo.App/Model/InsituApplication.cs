/*
 * Runs an in-situ session on an OTC hearing instrument. Start builds the object, gets the platform
 * binding from the connection manager, resolves the in-situ loader and starts the app, so every
 * other member relies on Start having run first. Tones are sent as command numbers offset by
 * frequency index from a firmware-dependent base.
 */
using System;
using System.Threading.Tasks;
using Common;
using GN = CyveZo.App.HI.GN;

namespace Model
{
  public class InsituApplication : IInsituApplication
  {
    public IHearingInstrument HearingInstrument { get; }

    private readonly int _frequencyCommandBase = 28;
    private readonly int _warbleCommandBase;

    private CyveZo.App.HI.IHIPlatform _platform;
    private GN.GNLoadInSitu _insituApp;

    private readonly IConnectionManager _connectionManager;

    /// <summary>
    /// Protected, so instances normally come from Start, which also fills _platform and _insituApp.
    /// </summary>
    protected InsituApplication(IHearingInstrument hearingInstrument, IConnectionManager connectionManager)
    {
      HearingInstrument = hearingInstrument ?? throw new ArgumentNullException("hearingInstrument");
      _connectionManager = connectionManager ?? throw new System.ArgumentNullException("connectionManager");
      if (!HearingInstrument.Info.IsOTC)
      {
        throw new System.InvalidOperationException("The InsituApplication is only available on OTC formfactor devices");
      }

      var version = HearingInstrumentInfo.GetFirmwareVersion(HearingInstrument.Info.FirmwareRevision);

      // Firmware major 6 and later uses base 28 and older uses 46, so warble commands start at 38
      // or 56.
      _frequencyCommandBase = version.Major >= 0x06 ? 28 : 46;
      _warbleCommandBase = _frequencyCommandBase + 10;
    }

    public static async Task<IInsituApplication> Start(IHearingInstrument hearingInstrument, IConnectionManager connectionManager)
    {
      var insitu = new InsituApplication(hearingInstrument, connectionManager);
      var binding = connectionManager.GetHIPlatformBindingForHI(hearingInstrument);
      insitu._platform = binding?.HIPlatform ?? throw new InvalidStateException("Could not access HI platform binding");
      // The loader must be resolved before StartInSituApp, and Cancel and Exit use the same
      // instance.
      insitu._insituApp = await insitu._platform.Get<GN.GNLoadInSitu>();

      await insitu._insituApp.StartInSituApp();
      return insitu;
    }

    public Task Cancel()
    {
      return _insituApp.InterruptInSitu();
    }

    public Task Exit()
    {
      return _insituApp.StopInSituApp();
    }

    public async Task PlayTone(TimeSpan duration, int frequency, short decibel, bool warble)
    {
      var commandCenter = await _platform.Get<GN.GNInSituCommandCenter>();
      if (commandCenter is null)
      {
        return;
      }

      var frequencyIndex = Array.IndexOf(_frequencies, frequency);
      if (frequencyIndex < 0)
      {
        throw new ArgumentOutOfRangeException("frequency", $"Cannot play frequency {frequency}");
      }
      
      var frequencyCommand = _frequencyCommandBase + frequencyIndex;
      // Example on firmware 6 at 1000 Hz (index 3): the tone command is 31, and the warble command
      // is 42 with warble or 38 without.
      var warbleCommand = _warbleCommandBase + (warble ? frequencyIndex + 1: 0); // +1 for the "No Warble" index
      await commandCenter.StartTone(decibel, (int)duration.TotalMilliseconds, frequencyCommand, warbleCommand);
    }

    public async Task StopTone()
    {
      var commandCenter = await _platform.Get<GN.GNInSituCommandCenter>();
      if (!(commandCenter is null))
      {
        await commandCenter.StopTone();
      }
    }

    public async Task<int> ReadNoiseLevel()
    {
      var noise = await _platform.Get<CyveZo.App.HI.GN.GNGetNoiseLevel>();
      if (noise is null)
      {
        // -1 marks that the noise-level service was unavailable.
        return -1;
      }

      return await noise.ReadNoiseLevel();
    }

    /// <summary>
    /// Order matters, because each frequency's array index is its offset in both command ranges.
    /// </summary>
    private static readonly int[] _frequencies = new int[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
  }
}
