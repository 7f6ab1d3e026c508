/*
 * Picks and loads one of three approved WPF theme resource dictionaries and merges it into an
 * application or a control. Without a "theme" app setting, the background color in the hybrid
 * settings decides when present, else the saved UI preferences, else the first approved theme.
 * GetThemeResourceDictionary validates the name, loads the shared UI assembly from the executing
 * assembly's folder and loads the theme XAML from it as a component.
 */
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Utils;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Intel.EVLEVIA.UI.Services
{
    static class ThemeService
    {
        public static void ApplyDefaultTheme(this Application app)
        {
            string theme = ConfigurationManager.AppSettings["theme"];
            if (string.IsNullOrEmpty(theme))
            {
                theme = ApprovedTheme[0];
                var data = HybridCommonSettingData.Load();
                if (null != data && data.BackgroundColorExists)
                {
                    // A background color of 0 selects the black-and-red theme; any other value, or
                    // none, keeps the light theme.
                    if (null != data.BackgroundColor && (int) data.BackgroundColor == 0)
                        theme = ApprovedTheme[2];

                }
                else
                {
                    bool missing;
                    var preferences = UiSettingsData.Load(out missing);
                    // Dark selects the dark theme; any other preference gives light, and missing
                    // preferences keep the light default.
                    if (!missing)
                        theme = preferences.BackgroundColor == BackgroundColorTheme.Dark ? ApprovedTheme[1] : ApprovedTheme[0];
                }
            }

            app.ApplyTheme(theme);
        }

        public static void ApplyTheme(this Application app, string theme)
        {
            ResourceDictionary res = GetThemeResourceDictionary(theme);
            if (res == null) return;

            // Both the merged and the application's own resources are cleared, so only the theme
            // dictionary remains.
            app.Resources.MergedDictionaries.Clear();
            app.Resources.Clear();
            app.Resources.MergedDictionaries.Add(res);
        }


        /// <summary>
        /// Same selection as the Application overload, applied to a single control.
        /// </summary>
        public static void ApplyDefaultTheme(this ContentControl control)
        {
            string theme = ConfigurationManager.AppSettings["theme"];
            if (string.IsNullOrEmpty(theme))
            {
                theme = ApprovedTheme[0];
                var data = HybridCommonSettingData.Load();
                if (null != data && data.BackgroundColorExists)
                {
                    if (null != data.BackgroundColor && (int)data.BackgroundColor == 0)
                        theme = ApprovedTheme[2];

                }
                else
                {
                    bool missing;
                    var preferences = UiSettingsData.Load(out missing);
                    if (!missing)
                        theme = preferences.BackgroundColor == BackgroundColorTheme.Dark ? ApprovedTheme[1] : ApprovedTheme[0];
                }
            }

            control.ApplyTheme(theme);
        }

        public static void ApplyTheme(this ContentControl control, string theme)
        {
            ResourceDictionary res = GetThemeResourceDictionary(theme);
            if (res == null) return;

            control.Resources.MergedDictionaries.Clear();
            control.Resources.MergedDictionaries.Add(res);
            // After the control's dictionaries are swapped, the theme is also applied to the
            // current Application.
            control.UpdateLayout();

            ApplyTheme(Application.Current, theme);
        }

        public static ResourceDictionary GetThemeResourceDictionary(string themeName)
        {
            // Bad names throw; a null return only comes from a failure locating the UI assembly or
            // a component that is not a ResourceDictionary.
            if(string.IsNullOrEmpty(themeName))
                throw new ArgumentNullException("themeName");
            
            // Only a whole approved name passes; the XAML load further down uses that exact text.
            bool exist = ApprovedTheme.Where(n => n == themeName).Count() > 0;
            if (!exist)
                throw new InvalidOperationException(string.Format("{0} is an invalid theme name.", themeName));

            // For example "TreasureLakesDark" becomes
            // "/Intel.EVLEVIA.Common.UI;component/Theme/TreasureLakesDark.xaml".
            string assemblyUri = string.Format("/Intel.EVLEVIA.Common.UI;component/Theme/{0}.xaml", themeName);
            var uri = new Uri(assemblyUri, UriKind.Relative);

            string cmnFullName;
            try
            {
                cmnFullName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (cmnFullName == null)
                    return null;
                cmnFullName = Path.Combine(cmnFullName, "Intel.EVLEVIA.Common.UI.dll");
            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Error(e);
                return null;
            }

            // The shared UI assembly is loaded from the application folder before LoadComponent
            // resolves the relative component URI.
            Assembly.LoadFrom(cmnFullName);
            return Application.LoadComponent(uri) as ResourceDictionary;
        }

        /// <summary>
        /// Order matters: ApplyDefaultTheme uses index 0 for light, 1 for dark and 2 for
        /// black-and-red.
        /// </summary>
        private static readonly string[] ApprovedTheme = { "TreasureLakesLight", "TreasureLakesDark", "TreasureLakesBlackAndRed" };
    }
}
