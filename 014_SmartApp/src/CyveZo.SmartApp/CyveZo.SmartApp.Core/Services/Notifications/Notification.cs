/*
 * Holds one notification whose title and description start as localization keys. Translate
 * replaces Title and Description with text from the language binder. FormatDescription then fills
 * placeholders in that translated Description. Clone gives the copy its own list of content
 * settings.
 */
using MvvmCross.Localization;
using SmartApp.Core.Services.Connection;
using System;
using System.Collections.Generic;

namespace SmartApp.Core.Services.Notifications
{
    public class Notification
    {
        public Notification(
            string id,
            string titleKey,
            string descriptionKey,
            NotificationType notificationType,
            List<ContentSetting> availableFor)
        {
            this.Id = id;
            this.TitleKey = titleKey;
            this.DescriptionKey = descriptionKey;
            this.NotificationType = notificationType;
            this.AvailableFor = availableFor;
        }

        public string Id { get; }

        public string Title { get; set; }

        public string TitleKey { get; }

        public string Description { get; set; }

        public string DescriptionKey { get; }

        public NotificationType NotificationType { get; }

        public List<ContentSetting> AvailableFor { get; }

        /// <summary>
        /// Works on whatever Description holds, so call it after Translate. With Description "{0}
        /// of {1}" and arguments "2" and "5", the result is "2 of 5". A FormatException, such as an
        /// index beyond the arguments, leaves Description as it was.
        /// </summary>
        public void FormatDescription(params string[] args)
        {
            try
            {
                this.Description = string.Format(Description, args);
            }
            catch (FormatException)
            {
            }
        }

        /// <summary>
        /// A null or empty key leaves the matching text unchanged, including any value set earlier.
        /// </summary>
        public void Translate(IMvxLanguageBinder languageBinder)
        {
            if (!string.IsNullOrEmpty(this.TitleKey))
            {
                this.Title = languageBinder.GetText(this.TitleKey);
            }

            if (!string.IsNullOrEmpty(this.DescriptionKey))
            {
                this.Description = languageBinder.GetText(this.DescriptionKey);
            }
        }

        /// <summary>
        /// Copies Description but not Title, so the copy's Title stays null until Translate is
        /// called on it.
        /// </summary>
        public Notification Clone()
        {
            return new Notification(
                this.Id,
                this.TitleKey,
                this.DescriptionKey,
                this.NotificationType,
                new List<ContentSetting>(this.AvailableFor))
            { Description = this.Description };
        }
    }
}
