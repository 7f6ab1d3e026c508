using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Unsafe
{
    /// <summary>
    /// SecureString helpers that read the secret's characters: comparison, generation and
    /// encryption of passwords.
    /// </summary>
    public static class SecurityUtilsUnsafe
    {
        /// <summary>
        /// The character sets of a generated password; it holds at least one of each.
        /// </summary>
        private static readonly string[] PasswordCharacterSets =
        {
            "abcdefghijklmnopqrstuvwxyz",
            "ABCDEFGHIJKLMNOPQRSTUVWXYZ",
            "0123456789",
            "!@#$%^&*?~-()",
        };

        /// <summary>
        /// A read-only SecureString of the characters; the caller's array is left as it is. Null gives null.
        /// </summary>
        public static SecureString ConvertToSecureString(char[] value)
        {
            if (value == null)
            {
                return null;
            }

            var copy = (char[])value.Clone();
            return SecurityUtils.ConvertToSecureString(ref copy);
        }

        /// <summary>
        /// A random read-only password of the given length that passes SecurePasswordCheck.
        /// </summary>
        public static SecureString GenerateRandomStrongPassword(int length)
        {
            if (length < PasswordCharacterSets.Length)
            {
                throw new ArgumentOutOfRangeException("length", length, "A strong password needs at least one character of each set.");
            }

            var all = string.Concat(PasswordCharacterSets);
            var chars = new char[length];
            try
            {
                using (var random = new RNGCryptoServiceProvider())
                {
                    for (var i = 0; i < length; i++)
                    {
                        var set = i < PasswordCharacterSets.Length ? PasswordCharacterSets[i] : all;
                        chars[i] = set[RandomIndex(random, set.Length)];
                    }

                    for (var i = length - 1; i > 0; i--)
                    {
                        var j = RandomIndex(random, i + 1);
                        var c = chars[i];
                        chars[i] = chars[j];
                        chars[j] = c;
                    }
                }

                var password = SecurityUtils.ConvertToSecureString(ref chars);
                if (!SecurePasswordCheck(password))
                {
                    password.Dispose();
                    throw new ArgumentOutOfRangeException("length", length, "No strong password has this length.");
                }

                return password;
            }
            finally
            {
                if (chars != null)
                {
                    Array.Clear(chars, 0, chars.Length);
                }
            }
        }

        /// <summary>
        /// The secret's UTF-8 bytes encrypted with the RSA public key (OAEP padding).
        /// </summary>
        public static byte[] SecStringToRSA(SecureString value, RSAParameters publicKey)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var chars = SecurityUtils.ToCharArray(value);
            byte[] bytes = null;
            try
            {
                bytes = Encoding.UTF8.GetBytes(chars);
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.PersistKeyInCsp = false;
                    rsa.ImportParameters(publicKey);
                    return rsa.Encrypt(bytes, true);
                }
            }
            finally
            {
                Array.Clear(chars, 0, chars.Length);
                if (bytes != null)
                {
                    Array.Clear(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// The strong-password rule of SecurityUtils.SecurePasswordCheck.
        /// </summary>
        public static bool SecurePasswordCheck(SecureString password)
        {
            return SecurityUtils.SecurePasswordCheck(password);
        }

        /// <summary>
        /// True when both hold the same characters (or both are null), compared in unmanaged memory
        /// in a time that does not depend on where they differ.
        /// </summary>
        public static bool SecureStringEqual(SecureString first, SecureString second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if (first == null || second == null || first.Length != second.Length)
            {
                return false;
            }

            var firstPointer = IntPtr.Zero;
            var secondPointer = IntPtr.Zero;
            try
            {
                firstPointer = Marshal.SecureStringToGlobalAllocUnicode(first);
                secondPointer = Marshal.SecureStringToGlobalAllocUnicode(second);
                var difference = 0;
                for (var offset = 0; offset < first.Length * sizeof(char); offset++)
                {
                    difference |= Marshal.ReadByte(firstPointer, offset) ^ Marshal.ReadByte(secondPointer, offset);
                }

                return difference == 0;
            }
            finally
            {
                if (firstPointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(firstPointer);
                }

                if (secondPointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(secondPointer);
                }
            }
        }

        /// <summary>
        /// A uniformly drawn index below <paramref name="count"/>.
        /// </summary>
        private static int RandomIndex(RandomNumberGenerator random, int count)
        {
            var bytes = new byte[4];
            var limit = uint.MaxValue - uint.MaxValue % (uint)count;
            uint value;
            do
            {
                random.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            }
            while (value >= limit);

            return (int)(value % (uint)count);
        }
    }
}
