/*
 * Produces localized HTML for a content type and device setting. A subclass supplies the raw
 * markup through Load, and TranslateContent swaps each {key} placeholder for its text from the
 * language binder. HtmlContentFor caches the result per key, so each combination is loaded and
 * translated once per instance.
 */
using System;
using System.Text.RegularExpressions;
using MvvmCross.Localization;
using SmartApp.Core.Services.Connection;
using System.Collections.Generic;

namespace SmartApp.Core.Services.ContentHandler
{
    public abstract class HtmlContentHandlerBase : IHtmlContentHandler
    {
        /// <summary>
        /// Translated HTML keyed by GetCacheKey. Entries are never removed, so a later change in
        /// Load output or language does not show for a key that is already cached.
        /// </summary>
        private Dictionary<string, string> htmlContentCache;
        private Dictionary<string, string> htmlBaseUrlCache;

        public HtmlContentHandlerBase()
        {
            htmlBaseUrlCache = new Dictionary<string, string>();
            htmlContentCache = new Dictionary<string, string>();
        }

        public string HtmlContentFor(HtmlContentType type, ContentSetting deviceContentType)
        {
            var key = GetCacheKey(type, deviceContentType);
            if (!htmlContentCache.ContainsKey(key))
            {
                var content = TranslateContent(type, deviceContentType);
                htmlContentCache.Add(key, content);
            }
            return htmlContentCache[key];
        }

        public virtual string BaseUrlFor(HtmlContentType type)
        {
            return string.Empty;
        }

        public virtual string Load(HtmlContentType type, ContentSetting deviceType)
        {
            return string.Empty;
        }

        private string TranslateContent(HtmlContentType type, ContentSetting deviceType)
        {
            var content = Load(type, deviceType);

            var translator = new MvxLanguageBinder("General", "Common");
            var translations = new Dictionary<string, string>();
            // The lazy match takes the shortest brace pair, so "{A} and {B}" yields "{A}" and
            // "{B}" rather than one span from the first brace to the last.
            var regex = new Regex(@"{(.*?)}");

            foreach (var match in regex.Matches(content))
            {
                var matchStr = match.ToString();
                var key = matchStr.TrimStart('{').TrimEnd('}');

                if (!translations.ContainsKey(matchStr))
                {
                    var translation = translator.GetText(key);
                    // A placeholder whose key has no text is left out of the map, so it stays in
                    // the output unchanged, braces included.
                    if (translation != null)
                    {
                        translations.Add(matchStr, translation);
                    }
                }
            }
            var translated = content;

            foreach (var key in translations.Keys)
            {
                translated = translated.Replace(key, translations[key]);
            }
            return translated;
        }

        private string GetCacheKey(HtmlContentType contentType, ContentSetting deviceType)
        {
            return $"{contentType}_{deviceType}";
        }
    }
}
