using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// The languages the program's messages are available in.
    /// </summary>
    public static class LocalizationHelper
    {
        /// <summary>
        /// The language of the messages built into Intel.EVLEVIA.Utils.dll.
        /// </summary>
        private const string NeutralLanguage = "en-US";

        /// <summary>
        /// Culture names: en-US, plus each culture folder beside this assembly that holds its
        /// satellite resources (e.g. de-DE/Intel.EVLEVIA.Utils.resources.dll).
        /// </summary>
        public static IEnumerable<string> SupportedLanguages
        {
            get
            {
                var languages = new List<string> { NeutralLanguage };
                var assembly = typeof(LocalizationHelper).Assembly;
                var folder = Path.GetDirectoryName(assembly.Location);
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    return languages;
                }

                var satellite = assembly.GetName().Name + ".resources.dll";
                foreach (var directory in Directory.GetDirectories(folder))
                {
                    var name = Path.GetFileName(directory);
                    if (File.Exists(Path.Combine(directory, satellite)) && IsCultureName(name) &&
                        !languages.Contains(name, StringComparer.OrdinalIgnoreCase))
                    {
                        languages.Add(name);
                    }
                }

                return languages;
            }
        }

        private static bool IsCultureName(string name)
        {
            try
            {
                return !CultureInfo.GetCultureInfo(name).Equals(CultureInfo.InvariantCulture);
            }
            catch (CultureNotFoundException)
            {
                return false;
            }
        }
    }
}
