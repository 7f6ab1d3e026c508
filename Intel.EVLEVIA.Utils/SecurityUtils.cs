using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// Conversions between SecureString and plain text, and the strong-password rule.
    /// </summary>
    public static class SecurityUtils
    {
        private const int MinimumPasswordLength = 8;
        private const int MaximumPasswordLength = 32;

        /// <summary>
        /// Printable characters a password may not hold.
        /// </summary>
        private const string ForbiddenPasswordCharacters = "\",:";

        /// <summary>
        /// The secret as a managed string; null for null.
        /// </summary>
        public static string ConvertToString(SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            var pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(pointer, value.Length);
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                }
            }
        }

        /// <summary>
        /// A read-only SecureString of the characters; the array is then zeroed and the caller's
        /// reference set to null. Null gives null.
        /// </summary>
        public static SecureString ConvertToSecureString(ref char[] value)
        {
            if (value == null)
            {
                return null;
            }

            var result = new SecureString();
            foreach (var c in value)
            {
                result.AppendChar(c);
            }

            result.MakeReadOnly();
            Array.Clear(value, 0, value.Length);
            value = null;
            return result;
        }

        /// <summary>
        /// A read-only SecureString of the text; null gives null.
        /// </summary>
        public static SecureString ConvertToSecureString(string value)
        {
            return ConvertToSecureString(value, true);
        }

        /// <summary>
        /// A SecureString of the text, read-only when <paramref name="makeReadOnly"/> is true; null gives null.
        /// </summary>
        public static SecureString ConvertToSecureString(string value, bool makeReadOnly)
        {
            if (value == null)
            {
                return null;
            }

            var result = new SecureString();
            foreach (var c in value)
            {
                result.AppendChar(c);
            }

            if (makeReadOnly)
            {
                result.MakeReadOnly();
            }

            return result;
        }

        /// <summary>
        /// The secret's characters in a new array the caller should zero after use; null for null.
        /// </summary>
        public static char[] ToCharArray(SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            var result = new char[value.Length];
            var pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
                Marshal.Copy(pointer, result, 0, result.Length);
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                }
            }

            return result;
        }

        /// <summary>
        /// The firmware's strong-password rule: 8 to 32 printable ASCII characters, no space, no
        /// " , or :, with at least one lower-case letter, one upper-case letter, one digit and one
        /// symbol (a character that is none of these and not _).
        /// </summary>
        public static bool SecurePasswordCheck(SecureString password)
        {
            var chars = ToCharArray(password);
            if (chars == null)
            {
                return false;
            }

            try
            {
                if (chars.Length < MinimumPasswordLength || chars.Length > MaximumPasswordLength)
                {
                    return false;
                }

                bool lower = false, upper = false, digit = false, symbol = false;
                foreach (var c in chars)
                {
                    if (c <= ' ' || c > '~' || ForbiddenPasswordCharacters.IndexOf(c) >= 0)
                    {
                        return false;
                    }

                    if (c >= 'a' && c <= 'z')
                    {
                        lower = true;
                    }
                    else if (c >= 'A' && c <= 'Z')
                    {
                        upper = true;
                    }
                    else if (c >= '0' && c <= '9')
                    {
                        digit = true;
                    }
                    else if (c != '_')
                    {
                        symbol = true;
                    }
                }

                return lower && upper && digit && symbol;
            }
            finally
            {
                Array.Clear(chars, 0, chars.Length);
            }
        }
    }
}
