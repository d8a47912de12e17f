/*
 * Stores the app's install time under a single key in the platform settings store.
 */
using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Dratavo.Media.Common
{
    public static class Settings
    {
        /// <summary>
        /// Captured once, when the class is first used, so an unset value reads back as that fixed
        /// moment.
        /// </summary>
        private static readonly DateTime InstallDateTimeDefault = DateTime.UtcNow;
        private const string InstallDateTimeKey = "installDateTimeKey";

        private static ISettings AppSettings => CrossSettings.Current;

        public static DateTime InstallDateTime
        {
            get { return AppSettings.GetValueOrDefault(InstallDateTimeKey, InstallDateTimeDefault); }
            set { AppSettings.AddOrUpdateValue(InstallDateTimeKey, value); }
        }
    }
}
