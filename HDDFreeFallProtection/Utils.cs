/*
 * Shared helpers for App and FreeFallPage: the error messages App shows when start-up fails, the
 * error dialog, the title bar colours and window size, the protection status the page last set, the
 * sensitivity level kept in the app's local settings, and the page's label texts.
 */
using System;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;

namespace HDDFreeFallProtection
{
    static class Utils
    {
        //Error messages
        public const string regKeysQueryResultErrorString = "The settings helper could not return the free-fall settings.";
        public const string regKeysQueryServiceErrorString = "The connection to the settings helper could not be established.";
        public const string errorTimeoutString = "The application did not start in time.";
        public const string deviceNotFoundString = "No accelerometer with free-fall protection was found.";
        public const string deviceErrorString = "The accelerometer could not be opened.";
        public const string driverErrorString = "The accelerometer driver did not respond.";

        //Labels
        public const string stringEnable = "Enable";
        public const string stringTempDisable = "Temporarily disable";
        public const string stringVersion = "Version";
        public const string stringSensitivity = "Sensitivity";
        public const string stringSensitivityLow = "Low";
        public const string stringSensitivityMedium = "Medium";
        public const string stringSensitivityHigh = "High";

        /// <summary>
        /// Below this width FreeFallPage moves its status panel left by the shortfall. The minimum
        /// window width is 60 less, so at the narrowest the panel sits at 280, just right of the
        /// 240 wide disk image that starts at 40.
        /// </summary>
        public const double MINIMUM_WIDTH = 560;
        private const double MINIMUM_WINDOW_WIDTH = 500;
        private const double WINDOW_HEIGHT = 500;

        /// <summary>
        /// "Enable" or "TempDisable": the status the page found at start and the one last chosen.
        /// </summary>
        public static string Init_Status;
        public static string Current_Status;

        /// <summary>
        /// Key of the sensitivity level in the app's local settings.
        /// </summary>
        private const string SensitivityLevelKey = "SensitivityLevel";
        /// <summary>
        /// The first stop of the slider, where it also stands before a value is set.
        /// </summary>
        private const string SensitivityLevelDefault = "SensitivityHIGH";

        /// <summary>
        /// Shows the message in a dialog; with exit true the app closes once the dialog is dismissed.
        /// Must be called on the UI thread.
        /// </summary>
        public static async void ShowDialog(string title, string message, bool exit)
        {
            await new MessageDialog(message, title).ShowAsync();
            if (exit)
                CoreApplication.Exit();
        }

        public static void InitTitleBar()
        {
            ApplicationViewTitleBar titleBar = ApplicationView.GetForCurrentView().TitleBar;
            titleBar.ForegroundColor = MyColors.Color_TitleBar_Foreground;
            titleBar.BackgroundColor = MyColors.Color_TitleBar_Background;
            titleBar.ButtonForegroundColor = MyColors.Color_TitleBar_Foreground;
            titleBar.ButtonBackgroundColor = MyColors.Color_TitleBar_Background;
        }

        public static void InitWindowSize()
        {
            ApplicationView.PreferredLaunchViewSize = new Size(MINIMUM_WIDTH, WINDOW_HEIGHT);
            ApplicationView.PreferredLaunchWindowingMode = ApplicationViewWindowingMode.PreferredLaunchViewSize;
            ApplicationView.GetForCurrentView().SetPreferredMinSize(new Size(MINIMUM_WINDOW_WIDTH, WINDOW_HEIGHT));
        }

        /// <summary>
        /// "SensitivityHIGH", "SensitivityMEDIUM" or "SensitivityLOW", as last stored.
        /// </summary>
        public static string GetSensitivityLevel()
        {
            return ApplicationData.Current.LocalSettings.Values[SensitivityLevelKey] as string ?? SensitivityLevelDefault;
        }

        public static void SetSensitivityLevel(string level)
        {
            ApplicationData.Current.LocalSettings.Values[SensitivityLevelKey] = level;
        }
    }
}
