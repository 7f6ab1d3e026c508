using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// The service's secrets: firmware user password, service password, remediation question and
    /// answer, and one password per registered ISV application. Kept in EnrollmentData.
    /// At rest every secret is encrypted with ProtectedData (LocalMachine scope) and written as
    /// base64 under its own name; the SecureString properties are not serialized. Decryption
    /// happens on first use, so reading the XML does not need the machine key.
    /// </summary>
    public class ServiceCredentials
    {
        /// <summary>
        /// Extra entropy so these blobs can't be unprotected as some other program's data.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Intel.EVLEVIA.ServiceManager.Common.ServiceCredentials");

        private readonly object _sync = new object();
        private readonly ProtectedSecret _fwUserPassword = new ProtectedSecret();
        private readonly ProtectedSecret _servicePassword = new ProtectedSecret();
        private readonly ProtectedSecret _remediationAnswer = new ProtectedSecret();
        private List<IsvCredential> _isvCredentials = new List<IsvCredential>();

        public ServiceCredentials()
        {
        }

        public ServiceCredentials(SecureString fwUserPassword, SecureString servicePassword, string remediationQuestion, SecureString remediationAnswer)
        {
            FwUserPassword = fwUserPassword;
            ServicePassword = servicePassword;
            RemediationQuestion = remediationQuestion;
            RemediationAnswer = remediationAnswer;
        }

        #region Secrets

        /// <summary>
        /// Password of the firmware user. Each read returns a new copy; null when none is set.
        /// </summary>
        [XmlIgnore]
        public SecureString FwUserPassword
        {
            get { return _fwUserPassword.Get(); }
            set { _fwUserPassword.Set(value); }
        }

        /// <summary>
        /// The service password. Each read returns a new copy; null when none is set.
        /// </summary>
        [XmlIgnore]
        public SecureString ServicePassword
        {
            get { return _servicePassword.Get(); }
            set { _servicePassword.Set(value); }
        }

        /// <summary>
        /// The remediation question, shown to the user, so kept as plain text.
        /// </summary>
        [XmlElement("RemediationQuestion")]
        public string RemediationQuestion { get; set; }

        /// <summary>
        /// The remediation answer. Each read returns a new copy; null when none is set.
        /// </summary>
        [XmlIgnore]
        public SecureString RemediationAnswer
        {
            get { return _remediationAnswer.Get(); }
            set { _remediationAnswer.Set(value); }
        }

        #endregion

        #region Persisted form

        /// <summary>
        /// FwUserPassword encrypted with ProtectedData.
        /// </summary>
        [XmlElement("FwUserPassword")]
        public byte[] ProtectedFwUserPassword
        {
            get { return _fwUserPassword.Data; }
            set { _fwUserPassword.Data = value; }
        }

        /// <summary>
        /// ServicePassword encrypted with ProtectedData.
        /// </summary>
        [XmlElement("ServicePassword")]
        public byte[] ProtectedServicePassword
        {
            get { return _servicePassword.Data; }
            set { _servicePassword.Data = value; }
        }

        /// <summary>
        /// RemediationAnswer encrypted with ProtectedData.
        /// </summary>
        [XmlElement("RemediationAnswer")]
        public byte[] ProtectedRemediationAnswer
        {
            get { return _remediationAnswer.Data; }
            set { _remediationAnswer.Data = value; }
        }

        /// <summary>
        /// One entry per registered ISV application, each password encrypted with ProtectedData.
        /// </summary>
        [XmlArray("IsvCredentials")]
        [XmlArrayItem("IsvCredential")]
        public List<IsvCredential> IsvCredentials
        {
            get { return _isvCredentials; }
            set { _isvCredentials = value ?? new List<IsvCredential>(); }
        }

        #endregion

        #region Checks

        /// <summary>
        /// True when the given password equals the service password; false when either is missing.
        /// </summary>
        public bool IsServicePasswordOK(ref SecureString servicePassword)
        {
            return Matches(_servicePassword.Data, servicePassword);
        }

        /// <summary>
        /// True when the given answer equals the remediation answer (exact, case-sensitive match);
        /// false when either is missing.
        /// </summary>
        public bool CheckRemediationAnswer(SecureString remediationAnswer)
        {
            return Matches(_remediationAnswer.Data, remediationAnswer);
        }

        /// <summary>
        /// Stores the password of an ISV application, replacing any earlier one for the same id.
        /// </summary>
        public void AddIsvCredentials(string applicationId, SecureString password)
        {
            if (string.IsNullOrEmpty(applicationId))
            {
                throw new ArgumentNullException("applicationId");
            }

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            var credential = new IsvCredential { ApplicationId = applicationId, Password = Protect(password) };
            lock (_sync)
            {
                _isvCredentials.RemoveAll(c => IsSameApplication(c, applicationId));
                _isvCredentials.Add(credential);
            }
        }

        /// <summary>
        /// Forgets the password of an ISV application; an unknown id is ignored.
        /// </summary>
        public void RemoveIsvCredentials(string applicationId)
        {
            lock (_sync)
            {
                _isvCredentials.RemoveAll(c => IsSameApplication(c, applicationId));
            }
        }

        /// <summary>
        /// True when the application is registered and the given password is its password.
        /// </summary>
        public bool IsIsvPasswordOK(string applicationId, ref SecureString password)
        {
            IsvCredential credential;
            lock (_sync)
            {
                credential = _isvCredentials.Find(c => IsSameApplication(c, applicationId));
            }

            return credential != null && Matches(credential.Password, password);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Application ids are GUID strings, so their case does not matter.
        /// </summary>
        private static bool IsSameApplication(IsvCredential credential, string applicationId)
        {
            return credential != null && applicationId != null &&
                   string.Equals(credential.ApplicationId, applicationId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Encrypts a secret for this machine; null stays null.
        /// </summary>
        private static byte[] Protect(SecureString secret)
        {
            if (secret == null)
            {
                return null;
            }

            var plain = ToUnicodeBytes(secret);
            try
            {
                return ProtectedData.Protect(plain, Entropy, DataProtectionScope.LocalMachine);
            }
            finally
            {
                Array.Clear(plain, 0, plain.Length);
            }
        }

        /// <summary>
        /// Decrypts a secret into a read-only SecureString; null stays null.
        /// </summary>
        private static SecureString Unprotect(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            var plain = ProtectedData.Unprotect(data, Entropy, DataProtectionScope.LocalMachine);
            try
            {
                var secret = new SecureString();
                for (var i = 0; i + 1 < plain.Length; i += 2)
                {
                    secret.AppendChar((char)(plain[i] | (plain[i + 1] << 8)));
                }

                secret.MakeReadOnly();
                return secret;
            }
            finally
            {
                Array.Clear(plain, 0, plain.Length);
            }
        }

        /// <summary>
        /// Compares a stored secret with a candidate in constant time, clearing both plain copies.
        /// A secret that can't be decrypted on this machine matches nothing.
        /// </summary>
        private static bool Matches(byte[] data, SecureString candidate)
        {
            if (data == null || candidate == null)
            {
                return false;
            }

            byte[] stored = null;
            byte[] given = null;
            try
            {
                stored = ProtectedData.Unprotect(data, Entropy, DataProtectionScope.LocalMachine);
                given = ToUnicodeBytes(candidate);

                var difference = stored.Length ^ given.Length;
                for (var i = 0; i < stored.Length && i < given.Length; i++)
                {
                    difference |= stored[i] ^ given[i];
                }

                return difference == 0;
            }
            catch (CryptographicException)
            {
                return false;
            }
            finally
            {
                if (stored != null)
                {
                    Array.Clear(stored, 0, stored.Length);
                }

                if (given != null)
                {
                    Array.Clear(given, 0, given.Length);
                }
            }
        }

        /// <summary>
        /// The secret as UTF-16LE bytes, copied straight from unmanaged memory that is then zeroed.
        /// </summary>
        private static byte[] ToUnicodeBytes(SecureString secret)
        {
            var bytes = new byte[secret.Length * 2];
            var pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(secret);
                Marshal.Copy(pointer, bytes, 0, bytes.Length);
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                }
            }

            return bytes;
        }

        /// <summary>
        /// One encrypted secret plus its decrypted in-memory form, decrypted on first read.
        /// </summary>
        private sealed class ProtectedSecret
        {
            private readonly object _sync = new object();
            private byte[] _data;
            private SecureString _cache;

            public byte[] Data
            {
                get
                {
                    lock (_sync)
                    {
                        return _data;
                    }
                }

                set
                {
                    lock (_sync)
                    {
                        _data = value;
                        DropCache();
                    }
                }
            }

            public SecureString Get()
            {
                lock (_sync)
                {
                    if (_cache == null && _data != null)
                    {
                        _cache = Unprotect(_data);
                    }

                    return _cache == null ? null : _cache.Copy();
                }
            }

            public void Set(SecureString value)
            {
                var data = Protect(value);
                lock (_sync)
                {
                    _data = data;
                    DropCache();
                }
            }

            private void DropCache()
            {
                if (_cache != null)
                {
                    _cache.Dispose();
                    _cache = null;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// The password of one registered ISV application, encrypted with ProtectedData.
    /// </summary>
    public class IsvCredential
    {
        public string ApplicationId { get; set; }

        public byte[] Password { get; set; }
    }
}
