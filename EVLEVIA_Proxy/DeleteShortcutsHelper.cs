/*
 * Works out where the product's Start menu folder and desktop shortcut live, so install and
 * uninstall steps can copy or delete them. Both lookups first check whether the configured product
 * name equals the localized default name. For the default name they try each supported language's
 * localized name, first as normalized and then with "(R)" swapped for "®", and stop at the first
 * path that exists. If no variant exists they return a built fallback path, so callers must still
 * check that it exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Utils;

namespace EVLEVIA_Proxy
{
    public static class DeleteShortcutsHelper
    {
        #region Start Menu

        /// <summary>
        /// For a non-default name the result is just directoryPath plus the configured name, with
        /// no existence check. For the default name every candidate sits under a fixed vendor
        /// subfolder. With two supported languages, for example, up to four paths are tested before
        /// the fallback.
        /// </summary>
        private static string GetProductFolderName(string directoryPath)
        {
            var productName = ProductName;
            var productFolder = Path.Combine(directoryPath, productName);

            var foundFolder = false;
            // Only the default name has localized forms, so only then are per-language folders
            // searched.
            if (IsDefaultProductName)
            {
                foreach (var language in LocalizationHelper.SupportedLanguages)
                {
                    productName = LocalizedMessages.GetMessage(MessagesId.ProductName, new CultureInfo(language)).ToLowerReplaceCopyrights();
                    productFolder = Path.Combine(Path.Combine(directoryPath, "Intel"), productName);
                    if (Directory.Exists(productFolder))
                    {
                        foundFolder = true;
                        break;
                    }

                    // Reuses the path just built, so only its "(R)" changes before the second
                    // test.
                    productFolder = productFolder.Replace("(R)", "®");
                    if (Directory.Exists(productFolder))
                    {
                        foundFolder = true;
                        break;
                    }
                }

                if (!foundFolder)
                {
                    // No localized variant exists, so fall back to the current-culture name
                    // without the "®" swap. The returned folder may not exist.
                    productFolder = Path.Combine(Path.Combine(directoryPath, "Intel"), LocalizedMessages.GetMessage(MessagesId.ProductName).ToLowerReplaceCopyrights());
                }
            }

            return productFolder;
        }


        /// <summary>
        /// Start menu folder
        /// </summary>
        public static string StartMenuFolder => GetProductFolderName(WindowsUtils.GetPublicStartDirectory());
        

        #endregion


        #region Desktop shortcut

        /// <summary>
        /// Get the desktop shortcut
        /// </summary>
        /// <param name="directoryPath">desktop path</param>
        /// <returns></returns>
        public static string GetLinkName(string directoryPath)
        {
            // The custom-name branch below changes Resources.Culture for each language, so the
            // caller's culture is saved here and put back once the search ends.
            var previousCulture = Resources.Culture;
            var shortcut = string.Empty;

            var foundLink = false;

            var productName = ProductName;
            if (IsDefaultProductName)
            {
                // First try localized name
                foreach (var language in LocalizationHelper.SupportedLanguages)
                {
                    var modifiedName = LocalizedMessages.GetMessage(MessagesId.ProductName, new CultureInfo(language)).ToLowerReplaceCopyrights();
                    shortcut = Path.Combine(directoryPath, modifiedName + ".lnk");

                    if (File.Exists(shortcut))
                    {
                        foundLink = true;
                        break;
                    }

                    shortcut = shortcut.Replace("(R)", "®");
                    if (File.Exists(shortcut))
                    {
                        foundLink = true;
                        break;
                    }
                }
            }
            else
            {
                foreach (var language in LocalizationHelper.SupportedLanguages)
                {
                    Resources.Culture = new CultureInfo(language);
                    // For a custom name the shortcut is the name plus a suffix read from Resources
                    // in the language being tried. For example, name "Foo" with suffix text S is
                    // tested as "Foo" + S + ".lnk".
                    var modifiedName = productName + Resources.SetupCompleteViewModel_Powered_by_Intel_Small_Business;
                    shortcut = Path.Combine(directoryPath, modifiedName + ".lnk");

                    if (File.Exists(shortcut))
                    {
                        foundLink = true;
                        break;
                    }

                    shortcut = shortcut.Replace("(R)", "®");
                    if (File.Exists(shortcut))
                    {
                        foundLink = true;
                        break;
                    }
                }
            }

            // Restored before the fallback, so the fallback suffix below comes from the caller's
            // culture.
            Resources.Culture = previousCulture;

            if (!foundLink)
            {
                // Fallback when no variant exists. The default name is the configured name, not
                // normalized, with "®" turned into "(R)". A custom name gets the current-culture
                // suffix. The returned path may not exist.
                var englishProductName = IsDefaultProductName ? ProductName.Replace("®", "(R)") : ProductName + Resources.SetupCompleteViewModel_Powered_by_Intel_Small_Business.Replace("(R)", "®");
                shortcut = Path.Combine(directoryPath, englishProductName + ".lnk");
            }
            return shortcut;

        }

        #endregion
        /// <summary>
        /// is the product name the default one
        /// </summary>
        public static bool IsDefaultProductName => ProductName.ToLowerReplaceCopyrights().Equals(LocalizedMessages.GetMessage(MessagesId.ProductName).ToLowerReplaceCopyrights(), StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Product name from configuration
        /// </summary>
        public static string ProductName => GlobalApplicationInfo.ProductName;

    }
}
