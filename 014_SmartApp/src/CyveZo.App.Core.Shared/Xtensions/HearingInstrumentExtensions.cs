/*
 * A null instrument counts as supported. Otherwise, the model number is mapped to a sound
 * processor model and the feature configuration decides.
 */
using SmartApp.Core.Interfaces;
using Model;

namespace SmartApp.Core.Extensions
{
    public static class HearingInstrumentExtensions
    {
        public static bool IsHearingInstrumentSupported(this IHearingInstrument hearingInstrument, IFeatureConfiguration featureConfiguration)
        {
            return hearingInstrument == null ||
                   featureConfiguration.IsSoundProcessorModelSupported(Constants.GetSoundProcessorModelFromDeviceModel(hearingInstrument.Info.ModelNumber));
        }
    }
}
