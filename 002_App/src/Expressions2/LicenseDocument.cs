/*
 * Holds license and identity details for a document, writes them as a signed DocumentInfo XML
 * element and reads them back. The constructor fills every field from a LicenseManager created for
 * the given ServiceContainer, and CreateDefault and CloneLicenseInfo then overwrite some of them.
 * WriteXml emits the fields plus a signature computed over the same texts. ReadXml parses them
 * through a nested reader object and, under the conditions noted there, recomputes the signature
 * and compares. License and edition numbers are held in a mapped form, so they are read and
 * written only through SetLicenseCode/GetLicenseCode and SetEdition/GetEditionCode.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using App.Experiments;
using Xml;
using Schedules;
using Localization;
using Constraints;

namespace Expressions2
{
    internal class LicenseDocument
    {
        /// <summary>
        /// Holds the mapped form; it is set through SetLicenseCode and decoded by GetLicenseCode.
        /// </summary>
        private int licenseCode;
        private int editionCode;
        /// <summary>
        /// Shared cache for all instances; a major version of 0 means it has not been read yet (see
        /// GetAssemblyVersion).
        /// </summary>
        private static Version assemblyVersion = new Version(0, 0);
        private Version libraryVersion;
        private string userName;
        private string organization;
        private string serialNumber;
        /// <summary>
        /// Set at construction to the UTC time from the license manager's provider, and replaced by
        /// the parsed SaveDate when a document is read.
        /// </summary>
        private DateTime saveDate;
        private string machineData;
        private readonly LicenseManager licenseManager;
        private const string DocumentInfoElement = "DocumentInfo";
        private readonly ServiceContainer licenseSource;

        /// <summary>
        /// The license code comes from GetEdition() and the edition from GetLicenseClass(), each
        /// cast to int and stored in mapped form. Machine data falls back to an empty string when
        /// there is no MachineIdentity.
        /// </summary>
        public LicenseDocument(ServiceContainer licenseSource)
        {
            machineData = string.Empty;
            this.licenseSource = licenseSource;
            licenseManager = LicenseManager.Create(this.licenseSource);
            SetLicenseCode((int)licenseManager.GetEdition());
            SetEdition((int)licenseManager.GetLicenseClass());
            userName = licenseManager.GetUserName();
            organization = licenseManager.GetOrganization();
            serialNumber = licenseManager.GetSerialNumber();
            libraryVersion = GetAssemblyVersion();
            saveDate = licenseManager.GetProvider().RightNowUTC;
            SetMachineData(licenseManager.MachineIdentity?.GetMachineData() ?? string.Empty);
        }

        /// <summary>
        /// The attributes are written in the same order in which ComputeSignature joins them, so
        /// the signature covers the written values. MachineData and Sig are left out when empty.
        /// Null identity strings are written as empty, and ComputeSignature and ReadXml treat them
        /// the same way.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("DocumentInfo");
            XmlFormatter.WriteAttribute(writer, "LicenseInfo", GetLicenseInfoText());
            XmlFormatter.WriteAttribute(writer, "UserName", userName ?? string.Empty);
            XmlFormatter.WriteAttribute(writer, "Organization", organization ?? string.Empty);
            XmlFormatter.WriteAttribute(writer, "SerialNumber", serialNumber ?? string.Empty);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "MachineData", GetMachineData2());
            XmlFormatter.WriteAttribute(writer, "SaveDate", GetSaveDateText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Sig", ComputeSignature());
            writer.WriteEndElement();
        }

        private string GetLicenseInfoText()
        {
            // Example: license code 6 and edition 0 give "6:0".
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", GetLicenseCode(), GetEditionCode());
        }

        private string GetSaveDateText()
        {
            // The "s" pattern yields yyyy-MM-ddTHH:mm:ss with no fraction or zone, so a date
            // parsed back from this text formats to the same text again.
            return saveDate.ToString("s", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Joins the same strings that WriteXml writes, with no separators. It hashes their UTF-8
        /// bytes with SHA-1, Base64-encodes the hash and passes that through ModelSession.Encrypt
        /// with the key from SigningKeyProvider.GetKey. Changing a field, or the order here,
        /// changes the result, so documents written before such a change would then fail the check
        /// in ReadXml.
        /// </summary>
        private string ComputeSignature()
        {
            string data = GetLicenseInfoText() + (userName ?? string.Empty) + (organization ?? string.Empty) + (serialNumber ?? string.Empty) + GetMachineData2() + GetSaveDateText();
            SHA1 sha = SHA1.Create();
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            sha.TransformBlock(bytes, 0, bytes.Length, null, 0);
            // Finishing with an empty final block completes the hash so that sha.Hash can be read.
            sha.TransformFinalBlock(new byte[0], 0, 0);
            return ModelSession.Encrypt(Convert.ToBase64String(sha.Hash), SigningKeyProvider.GetKey());
        }

        private bool IsSignatureValid(string signature)
        {
            // Compares a freshly computed signature with the given text by plain string equality.
            return ComputeSignature() == signature;
        }

        /// <summary>
        /// Returns whether a DocumentInfo element was found. Values read from it overwrite the
        /// constructor's values: absent identity strings become empty, while license code, edition
        /// and save date keep their earlier values when missing or unparseable.
        /// </summary>
        public bool ReadXml(XmlReader reader, CommentEmbedder.EmbedCheckResult checkResult)
        {
            LicenseDocumentReader documentReader = new LicenseDocumentReader();
            documentReader.document = this;
            documentReader.reader = reader;
            documentReader.signatureText = string.Empty;
            // ReadDocument runs as the element callback; documentReader carries this document, the
            // reader and the captured signature text through that call.
            bool found = XmlFormatter.ReadSimpleElement(documentReader.reader, "DocumentInfo", documentReader.ReadDocument, null);
            // The signature is checked only when the element exists, checkResult is not the
            // default, and SkipsDocumentSignatureCheck() is false. A missing Sig attribute compares as an empty string.
            if (found && checkResult != default(CommentEmbedder.EmbedCheckResult) && !licenseManager.SkipsDocumentSignatureCheck() && !IsSignatureValid(documentReader.signatureText))
            {
                // Thrown only after ReadDocument has run, so the document's fields already hold
                // the values read from the failed element.
                throw new WarningException("Signature check of document information failed.");
            }

            return found;
        }

        private static Version GetAssemblyVersion()
        {
            // Major 0 marks the cache as empty, so the lookup repeats on every call if the
            // assembly's own version has major 0.
            if (assemblyVersion.Major == 0)
            {
                assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0);
            }

            return assemblyVersion;
        }

        /// <summary>
        /// Builds a fresh document for the same ServiceContainer, then copies values from source
        /// depending on the manager's edition. For Kind5 or Kind6 it copies the license code, the
        /// edition and the three identity strings, with the limits below. For the default kind it
        /// copies license code and edition only when the license code is 2, 9, 14, 15, 17, 18 or
        /// 19, or the edition is 2. Otherwise the clone keeps the constructor's values. Save date
        /// and machine data always come from the constructor.
        /// </summary>
        internal static LicenseDocument CloneLicenseInfo(LicenseDocument source)
        {
            LicenseDocument clone = new LicenseDocument(source.GetLicenseSource());
            LicenseManager manager = LicenseManager.Create(source.GetLicenseSource());
            if (manager.GetEdition() == SourceKind.Kind5 || manager.GetEdition() == SourceKind.Kind6)
            {
                if (source.GetLicenseCode() != -2)
                {
                    // Example: under Kind5 a source code of 6 fails this test and is not copied;
                    // under Kind6 it is copied.
                    if (manager.GetEdition() == SourceKind.Kind6 || source.GetLicenseCode() != 6)
                    {
                        clone.SetLicenseCode(source.GetLicenseCode());
                    }
                }

                if (source.GetEditionCode() != -2)
                {
                    clone.SetEdition(source.GetEditionCode());
                }

                clone.userName = source.userName;
                clone.organization = source.organization;
                clone.serialNumber = source.serialNumber;
            }
            else if (manager.GetEdition() == default(SourceKind) && (source.GetLicenseCode() == 2 || source.GetLicenseCode() == 14 || source.GetLicenseCode() == 17 || source.GetLicenseCode() == 18 || source.GetLicenseCode() == 9 || source.GetLicenseCode() == 15 || source.GetLicenseCode() == 19))
            {
                clone.SetLicenseCode(source.GetLicenseCode());
                clone.SetEdition(source.GetEditionCode());
            }
            else if (manager.GetEdition() == default(SourceKind) && source.GetEditionCode() == 2)
            {
                clone.SetLicenseCode(source.GetLicenseCode());
                clone.SetEdition(source.GetEditionCode());
            }

            return clone;
        }

        /// <summary>
        /// Replaces the constructor's values with license code 6, edition 0, names from
        /// ResourceStrings and serial number "0000"; save date and machine data stay as
        /// constructed.
        /// </summary>
        public static LicenseDocument CreateDefault(ServiceContainer licenseSource)
        {
            LicenseDocument document = new LicenseDocument(licenseSource);
            document.SetLicenseCode(6);
            document.SetEdition(0);
            document.userName = ResourceStrings.ApplicationName();
            document.organization = ResourceStrings.OrganizationName();
            document.serialNumber = "0000";
            return document;
        }

        /// <summary>
        /// Maps each value from -2 to 19 to a distinct stored integer, and GetLicenseCode holds the
        /// inverse table, so the two must be edited together. A value outside -2..19 leaves the
        /// field unchanged. Example: SetLicenseCode(6) stores 712, which GetLicenseCode turns back
        /// into 6.
        /// </summary>
        internal void SetLicenseCode(int code)
        {
            switch (code)
            {
                case -2:
                    licenseCode = 773;
                    break;
                case -1:
                    licenseCode = 435;
                    break;
                case 0:
                    licenseCode = 3541;
                    break;
                case 1:
                    licenseCode = 27;
                    break;
                case 2:
                    licenseCode = 175;
                    break;
                case 3:
                    licenseCode = 893;
                    break;
                case 4:
                    licenseCode = 234;
                    break;
                case 5:
                    licenseCode = 6743;
                    break;
                case 6:
                    licenseCode = 712;
                    break;
                case 7:
                    licenseCode = 4325;
                    break;
                case 8:
                    licenseCode = 972;
                    break;
                case 9:
                    licenseCode = 539;
                    break;
                case 10:
                    licenseCode = 1061;
                    break;
                case 11:
                    licenseCode = 3278;
                    break;
                case 12:
                    licenseCode = 5492;
                    break;
                case 13:
                    licenseCode = 9054;
                    break;
                case 14:
                    licenseCode = 939;
                    break;
                case 15:
                    licenseCode = 3066;
                    break;
                case 16:
                    licenseCode = 2851;
                    break;
                case 17:
                    licenseCode = 5247;
                    break;
                case 18:
                    licenseCode = 4823;
                    break;
                case 19:
                    licenseCode = 2156;
                    break;
            }
        }

        /// <summary>
        /// Any stored value not in the table, including the initial 0 before any setter runs, reads
        /// as 0.
        /// </summary>
        public int GetLicenseCode()
        {
            switch (licenseCode)
            {
                case 773:
                    return -2;
                case 435:
                    return -1;
                case 3541:
                    return 0;
                case 27:
                    return 1;
                case 175:
                    return 2;
                case 893:
                    return 3;
                case 234:
                    return 4;
                case 6743:
                    return 5;
                case 712:
                    return 6;
                case 4325:
                    return 7;
                case 972:
                    return 8;
                case 539:
                    return 9;
                case 1061:
                    return 10;
                case 3278:
                    return 11;
                case 5492:
                    return 12;
                case 9054:
                    return 13;
                case 939:
                    return 14;
                case 3066:
                    return 15;
                case 2851:
                    return 16;
                case 5247:
                    return 17;
                case 4823:
                    return 18;
                case 2156:
                    return 19;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Accepts only 0, 1 and 2; any other value, including -2, leaves the stored edition
        /// unchanged.
        /// </summary>
        internal void SetEdition(int edition)
        {
            switch (edition)
            {
                case 0:
                    editionCode = 3429;
                    break;
                case 1:
                    editionCode = 951;
                    break;
                case 2:
                    editionCode = 4300;
                    break;
            }
        }

        /// <summary>
        /// Unrecognised stored values, and the initial 0, read as 0. Example: SetEdition(2) stores
        /// 4300, which reads back as 2.
        /// </summary>
        private int GetEditionCode()
        {
            switch (editionCode)
            {
                case 528:
                    return -2;
                case 3429:
                    return 0;
                case 951:
                    return 1;
                case 4300:
                    return 2;
                default:
                    return 0;
            }
        }

        public int LicenseCodeValue()
        {
            return GetLicenseCode();
        }

        public int EditionValue()
        {
            return GetEditionCode();
        }

        public Version GetLibraryVersion()
        {
            return libraryVersion;
        }

        public string GetUserName()
        {
            return userName;
        }

        public string GetOrganization()
        {
            return organization;
        }

        public string GetSerialNumber()
        {
            return serialNumber;
        }

        public DateTime GetSaveDate()
        {
            return saveDate;
        }

        public string GetMachineData2()
        {
            return machineData;
        }

        private void SetMachineData(string value)
        {
            machineData = value;
        }

        public void AssignMachineData(string value)
        {
            SetMachineData(value);
        }

        public LicenseManager GetSession()
        {
            return licenseManager;
        }

        public ServiceContainer GetLicenseSource()
        {
            return licenseSource;
        }

        /// <summary>
        /// Holds the state of one ReadXml call: the target document, the reader passed in and the
        /// text captured from the Sig attribute. The handler fields cache the delegates to
        /// ApplyMachineData and CaptureSignature, so each is created once per reader.
        /// </summary>
        private sealed class LicenseDocumentReader
        {
            public LicenseDocument document;
            public XmlReader reader;
            public string signatureText;
            public Action<string> signatureHandler;
            public Action<string> machineDataHandler;

            public LicenseDocumentReader()
            {
            }

            /// <summary>
            /// Example: LicenseInfo "6:0" splits into two parts that both parse, setting license
            /// code 6 and edition 0. Values such as "6" or "6:x" change neither.
            /// </summary>
            internal void ReadDocument(XmlReader elementReader)
            {
                string licenseInfo = elementReader.GetAttribute("LicenseInfo");
                if (licenseInfo != null)
                {
                    string[] parts = licenseInfo.Split(':');
                    if (parts.Length == 2)
                    {
                        int licenseCode = 0;
                        int editionCode = 0;
                        // Both parts must parse before either is applied; NumberStyles.Any with
                        // the invariant culture also accepts signs, separators and currency
                        // symbols.
                        if (int.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out licenseCode) && int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out editionCode))
                        {
                            document.SetLicenseCode(licenseCode);
                            document.SetEdition(editionCode);
                        }
                    }
                }

                document.userName = elementReader.GetAttribute("UserName") ?? string.Empty;
                document.organization = elementReader.GetAttribute("Organization") ?? string.Empty;
                document.serialNumber = elementReader.GetAttribute("SerialNumber") ?? string.Empty;
                // Cleared before the attribute is read, so machine data ends up empty unless the
                // read below supplies a value.
                document.SetMachineData(string.Empty);
                XmlReader machineDataReader = elementReader;
                string machineDataName = "MachineData";
                Action<string> machineHandler = machineDataHandler;
                if (machineHandler == null)
                {
                    machineHandler = ApplyMachineData;
                    machineDataHandler = machineHandler;
                }

                XmlFormatter.ReadBoolAttribute(machineDataReader, machineDataName, machineHandler);
                string saveDateText = elementReader.GetAttribute("SaveDate");
                if (!string.IsNullOrEmpty(saveDateText))
                {
                    // parsedDate starts as the current save date, and the field is overwritten
                    // only when parsing succeeds.
                    DateTime parsedDate = document.saveDate;
                    if (DateTime.TryParse(saveDateText, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
                    {
                        document.saveDate = parsedDate;
                    }
                }

                // Sig is read through the reader given to ReadXml. The captured text stays in
                // signatureText for ReadXml's comparison and remains empty when nothing is
                // captured.
                XmlReader signatureReader = reader;
                string signatureName = "Sig";
                Action<string> sigHandler = signatureHandler;
                if (sigHandler == null)
                {
                    sigHandler = CaptureSignature;
                    signatureHandler = sigHandler;
                }

                XmlFormatter.ReadBoolAttribute(signatureReader, signatureName, sigHandler);
            }

            internal void ApplyMachineData(string value)
            {
                document.SetMachineData(value);
            }

            internal void CaptureSignature(string value)
            {
                signatureText = value;
            }
        }
    }
}
