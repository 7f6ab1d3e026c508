/*
 * Checks Authenticode signatures on files and records who signed them. VerifyFileTrust marshals a
 * file-info block, a data block and the action GUID into unmanaged memory and calls
 * WinVerifyTrust, freeing that memory whatever the outcome. GetFileSignature runs that check
 * first, and only when it passes reads the signing certificate, builds its chain to find the root
 * thumbprint and hashes the file contents into a FileCertInfo. FileCertInfo then compares two such
 * records either strictly or, when the chain could not be completed offline, by signer thumbprint
 * and file hash.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace Intel.EVLEVIA.Security.Authenticode
{
    /// <summary>
    /// Record filled in by Authenticode.GetFileSignature. Its comparison methods decide whether two
    /// records show the same signer.
    /// </summary>
    public class FileCertInfo
    {
        public string Subject { get; set; }
        public string SubjectThumbprint { get; set; }
        /// <summary>
        /// Set only for signed files, as dash-separated hex from GetFileHash; null when the file is
        /// unsigned or could not be read.
        /// </summary>
        public string FileHash { get; set; }
        /// <summary>
        /// Thumbprint of the last chain element; stays null when neither the machine nor the user
        /// chain build succeeds.
        /// </summary>
        public string RootThumbprint { get; set; }
        /// <summary>
        /// True only when WinVerifyTrust returned 0 and the signing certificate then loaded without
        /// throwing.
        /// </summary>
        public bool IsSign { get; set; }
        public bool FileExist { get; set; }
        public bool IsCompromised { get; set; }
        public bool RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat { get; set; } // If there is sign and we couldn't get fResut == 0; we consider it ok.


        /// <summary>
        /// Compares between two autenticodeCertInfo
        /// </summary>
        /// <param name="fileCertInfo"></param>
        /// <returns></returns>
        public bool IsSignatureEqual(FileCertInfo fileCertInfo)
        {
            // String == is ordinal, so case differences make records unequal; two unsigned records
            // with null Subject and RootThumbprint compare equal.
            return fileCertInfo != null && Subject == fileCertInfo.Subject && fileCertInfo.IsSign == IsSign && fileCertInfo.RootThumbprint == RootThumbprint;
        }

        /// <summary>
        /// Return true if a partial signature verification is possible.
        /// </summary>
        /// <param name="fileCertInfo"></param>
        /// <returns></returns>
        private bool IsSignaturePartiallyEqual(FileCertInfo fileCertInfo)
        {
            // Subject and IsSign must always match. Beyond that, either the roots match or, only
            // when this record's offline flag is set, signer thumbprint and file hash both match.
            // For example, a root of null here against R there still passes if both thumbprints
            // are T and both hashes are H. The argument's own flag is not consulted.
            return fileCertInfo != null && (Subject == fileCertInfo.Subject && fileCertInfo.IsSign == IsSign && //During KB the certificate is OK and provided sign.
                                           (
                                           (RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat && SubjectThumbprint == fileCertInfo.SubjectThumbprint && FileHash == fileCertInfo.FileHash) || // Compare by Subject, File and SubjectThumbprint(From file); This is only true if there was no network and we where ok with that.
                                           fileCertInfo.RootThumbprint == RootThumbprint));                                 // or Subject + RootSubject is ok. 
        }

        /// <summary>
        /// Used when on our release to save the SubjectThumbprint and FileHash. This is for just a single
        /// </summary>
        /// <param name="fileCertInfo"></param>
        /// <returns></returns>
        public bool IsSignaturePartiallyEqualAndUpdate(FileCertInfo fileCertInfo)
        {
            // The argument gets this record's thumbprint and hash only when it has neither and the
            // strict comparison already holds. In that case the result below is true, and the
            // copied values let later offline comparisons against that record succeed.
            if (fileCertInfo.FileHash == null && fileCertInfo.SubjectThumbprint == null && IsSignatureEqual(fileCertInfo))
            {
                fileCertInfo.SubjectThumbprint = SubjectThumbprint;
                fileCertInfo.FileHash = FileHash;
            }
            return IsSignaturePartiallyEqual(fileCertInfo);
        }

    }

    public class Authenticode
    {
        public static readonly string IntelHash = "F19B68BEB4ACB3F92AFD1008F2456FBC28FCC49C";

        /// <summary>
        /// Managed mirror of the native file-info block; field order and types must follow the
        /// native layout because StructureToPtr copies it field by field.
        /// </summary>
        private struct WINTRUST_FILE_INFO : IDisposable
        {
            public UInt32 CbStruct;

            /// <summary>
            /// LPTStr makes StructureToPtr place a native copy of the path in unmanaged memory,
            /// which DestroyStructure later releases.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public String PcwszFilePath;
            public IntPtr HFile;
            public IntPtr PgKnownSubject;

            #region IDisposable Implementation
            public void Dispose()
            {
                // Frees the subject GUID only when one was allocated; VerifyFileTrust always
                // leaves it zero.
                if (IntPtr.Zero != PgKnownSubject)
                {
                    Marshal.DestroyStructure(PgKnownSubject, typeof(Guid));
                    Marshal.FreeHGlobal(PgKnownSubject);
                }
            }
            #endregion IDisposable Implementation
        }

        private struct WINTRUST_DATA : IDisposable
        {
            public UInt32 CbStruct;
            public IntPtr PPolicyCallbackData;
            public IntPtr PSipClientData;
            public UInt32 DwUiChoice;
            public UInt32 FdwRevocationChecks;
            public UInt32 DwUnionChoice;
            public IntPtr PFile;
            public UInt32 DwStateAction;
            public IntPtr HWvtStateData;
            public IntPtr PwszUrlReference;
            public UInt32 DwProvFlags;
            public UInt32 DwUiContext;

            #region IDisposable Implementation
            public void Dispose()
            {
                // Only the file union choice owns a PFile block, so other choices free nothing.
                if (WTD_CHOICE_FILE == DwUnionChoice)
                {
                    // Strictly-typed variable for clarity and to force compilation
                    // errors if other types are used for WINTRUST_DATA.PFile
                    WINTRUST_FILE_INFO info = new WINTRUST_FILE_INFO();
                    Marshal.PtrToStructure(PFile, info);
                    info.Dispose();

                    Marshal.DestroyStructure(PFile, typeof(WINTRUST_FILE_INFO));
                    Marshal.FreeHGlobal(PFile);
                }
            }
            #endregion IDisposable Implementation
        }

        private static class NativeMethods
        {
            /// <summary>
            /// Returns 0 when the file's signature is trusted and a nonzero status code otherwise.
            /// </summary>
            [DllImport("Wintrust.dll", CharSet = CharSet.Auto, SetLastError = true, PreserveSig = true)]
            internal static extern UInt32 WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWVTData);
        }

        #region interop constants
        const UInt32 WTD_REVOCATION_CHECK_END_CERT = 0x00000020;
        const UInt32 WTD_CACHE_ONLY_URL_RETRIEVAL = 0x00001000;
        const UInt32 WTD_STATEACTION_IGNORE = 0x00000000;
        const UInt32 WTD_UI_NONE = 2;
        const UInt32 WTD_UICONTEXT_EXECUTE = 0x0;
        const UInt32 WTD_CHOICE_FILE = 1;
        const UInt32 WTD_REVOKE_NONE = 0x00000000;

        /// <summary>
        /// Selects the generic Authenticode verification policy; it is copied into unmanaged memory
        /// for every call.
        /// </summary>
        static Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00aac56b-cd44-11d0-8cc2-00c04fc295ee}");

        #endregion

        #region public static methods

        /// <summary>
        /// Verify file trust info, for Authenticode check
        /// </summary>
        /// <param name="fileName"> fileName namew to test </param>
        /// <returns>True if signature ok, false otherwise</returns>
        public static bool VerifyFileTrust(string fileName)
        {
            // Null or empty names throw instead of returning false, unlike the failures caught
            // further down.
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException();

            // expand environment variables.
            string filePath = Environment.ExpandEnvironmentVariables(fileName);
            
            IntPtr pgActionID = IntPtr.Zero;
            IntPtr pWinTrustData = IntPtr.Zero;
            IntPtr pFile = IntPtr.Zero;

            try
            {
                // All three unmanaged blocks are freed in finally, so a failure at any later step
                // still releases them.
                pgActionID = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                pWinTrustData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)));

                // form and allocate WVTPolicyGUID structure
                WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO
                {
                    PcwszFilePath = filePath,
                    PgKnownSubject = IntPtr.Zero,
                    HFile = IntPtr.Zero,
                    CbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO))
                };

                // No UI is shown. Revocation is checked only for the end certificate, and URL
                // retrieval is limited to the cache, so the call does not go to the network.
                WINTRUST_DATA data = new WINTRUST_DATA
                {
                    CbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    DwProvFlags = WTD_REVOCATION_CHECK_END_CERT | WTD_CACHE_ONLY_URL_RETRIEVAL,

                    DwStateAction = WTD_STATEACTION_IGNORE,
                    DwUiChoice = WTD_UI_NONE,
                    DwUiContext = WTD_UICONTEXT_EXECUTE,
                    DwUnionChoice = WTD_CHOICE_FILE,
                    FdwRevocationChecks = WTD_REVOKE_NONE,
                    HWvtStateData = IntPtr.Zero,
                    PFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO))),
                    PPolicyCallbackData = IntPtr.Zero,
                    PSipClientData = IntPtr.Zero,
                    PwszUrlReference = IntPtr.Zero,
                };

                // false because the block is fresh memory with no earlier path string to free.
                Marshal.StructureToPtr(fileInfo, data.PFile, false);
                // data is scoped to the try block, so its file pointer is kept here for finally to
                // release.
                pFile = data.PFile;
                Marshal.StructureToPtr(WINTRUST_ACTION_GENERIC_VERIFY_V2, pgActionID, true);
                Marshal.StructureToPtr(data, pWinTrustData, true);

                // The 0 result from WinVerifyTrust is the only success; unsigned, untrusted or
                // altered files all yield false.
                uint result = NativeMethods.WinVerifyTrust(IntPtr.Zero, pgActionID, pWinTrustData);

                return result == 0;
            }
            catch (Exception)
            {
                // Any marshaling or interop exception is reported as an unverified file rather
                // than thrown.
                return false;
            }
            finally
            {
                // PFile holds the marshaled file path, which DestroyStructure frees.
                if (IntPtr.Zero != pFile)
                {
                    Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                    Marshal.FreeHGlobal(pFile);
                }
                if (IntPtr.Zero != pgActionID)
                    Marshal.FreeHGlobal(pgActionID);
                if (IntPtr.Zero != pWinTrustData)
                    Marshal.FreeHGlobal(pWinTrustData);
            }
        }

        /// <summary>
        /// Get's the file signature and RootThumbprint
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static FileCertInfo GetFileSignature(string fileName)
        {
            // expand environment variables
            var filePath = Environment.ExpandEnvironmentVariables(fileName);

            FileCertInfo fileCertInfo = new FileCertInfo();

            // A missing file returns early with IsSign false and every string field null.
            if (!File.Exists(filePath))
            {
                fileCertInfo.FileExist = false;
                return fileCertInfo;
            }
            fileCertInfo.FileExist = true;

            // Make sure there is a signature
            try
            {
                // Test if there is a signature and if it can be verified.
                if (VerifyFileTrust(filePath))
                {
                    fileCertInfo.IsSign = true;

                    // Although no certificate can be loaded in the catch phase because 
                    // the OrignCertificated was already tested.
                    X509Certificate2 extOrigCert = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                    // The certificate comes from the file's signature; the later steps depend on
                    // this object.
                    fileCertInfo.Subject = extOrigCert.Subject;
                    fileCertInfo.SubjectThumbprint = extOrigCert.Thumbprint;
                    
                    // Get signtarure thumbprint.
                    var result = X509Chain(extOrigCert, fileCertInfo, true);
                    // The chain is built in the machine context first and rebuilt in the current
                    // user's context only if that fails. The file hash is taken afterwards, still
                    // only for signed files.
                    if (!result)
                    {
                        X509Chain(extOrigCert, fileCertInfo, false);
                    }
                    //Get File FileHash
                    fileCertInfo.FileHash = GetFileHash(filePath);
                }
            }
            catch
            {
                // Fields set before the exception, such as Subject, remain on the returned record.
                fileCertInfo.IsSign = false;
            }
            return fileCertInfo;
        }

        private static string GetFileHash(string fileName)
        {
            try
            {
                // 1 MiB read buffer; the buffer size does not change the hash.
                const int bufferSize = 1048576;
                using (var stream = new BufferedStream(File.OpenRead(fileName), bufferSize))
                {
                    var sha = new SHA256Managed();
                    var checksum = sha.ComputeHash(stream);
                    // BitConverter gives uppercase byte pairs joined by dashes, so the 32-byte
                    // SHA-256 becomes 95 characters such as "0A-1B-...".
                    return BitConverter.ToString(checksum);
                }
            }
            catch (Exception)
            {
            }
            // Any read or hash failure yields null instead of an exception.
            return null;
        }

        private static bool X509Chain(X509Certificate2 cert, FileCertInfo fileCertInfo, bool useMachineContext)
        {
            // true builds against machine certificate stores, false against the current user's.
            var chain = new X509Chain(useMachineContext);
            // Revocation is skipped, so the build needs no network for revocation lists.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            var result = chain.Build(cert);
            if (result)
            {
                // The last chain element is the root, so its thumbprint identifies the issuing
                // hierarchy.
                fileCertInfo.RootThumbprint = chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint;
            }
            else
            {
                //this means that we couldn't retrive the certificated
                bool retrievedFailedBecauseNoNetwork = true;
                // The flag stays true only when every status is PartialChain or NoError, including
                // an empty status list. A PartialChain-only failure therefore counts as acceptable
                // offline, while NotTimeValid, for example, clears it.
                foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                {
                    if (chainStatus.Status != X509ChainStatusFlags.PartialChain && chainStatus.Status != X509ChainStatusFlags.NoError)
                    {
                        retrievedFailedBecauseNoNetwork = false;
                    }

                }
                // A successful later build leaves this flag as the earlier failed build set it.
                fileCertInfo.RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat = retrievedFailedBecauseNoNetwork;

            }
            // Clears the chain's elements and status before returning.
            chain.Reset();
            return result;
        }

        public static bool VerifyFileSignatureRootHash(string fileName, string hash)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException();

            // The certificate counts only when the file's signature verifies; a changed file
            // keeps the certificate it was signed with.
            if (!VerifyFileTrust(fileName))
                return false;

            // The hash compared below is that of the signing certificate read from the file, not
            // of its chain root.
            System.Security.Cryptography.X509Certificates.X509Certificate x509 = System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(fileName);
            string hashFile = x509.GetCertHashString();

            // Comparison ignores case under the current culture, so lowercase and uppercase hex
            // strings match.
            return string.Equals(hash, hashFile, StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion
    }
}
