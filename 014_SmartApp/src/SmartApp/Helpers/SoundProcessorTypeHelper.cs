using SmartApp.Core.Services.Connection;

namespace SmartApp.Core.Helpers
{
    public static class SoundProcessorTypeHelper
    {
        /// <summary>
        /// The family of a sound processor from the model its device reports.
        /// </summary>
        public static SoundProcessorFamily ResolveFromDeviceModel(string deviceModel) =>
            Constants.GetSoundProcessorFamilyFromSoundProcessorModel(Constants.GetSoundProcessorModelFromDeviceModel(deviceModel));
    }
}
