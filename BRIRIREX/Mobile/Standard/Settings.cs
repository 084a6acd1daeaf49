using System;
using Xamarin.Forms;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Every read and write goes through the platform store, so values persist across app
        /// restarts.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants

        private class P
        {
            public const string SyncPending = "syncpending";
            public const string LastSync = "lastsync";
        }

        #endregion


        public static bool SyncPending
        {
            get
            {
                // Defaults to false when the key has never been written, so a fresh install does
                // not force a sync by this flag alone.
                return AppSettings.GetValueOrDefault(P.SyncPending, false);
            }

            set
            {
                AppSettings.AddOrUpdateValue(P.SyncPending, value);
            }
        }

        public static DateTime LastSync
        {
            get
            {
                // DateTime.MinValue when never synced, which is always more than a day ago and so
                // counts as stale.
                return AppSettings.GetValueOrDefault(P.LastSync, DateTime.MinValue);
            }

            set
            {
                AppSettings.AddOrUpdateValue(P.LastSync, value);
            }
        }
    }
}
