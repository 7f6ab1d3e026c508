using System;
using System.Security.Cryptography;
using System.Text;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// String helpers shared by the service and the applications.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Each copyright mark, lower-cased, and the spelling it is replaced with.
        /// </summary>
        private static readonly string[][] CopyrightMarks =
        {
            new[] { "®", "(R)" }, new[] { "(r)", "(R)" },
            new[] { "™", "(TM)" }, new[] { "(tm)", "(TM)" },
            new[] { "©", "(C)" }, new[] { "(c)", "(C)" },
        };

        /// <summary>
        /// True when the string is null, empty or only white space.
        /// </summary>
        public static bool IsTrimmedStringNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value) || value.Trim().Length == 0;
        }

        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The string without leading and trailing white space.
        /// </summary>
        public static string TrimStringWhiteSpace(string value)
        {
            return value.Trim();
        }

        /// <summary>
        /// The first <paramref name="length"/> hex digits of the SHA-256 hash of the UTF-8 string:
        /// the same input always gives the same name.
        /// </summary>
        public static string GetHashString(string value, int length)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    text.Append(b.ToString("X2"));
                }

                return text.ToString(0, Math.Min(length, text.Length));
            }
        }

        /// <summary>
        /// Lower-cases the string and writes every copyright mark one way: ® and (r) become (R),
        /// ™ and (tm) become (TM), © and (c) become (C). Names that differ only in case or in the
        /// spelling of their marks give the same result.
        /// </summary>
        public static string ToLowerReplaceCopyrights(this string value)
        {
            if (value == null)
            {
                return null;
            }

            var result = value.ToLowerInvariant();
            foreach (var mark in CopyrightMarks)
            {
                result = result.Replace(mark[0], mark[1]);
            }

            return result;
        }
    }
}
