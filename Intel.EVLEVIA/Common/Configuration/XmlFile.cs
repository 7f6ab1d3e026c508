/*
 * Gives a settings class T load and save as XML through XmlSerializer, with an optional enveloped
 * RSA signature made with a named machine-level key. LoadOrClear does not throw for a missing or
 * unusable file: it records the reason in FileLoadStatus and returns defaults. It also stamps the
 * file name and security mode on the instance, so a later Save writes back to the same path in the
 * same mode. Signing and checking open the same key container, so a signed file verifies only
 * where that container holds the same key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Serialization;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Configuration
{
    /// <summary>
    /// Whether a configuration file carries an XML signature that is checked on load.
    /// </summary>
    public enum XmlFileSecurity
    {
        None,
        CheckSignature
    }

    /// <summary>
    /// A class kept as an XML file. Save writes it back to the file it was loaded from; with
    /// CheckSignature the file is signed with this machine's key and a file whose signature is
    /// missing, doubled or wrong is not used.
    /// </summary>
    public abstract class XmlFile<T> where T : XmlFile<T>, new()
    {
        /// <summary>
        /// Both signing and checking open this container, so changing the name makes files signed
        /// earlier fail verification.
        /// </summary>
        private const string SigningKeyContainer = "EVLEVIA.XmlFile";
        private string _fileName;
        private XmlFileSecurity _security;

        [XmlIgnore]
        public ConfigurationFileLoadStatus FileLoadStatus { get; set; }

        /// <summary>
        /// Does no signature check and logs to the shared EvleviaLogger instance.
        /// </summary>
        public static T Load(string fileName)
        {
            return LoadOrClear(fileName, XmlFileSecurity.None, EvleviaLogger.Instance);
        }

        /// <summary>
        /// Loads the file; when it is missing or can't be used, returns a new default instance
        /// whose FileLoadStatus says why.
        /// </summary>
        public static T LoadOrClear(string fileName, XmlFileSecurity security, ILogger logger)
        {
            T result = null;
            var status = ConfigurationFileLoadStatus.Success;
            if (!File.Exists(fileName))
            {
                status = ConfigurationFileLoadStatus.NoFile;
            }
            else
            {
                try
                {
                    // Whitespace is kept because it is part of the signed content; dropping it
                    // would change what the digest covers.
                    var document = new XmlDocument { PreserveWhitespace = true };
                    document.Load(fileName);
                    var signatureError = security == XmlFileSecurity.CheckSignature ? CheckSignature(document) : MessagesId.None;
                    if (signatureError != MessagesId.None)
                    {
                        status = ConfigurationFileLoadStatus.BadFile;
                        logger.Warning(string.Format(LocalizedMessages.GetUnlocalizedMessage(signatureError), fileName));
                    }
                    else
                    {
                        // Deserializes from the document already loaded, so the file is read only
                        // once. Content that does not fit T throws InvalidOperationException,
                        // which lands in the CorruptedFile branch.
                        result = (T)new XmlSerializer(typeof(T)).Deserialize(new XmlNodeReader(document));
                    }
                }
                catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException || ex is CryptographicException)
                {
                    // XmlException comes from parsing, InvalidOperationException from the
                    // serializer and CryptographicException from key or signature work. All three
                    // are reported as CorruptedFile, and any other exception as Failure.
                    status = ConfigurationFileLoadStatus.CorruptedFile;
                    logger.Error(ex, string.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.XmlCorruptedFileFormatted), fileName));
                }
                catch (Exception ex)
                {
                    status = ConfigurationFileLoadStatus.Failure;
                    logger.Error(ex, string.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.XmlFileLoadError), fileName));
                }
            }

            // Every outcome other than Success ends with a default-constructed T. Callers always
            // get an object and must read FileLoadStatus to tell defaults from loaded values.
            result = result ?? new T();
            // Save relies on these two fields, and only LoadOrClear sets them.
            result._fileName = fileName;
            result._security = security;
            result.FileLoadStatus = status;
            return result;
        }

        public void Save()
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            // The writer has to be disposed before signing, because only then is the serialized
            // content committed to the document.
            using (var writer = document.CreateNavigator().AppendChild())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, this);
            }

            if (_security == XmlFileSecurity.CheckSignature)
            {
                var signedXml = new SignedXml(document) { SigningKey = SigningKey() };
                // An empty URI references the whole document. The enveloped transform leaves the
                // Signature element out of the digest, so the signature can sit inside the root
                // element it signs.
                var reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                signedXml.ComputeSignature();
                document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            }

            var folder = Path.GetDirectoryName(_fileName);
            // A bare file name has no directory part. The file then goes to the current directory
            // and no folder is created.
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            document.Save(_fileName);
        }

        private static MessagesId CheckSignature(XmlDocument document)
        {
            // Only Signature elements in the XML-DSig namespace count. Exactly one must be
            // present, so zero or two signatures are rejected before any crypto work.
            var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count == 0)
                return MessagesId.NoXmlSignature;
            if (signatures.Count > 1)
                return MessagesId.MultipleXmlSignatures;
            var signedXml = new SignedXml(document);
            signedXml.LoadXml((XmlElement)signatures[0]);
            // Verifies with the same machine key that Save signs with.
            return signedXml.CheckSignature(SigningKey()) ? MessagesId.None : MessagesId.InvalidSignature;
        }

        private static RSA SigningKey()
        {
            // Opening the container by name in the machine store creates the key pair if it is
            // missing. The first signed Save on a machine therefore sets the key that later checks
            // expect.
            return new RSACryptoServiceProvider(new CspParameters
            {
                KeyContainerName = SigningKeyContainer,
                Flags = CspProviderFlags.UseMachineKeyStore
            });
        }
    }
}
