/*
 * Loads the Common JSON localization resource from Content/UI under the General namespace for a
 * requested language folder. On a China release, an empty folder becomes zh-cn and any English
 * folder becomes the empty folder. A failed load is logged as a warning and skipped, so startup
 * continues without that resource.
 */
using System;
using System.Collections.Generic;
using MvvmCross;
using MvvmCross.Plugin.JsonLocalization;
using Serilog;
using SmartApp.Core.Services.Settings;

namespace SmartApp.Core.Services.Text
{
    public class TextProviderBuilder : MvxTextProviderBuilder
    {
        public TextProviderBuilder()
            : base("General", "Content/UI")
        {
        }

        /// <summary>
        /// A new dictionary is built on every read; add an entry here to load another resource
        /// file.
        /// </summary>
        protected override IDictionary<string, string> ResourceFiles => new Dictionary<string, string>
        {
            { "Common", "Common" }
        };

        public override void LoadResources(string whichLocalizationFolder)
        {
            Log.Logger.Information("Try to use LocalizationFolder: "+whichLocalizationFolder + " ");
            var settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            if(settingsService.IsReleaseVersionToChina)
            {
                if (string.IsNullOrEmpty(whichLocalizationFolder))
                {
                    whichLocalizationFolder = "zh-cn";
                }
                // Order matters: an empty folder has already become zh-cn, so it is not caught
                // here. Values such as "en-US" or "EN" become the empty folder.
                if (whichLocalizationFolder.ToLowerInvariant().StartsWith("en"))
                {
                    whichLocalizationFolder = "";
                }
            }
            foreach (var resourceFile in ResourceFiles)
            {
                try
                {
                    _textLoader.LoadJsonFromResource(_generalNamespaceKey, resourceFile.Key, GetResourceFilePath(whichLocalizationFolder, resourceFile.Value));
                }
                catch (Exception)
                {
                    Log.Logger.Warning("Could not load language "+ GetResourceFilePath(whichLocalizationFolder, resourceFile.Value));
                }
            }
        }
    }
}
