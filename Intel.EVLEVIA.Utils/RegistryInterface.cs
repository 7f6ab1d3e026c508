using System;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// One open registry key at a time, read and written through Microsoft.Win32.Registry.
    /// Every method returns a Win32 error code: 0 on success.
    /// </summary>
    public class RegistryInterface
    {
        public static readonly RegistryHive HkeyLocalMachine = RegistryHive.LocalMachine;
        public static readonly RegistryHive HkeyUsers = RegistryHive.Users;

        private const long ErrorSuccess = 0;
        private const long ErrorFileNotFound = 2;
        private const long ErrorAccessDenied = 5;
        private const long ErrorInvalidHandle = 6;
        private const long ErrorInvalidParameter = 87;
        private const long ErrorCantOpen = 1011;
        private const long ErrorCantRead = 1012;
        private const long ErrorCantWrite = 1013;
        private const long ErrorUnsupportedType = 1630;

        private RegistryKey _key;

        /// <summary>
        /// Opens the key for reading.
        /// </summary>
        public long Open(RegistryHive root, string subKey)
        {
            return Open(root, subKey, false, false, false);
        }

        /// <summary>
        /// Opens the key, closing the one open before. <paramref name="create"/> creates a missing
        /// key, <paramref name="writable"/> opens it for writing, <paramref name="view32"/> opens
        /// the 32-bit registry view. A missing key gives ERROR_FILE_NOT_FOUND.
        /// </summary>
        public long Open(RegistryHive root, string subKey, bool create, bool writable, bool view32)
        {
            Close();
            return Run(ErrorCantOpen, () =>
            {
                using (var baseKey = RegistryKey.OpenBaseKey(root, view32 ? RegistryView.Registry32 : RegistryView.Default))
                {
                    _key = create ? baseKey.CreateSubKey(subKey) : baseKey.OpenSubKey(subKey, writable);
                }

                return _key == null ? ErrorFileNotFound : ErrorSuccess;
            });
        }

        /// <summary>
        /// Reads a string value; a value of another kind gives ERROR_UNSUPPORTED_TYPE.
        /// </summary>
        public long Read(string name, ref string value)
        {
            string result = null;
            var status = ReadValue(name, data =>
            {
                result = data as string;
                return result != null;
            });
            if (status == ErrorSuccess)
            {
                value = result;
            }

            return status;
        }

        /// <summary>
        /// Reads a DWORD value; a value of another kind gives ERROR_UNSUPPORTED_TYPE.
        /// </summary>
        public long ReadInt(string name, ref int value)
        {
            int? result = null;
            var status = ReadValue(name, data =>
            {
                result = data as int?;
                return result.HasValue;
            });
            if (status == ErrorSuccess)
            {
                value = result.Value;
            }

            return status;
        }

        /// <summary>
        /// Writes a DWORD value; the key must have been opened writable.
        /// </summary>
        public long WriteInt(string name, int value)
        {
            if (_key == null)
            {
                return ErrorInvalidHandle;
            }

            return Run(ErrorCantWrite, () =>
            {
                _key.SetValue(name, value, RegistryValueKind.DWord);
                return ErrorSuccess;
            });
        }

        public void Close()
        {
            if (_key != null)
            {
                _key.Close();
                _key = null;
            }
        }

        private long ReadValue(string name, Func<object, bool> take)
        {
            if (_key == null)
            {
                return ErrorInvalidHandle;
            }

            return Run(ErrorCantRead, () =>
            {
                var data = _key.GetValue(name);
                if (data == null)
                {
                    return ErrorFileNotFound;
                }

                return take(data) ? ErrorSuccess : ErrorUnsupportedType;
            });
        }

        /// <summary>
        /// Runs a registry call and turns its exception into the matching Win32 error code.
        /// </summary>
        private static long Run(long ioError, Func<long> call)
        {
            try
            {
                return call();
            }
            catch (SecurityException)
            {
                return ErrorAccessDenied;
            }
            catch (UnauthorizedAccessException)
            {
                return ErrorAccessDenied;
            }
            catch (ObjectDisposedException)
            {
                return ErrorInvalidHandle;
            }
            catch (ArgumentException)
            {
                return ErrorInvalidParameter;
            }
            catch (IOException)
            {
                return ioError;
            }
        }
    }
}
