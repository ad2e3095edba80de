using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Security;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Net;
using System.Windows.Forms;
using System.Management;
using System.Data;
using System.Data.SqlClient;
using System.Web.Services.Protocols;
using System.Reflection;
using Microsoft.Win32;
using ZalriLio.Licensing.Client.ActivationWizardInterface;
using ZalriLio.Licensing.Client.ServerComms;
using ZalriLio.Licensing.Client.DeactivationWizardInterface;
using ZalriLio.Licensing.Client.WizardBaseClasses;
using System.Drawing;
using System.Data.Sql;
using ZalriLio.Licensing.Client.localhost;

namespace ZalriLio.Licensing.Client
{
    /// <summary>
    /// One product version's licence state. Instances come from the GetLicence and GetRemoteLicense
    /// factories, from Deserialize when a stored blob is read, or from the public constructor for
    /// one-off activation, deactivation and UI calls. Most fields are mirrored into the binary blob
    /// by WriteObject, so adding a persisted field means changing WriteObject and ReadObject
    /// together.
    /// </summary>
    internal class Licence
    {
        #region
        /// <summary>
        /// The three dates are kept in UTC and stored as ticks. DateTime.MinValue in
        /// m_DateFirstUsed means the product has not been used yet; DoLicenceTamperAndExpiredCheck
        /// replaces it with the current time on the first check.
        /// </summary>
        private DateTime m_DateInstalled = DateTime.MinValue;
        private DateTime m_DateFirstUsed = DateTime.MinValue;
        private DateTime m_DateLastUsed = DateTime.MinValue;
        /// <summary>
        /// Defaults to Tampered, so an instance that gets no status from the install-time
        /// constructor or from a blob reads as not usable. The public constructor leaves it at this
        /// value.
        /// </summary>
        private TrialStatus m_TrialStatus = TrialStatus.Tampered;
        /// <summary>
        /// Directory that holds the licence files. It stays null until GetLicence sets it, and
        /// LicenseFileName throws while it is null.
        /// </summary>
        private string m_Path = null;
        /// <summary>
        /// Random GUID text sent in each activation request. Activate compares the session echoed
        /// in a response against it, and it is not written to the blob, so every load gets a new
        /// one.
        /// </summary>
        private string m_Session = null;
        private int m_ProductCode;
        private string m_Edition = "evaluation";
        /// <summary>
        /// DateTime.MinValue means the trial runs for NumberOfDaysInTrial days from first use. Any
        /// other value is a fixed expiry moment, and then SecondsToTrialEnd and the expiry check
        /// ignore the first-used date.
        /// </summary>
        private DateTime m_DateToExpire = DateTime.MinValue;
        /// <summary>
        /// Name of the registry value under the hidden key that holds the encrypted blob. Several
        /// products can keep separate blobs under one key by using different locations, and
        /// GetLicence treats a blob whose stored location differs from the requested one as
        /// tampered.
        /// </summary>
        private string m_Location = "Blob2";
        private string m_SerialNumber = null;
        /// <summary>
        /// Serial number in use before the last valid assignment to SerialNumber. Activate
        /// deactivates under this serial when an extension response arrives.
        /// </summary>
        private string m_strOldSerialNumber;
        private bool m_Extended;
        private bool m_Activated;
        private string m_ProductName;
        private int m_MajorVersion;
        private int m_MinorVersion;
        /// <summary>
        /// Write-once trial length guarded by the lock below. Null means not yet fixed; the first
        /// read fixes it at the default.
        /// </summary>
        private int? m_NumberOfDaysInTrial = null;
        private readonly object m_NumberOfDaysInTrialLock = new object();
        private string m_MachineName = null;
        private string m_InstanceName = null;
        /// <summary>
        /// Decides where ExtendTrial, PersistActivationResponse and Deactivate read and write: the
        /// local registry and files, or the remote store at machine or instance level.
        /// </summary>
        private LicenseMode m_Mode;
        private string m_MachineHash = "";
        private string m_ErrorMessage = "";
        /// <summary>
        /// Set only by ExtendTrial and reported by IsExtended; PrivateDisplayUI uses it to tell an
        /// extension apart from a lost activation.
        /// </summary>
        private bool m_JustExtended = false;
        #endregion
        /// <summary>
        /// Last parsed activation response. Besides the raw XML it carries the primary product's
        /// version and edition and the list of extra products, which ProductsActivated exposes with
        /// the primary product placed first.
        /// </summary>
        private Response m_response;
        private SqlConnection m_connection;

        /// <summary>
        /// Upper limit on how far ahead a fixed expiry may lie; DoLicenceTamperAndExpiredCheck
        /// treats a later expiry as tampering.
        /// </summary>
        private const int    MAX_NUMBER_OF_DAYS_IN_TIMEBOMB = 120;
        /// <summary>
        /// Trial length used when none is given. GetLicence also uses it as the lower bound for the
        /// numberOfDaysInTrial argument.
        /// </summary>
        private const int DEFAULT_NUMBER_OF_DAYS_IN_TRIAL = 14;

        /// <summary>
        /// Licence file extension. InitializeAtInstall passes it to
        /// TurnOffFileVirtualizationForFileTypes.
        /// </summary>
        internal const string s_strLicenceFileExtension = "lic";

        //Constructor for install time
        private Licence(SqlConnection connection, int productCode, DateTime expiry, string location, LicenseMode mode)
        {
            // Install-time state: installed now, never used, in trial, with a new session. The
            // remote and install paths call this constructor. GetLicence also calls it, and both
            // GetLicence and GetRemoteLicense replace the result with the deserialized blob when
            // one is found.
            this.m_DateFirstUsed = DateTime.MinValue;
            this.m_DateInstalled =  DateTime.UtcNow;
            this.m_DateLastUsed = DateTime.MinValue;
            this.m_TrialStatus = TrialStatus.InTrial;
            this.m_Path = null;
            this.GenerateNewSession();

            this.m_ProductCode = productCode;
            this.m_Edition = "evaluation";
            this.m_DateToExpire = expiry;
            this.m_Location = location;

            this.m_Mode = mode;
            this.m_MachineName = null;
            this.m_InstanceName = null;

            this.m_response = null;
            this.m_connection = connection;
        }

        /// <summary>
        /// Only creates an empty Response. Trial status stays Tampered, the path stays null and the
        /// mode keeps its enum default, so callers must set product identity and serial number
        /// themselves.
        /// </summary>
        public Licence()
        {
            this.m_response = new Response();
        }

        /// <summary>
        /// Full copy for backup and restore. It copies the shared state first and then the product
        /// identity. The Response is copied by reference, so afterwards both instances share one
        /// Response object and its Products list.
        /// </summary>
        internal void CopyFromOtherLicence(Licence l)
        {
            // This call gives this instance a new Response and clears the old serial; the two
            // lines below then replace both with the other licence's values.
            this.CopyFromOtherLicenceNoProducts(l);
            this.m_ProductCode = l.m_ProductCode;
            this.m_Edition = l.m_Edition;
            this.m_ProductName = l.m_ProductName;
            this.m_MajorVersion = l.m_MajorVersion;
            this.m_MinorVersion = l.m_MinorVersion;
            this.m_response = l.m_response;
            this.m_strOldSerialNumber = l.m_strOldSerialNumber;
        }

        /// <summary>
        /// Copies everything except product identity. It gives this instance a new, empty Response
        /// and clears the old serial number. DoDeactivation uses it to take back the state of its
        /// temporary copy without taking that copy's product list.
        /// </summary>
        internal void CopyFromOtherLicenceNoProducts(Licence l)
        {
            this.m_DateInstalled = l.m_DateInstalled;
            this.m_DateFirstUsed = l.m_DateFirstUsed;
            this.m_DateLastUsed = l.m_DateLastUsed;
            this.m_TrialStatus = l.m_TrialStatus;
            this.m_Path = l.m_Path;
            this.m_Session = l.m_Session;
            this.m_Location = l.m_Location;
            this.m_DateToExpire = l.m_DateToExpire;
            this.m_SerialNumber = l.m_SerialNumber;
            this.m_Extended = l.m_Extended;
            this.m_Activated = l.m_Activated;
            // The getter on l fixes l's trial length at the default if it was unset. The private
            // setter here throws InvalidOperationException if this instance already holds a
            // different length.
            this.NumberOfDaysInTrial = l.NumberOfDaysInTrial;
            this.m_MachineName = l.m_MachineName;
            this.m_InstanceName = l.m_InstanceName;
            this.m_Mode = l.m_Mode;
            this.m_MachineHash = l.m_MachineHash;
            this.m_ErrorMessage = l.m_ErrorMessage;
            this.m_JustExtended = l.m_JustExtended;
            this.m_response = new Response();
            this.m_connection = l.m_connection;
            this.m_strOldSerialNumber = "";
        }

        internal Response LicResponse
        {
            get { return this.m_response; }
            set { this.m_response = value; }
        }
        internal int ProductCode
        {
            get { return this.m_ProductCode; }
            set { this.m_ProductCode = value; }
        }

        /// <summary>
        /// Resets this instance to an unactivated, unextended trial for product p that expires at
        /// dtExpiry. It starts a new session and a new Response that carries p's licence version.
        /// </summary>
        private void Populate(string strMachineHash, Product p, DateTime dtExpiry)
        {
            this.DateToExpire = dtExpiry;
            this.m_Extended = false;
            this.TrialStatus = TrialStatus.InTrial;
            this.MachineHash = strMachineHash;
            this.MajorVersion = p.LicenseMajorVersion;
            this.MinorVersion = p.LicenseMinorVersion;
            this.ProductCode = p.LicenseProductCode;
            this.ProductName = p.ProductName;
            this.m_JustExtended = false;
            this.m_Activated = false;
            this.GenerateNewSession();
            this.m_response = new Response();
            this.m_response.LicenseMajorVersion = p.LicenseMajorVersion;
            this.m_response.LicenseMinorVersion = p.LicenseMinorVersion;
        }

        /// <summary>
        /// The getter returns the stored list with display names, and the setter converts display
        /// names back to internal names before storing, through the Licensing name lookups.
        /// </summary>
        public List<Product> ProductsActivated
        {
            get
            {
                List<Product> lResult = this.ProductsActivatedNoNameResolution;
                foreach (Product p in lResult)
                {
                    // The list is new, but apart from the inserted head entry it holds the same
                    // Product objects as m_response.Products, so this renaming also changes the
                    // names stored in the response.
                    p.ProductName = Licensing.StrGetProductDisplayName(p.ProductName);
                }
                return lResult;
            }
            set
            {
                List<Product> lsp = value;
                foreach (Product p in lsp)
                {
                    p.ProductName = Licensing.StrGetProductInternalName(p.ProductName);
                }
                this.ProductsActivatedNoNameResolution = lsp;
            }
        }

        /// <summary>
        /// Flattens the licence into one list: index 0 is the primary product, built from the
        /// response's version and edition and from m_ProductName, followed by the response's extra
        /// products. The setter does the reverse. For example, [A 2.1 pro, B 1.0 lite] sets the
        /// response version to 2.1 and the edition to pro, sets ProductName to A, and sets Products
        /// to [B].
        /// </summary>
        private List<Product> ProductsActivatedNoNameResolution
        {
            get
            {
                // With no response or no product list there is nothing to report, and null is
                // returned rather than a list holding only the primary product.
                if (this.m_response == null || this.m_response.Products == null)
                {
                    return null;
                }
                List<Product> lsp = new List<Product>(this.m_response.Products);
                Product p = new Product();
                p.LicenseMajorVersion = this.m_response.LicenseMajorVersion;
                p.LicenseMinorVersion = this.m_response.LicenseMinorVersion;
                p.ProductName = this.m_ProductName;
                p.Edition = this.m_response.Edition;
                p.Persisted = true;
                lsp.Insert(0, p);
                return lsp;
            }
            set
            {
                // The setter always starts a new Response, so the raw XML, session and serial from
                // any earlier response are dropped.
                this.m_response = new Response();
                List<Product> lsp = value;
                // An empty list clears the primary product. The -1 versions act as wildcards when
                // Deactivator.HandleProduct matches version keys.
                if (lsp.Count == 0)
                {
                    this.m_response.LicenseMajorVersion = -1;
                    this.m_response.LicenseMinorVersion = -1;
                    this.m_ProductName = "";
                    this.m_response.Edition = "evaluation";
                }
                else if (lsp.Count > 0)
                {
                    Product p = lsp[0];
                    this.m_response.LicenseMajorVersion = p.LicenseMajorVersion;
                    this.m_response.LicenseMinorVersion = p.LicenseMinorVersion;
                    this.m_ProductName = p.ProductName;
                    this.m_response.Edition = p.Edition;

                    if (lsp.Count > 1)
                    {
                        // With a single entry, Products keeps the empty list that Response creates
                        // by default.
                        this.m_response.Products = new List<Product>(lsp.Count - 1);
                        for (int i = 1; i < lsp.Count; i++)
                        {
                            this.m_response.Products.Add(lsp[i]);
                        }
                    }
                }
            }
        }
        internal string Location
        {
            get { return this.m_Location; }
            set { this.m_Location = value; }
        }
        private string Path
        {
            get { return this.m_Path; }
            set { this.m_Path = value; }
        }
        public string ProductName
        {
            get { return this.m_ProductName; }
            set { this.m_ProductName = value; }
        }
        public string DisplayProductName
        {
            get { return Licensing.StrGetProductDisplayName(this.ProductName); }
        }
        
        /// <summary>
        /// The literal is the extension-request serial that SerialNumber accepts without
        /// validation; DoActivation handles it locally through ExtendTrial instead of calling the
        /// web service.
        /// </summary>
        internal bool IsExtensionRequestLicense()
        {
            return this.m_SerialNumber != null && this.m_SerialNumber == "I NEED MORE TIME";
        }
        private LicenseMode Mode
        {
            get { return this.m_Mode; }
            set { this.m_Mode = value; }
        }
        internal SqlConnection Connection
        {
            get { return this.m_connection; }
        }
        public TrialStatus TrialStatus
        {
            get { return this.m_TrialStatus; }
            set { this.m_TrialStatus = value; }
        }
        private DateTime DateToExpire
        {
            get { return this.m_DateToExpire; }
            set { this.m_DateToExpire = value; }
        }
        private DateTime DateInstalled
        {
            get { return this.m_DateInstalled; }
            set { this.m_DateInstalled = value; }
        }
        private DateTime DateFirstUsed
        {
            get { return this.m_DateFirstUsed; }
            set { this.m_DateFirstUsed = value; }
        }
        private DateTime DateLastUsed
        {
            get { return this.m_DateLastUsed; }
            set { this.m_DateLastUsed = value; }
        }
        internal string MachineHash
        {
            get { return this.m_MachineHash; }
            set { this.m_MachineHash = value; }
        }
        private string ErrorMessage
        {
            get { return this.m_ErrorMessage; }
            set { this.m_ErrorMessage = value; }
        }
        public bool Activated { get { return this.m_Activated; } set { this.m_Activated = value; } }

        public string Edition { get { return this.m_Edition; } set { this.m_Edition = value; } }
        public bool Extended { get { return this.m_Extended; } }

        private bool JustExtended { get { return this.m_JustExtended; } set { this.m_JustExtended = value; } }
        internal int MajorVersion
        {
            get { return this.m_MajorVersion; }
            set { this.m_MajorVersion = value; }
        }

        internal int MinorVersion
        {
            get { return this.m_MinorVersion; }
            set { this.m_MinorVersion = value; }
        }

        /// <summary>
        /// The first read fixes the value at the default of 14 days for good. So a caller that
        /// wants another length must set it before anything reads it, as GetLicence does just
        /// before DoLicenceTamperAndExpiredCheck. ToString and DaysLeftInTrial also read it.
        /// </summary>
        internal int NumberOfDaysInTrial
        {
            get
            {
                lock (this.m_NumberOfDaysInTrialLock)
                {
                    if (!this.m_NumberOfDaysInTrial.HasValue)
                    {
                        this.m_NumberOfDaysInTrial = DEFAULT_NUMBER_OF_DAYS_IN_TRIAL;
                    }

                    return this.m_NumberOfDaysInTrial.Value;
                }
            }
            private set
            {
                lock (this.m_NumberOfDaysInTrialLock)
                {
                    // Setting the same value again is allowed. This lets
                    // CopyFromOtherLicenceNoProducts run on instances that already agree.
                    if (this.m_NumberOfDaysInTrial.HasValue && this.m_NumberOfDaysInTrial.Value != value)
                    {
                        throw new InvalidOperationException("You can't change this once it has been set");
                    }

                    this.m_NumberOfDaysInTrial = value;
                }
            }
        }

        private string InstanceName
        {
            get { return this.m_InstanceName; }
            set { this.m_InstanceName = value; }
        }
        private string MachineName
        {
            get { return this.m_MachineName; }
            set { this.m_MachineName = value; }
        }

        /// <summary>
        /// Remaining trial time in seconds, negative once a first-use trial has run out. Example: a
        /// 14-day trial is 1,209,600 seconds; first used 3 days (259,200 seconds) ago, this returns
        /// 950,400.
        /// </summary>
        public int SecondsToTrialEnd
        {
            get
            {
                // Activated, expired or tampered licences report no remaining trial time.
                if(this.TrialStatus != TrialStatus.InTrial)
                    return 0;

                if (this.m_DateToExpire == DateTime.MinValue)
                { // Normal licensing - i.e. tied to the FirstUsed date on the machine
                    DateTime dtNow = DateTime.UtcNow;
                    TimeSpan ts = dtNow.Subtract(this.m_DateFirstUsed);
                    // The trial is counted from the stored first-use date, so ExtendTrial restarts
                    // it by resetting that date.
                    return this.NumberOfDaysInTrial * 24 * 60 * 60- (int)ts.TotalSeconds;
                }
                else // licensing tied to a maximum period of time - i.e. Something you are evaluating for a maximum period of time
                    return (int)this.m_DateToExpire.Subtract(DateTime.UtcNow).TotalSeconds;
            }
        }

        /// <summary>
        /// Whole days left. Integer division truncates, so 950,400 seconds gives 11 days, and
        /// 86,399 seconds gives 0.
        /// </summary>
        public int DaysLeftInTrial
        {
            get
            {
                int days = SecondsToTrialEnd / 86400;
                // Negative second counts from an overrun first-use trial are clamped so callers
                // never see negative days.
                if (days < 0)
                    days = 0;
                return days;
            }
        }
        
        /// <summary>
        ///The serial number specified on the license
        /// </summary>
        public string SerialNumber
        {
            // Null until GetLicence or a caller assigns it; GetLicence sets an empty string first
            // and then any valid stored serial.
            get
            {
                return this.m_SerialNumber;
            }
            set
            {
                // A null value throws NullReferenceException here. Surrounding whitespace is
                // removed before any check.
                value = value.Trim();
                // The empty string and the extension-request literal bypass validation and leave
                // m_strOldSerialNumber unchanged.
                if (value == "")
                    this.m_SerialNumber = value;
                else if ( value == "I NEED MORE TIME")
                    this.m_SerialNumber = value;
                else
                {
                    // Any other text must pass Licensing.IsValidSerialNumber, otherwise
                    // InvalidSerialNumberException is thrown and both fields keep their values.
                    if (!Licensing.IsValidSerialNumber(value))
                        throw new InvalidSerialNumberException();
                    // The previous serial is kept so an extension response can still deactivate
                    // the products registered under it.
                    this.m_strOldSerialNumber = this.m_SerialNumber;
                    this.m_SerialNumber = value;
                }
            }
        }
        
        internal void GenerateNewSession()
        {
            // Called on construction, on every blob read, before the activation wizard and in
            // Populate, so a response captured under an earlier session fails the session check.
            this.m_Session = Guid.NewGuid().ToString();
        }


        /// <summary>
        /// Full path of this licence's file: m_Path joined with the name that
        /// Licensing.LicenseFileNameS derives from the hash, product name and version.
        /// ActivationException is thrown while no directory is known.
        /// </summary>
        internal string LicenseFileName(string machineHash)
        {
            if (this.m_Path == null)
                throw new ActivationException(ClientResources.UnableToCreate);

            return System.IO.Path.Combine(this.m_Path,
                Licensing.LicenseFileNameS(machineHash, this.ProductName, this.MajorVersion, this.MinorVersion));
        }

        internal static string RemoteLicenseFileName(string strMachineHash, Product p)
        {
            // Path.Combine does not expand environment variables, so the AppData token stays
            // literal in the returned path.
            return System.IO.Path.Combine(@"%AppData%\ZalriLio\Licenses", Licensing.LicenseFileNameS(strMachineHash, p.ProductName, p.LicenseMajorVersion, p.LicenseMinorVersion));
        }

        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public string LicenceFilePath
        {
            get
            {
                // An empty string, rather than an exception, while no licence directory is known.
                if (this.m_Path == null || this.m_Path.Length == 0) return "";
                return this.LicenseFileName(null);
            }
        }

        /// <summary>
        /// Builds the request from this licence's serial, session, machine hash, product code and
        /// licence version; the product name is not part of the request.
        /// </summary>
        private string ActivateRequestXML
        {
            get
            {
                // only in here to support standalone trial extension
                Product p = new Product();
                p.LicenseMajorVersion = this.m_MajorVersion;
                p.LicenseMinorVersion = this.m_MinorVersion;
                p.LicenseProductCode = this.ProductCode;

                return GetActivationRequestXML(this.SerialNumber, this.m_Session, this.MachineHash, p);
            }
        }

        /// <summary>
        /// The values are joined into the XML as they stand, with no escaping, so each must already
        /// be valid element text. The version element states the highest request format this client
        /// supports.
        /// </summary>
        private static string GetActivationRequestXML(string strSerialNumber, string strSession, string strMachineHash, Product p)
        {
            return
                "<activationrequest>\r\n" +
				"<version>3</version>\r\n" +			// highest xml request version supported by this assembly
                "<machinehash>" + strMachineHash + "</machinehash>\r\n" +
                "<productcode>" + p.LicenseProductCode + "</productcode>\r\n" +
                "<majorversion>" + p.LicenseMajorVersion + "</majorversion>\r\n" +
                "<minorversion>" + p.LicenseMinorVersion + "</minorversion>\r\n" +
                "<serialnumber>" + strSerialNumber + "</serialnumber>\r\n" +
                "<session>" + strSession + "</session>\r\n" +
                "<locale>" + Thread.CurrentThread.CurrentUICulture.Name + "</locale>\r\n" +
                "</activationrequest>\r\n";
        }

        /// <summary>
        /// Falls back to the local machine hash when none is given. The product list comes from
        /// ProductsActivated, so names are sent in display form.
        /// </summary>
        private string DeactivateRequestXML(string machineHash)
        {
            return Licensing.GetDeactivationRequest(this.SerialNumber, this.m_Session, this.ProductsActivated, string.IsNullOrEmpty(machineHash) ? Client.ServerComms.Utils.GetMachineHash() : machineHash);
        }

        // write the License to a special binary file.
        private void WriteObject(BinaryWriter writer)
        {
            // Writes the blob format. It starts with the version marker 2, then first-used,
            // last-used and installed ticks, status byte, extended flag, product code, edition,
            // expiry ticks, location and mode, then the mode-specific names. ReadObject must read
            // the same fields in the same order.
            writer.Write((long)2);
            writer.Write(this.m_DateFirstUsed.Ticks);
            writer.Write(this.m_DateLastUsed.Ticks);
            writer.Write(this.m_DateInstalled.Ticks);
            writer.Write((byte)this.m_TrialStatus);
            writer.Write(this.m_Extended);
            writer.Write(this.m_ProductCode);

            // BinaryWriter.Write(string) throws ArgumentNullException for null, so edition and
            // location must be set before serializing.
            writer.Write(this.m_Edition);
            writer.Write(this.m_DateToExpire.Ticks);
            writer.Write(this.m_Location);

            // Remote-mode licences also need MachineName, and InstanceName at instance level, set
            // before serializing, because those names are written as strings after the mode.
            writer.Write((int)this.m_Mode);
            if (LicenseMode.REMOTE_MACHINE == this.m_Mode || LicenseMode.REMOTE_MACHINE == this.m_Mode)
            {
                writer.Write(this.m_MachineName);
            }
            else if (LicenseMode.REMOTE_INSTANCE == this.m_Mode)
            {
                writer.Write(this.m_MachineName);
                writer.Write(this.m_InstanceName);
            }
        }

        /// <summary>
        /// Disposing the BinaryWriter also closes the stream. The callers' MemoryStream.ToArray
        /// still works after that, because ToArray is allowed on a closed MemoryStream.
        /// </summary>
        internal virtual void Serialize(Stream stream)
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                this.WriteObject(writer);
            }
        }
        
        // read data from the License binary file format
        private void ReadObject(BinaryReader reader)
        {
            // The first Int64 is either a format version or, in the oldest format, the first-used
            // ticks. Real tick counts are far above 100, so a value from 2 to 99 is read as a
            // version. Example: 2 means a version-2 blob; a value of about 6.3e17 is taken as the
            // first-used date and the format is set to 1.
            long fver = reader.ReadInt64();
            if (fver >= 2 && fver < 100)
            { //  - this suits the older versions that didn't write the version of the format
                this.m_DateFirstUsed = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            }
            else
            {
                this.m_DateFirstUsed = new DateTime(fver, DateTimeKind.Utc);
                // A format-1 blob ends after the product code, so edition, expiry, location and
                // mode keep their field defaults.
                fver = 1;
            }
            this.m_DateLastUsed = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            this.m_DateInstalled = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            this.m_TrialStatus = (TrialStatus)reader.ReadByte();
            this.m_Extended = reader.ReadBoolean();
            this.m_ProductCode = reader.ReadInt32();
            // Sessions are not persisted, so each load starts a new one.
            this.GenerateNewSession();
            if (fver >= 2 && fver < 100)
            {
                this.m_Edition = reader.ReadString();
                // Version-2 data that stops after the edition still loads; the expiry is cleared
                // and the default location is used. The mode then keeps its default value.
                try
                {
                    this.m_DateToExpire = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                    this.m_Location = reader.ReadString();
                    this.m_Mode = (LicenseMode)reader.ReadInt32();
                    if (LicenseMode.REMOTE_MACHINE == this.m_Mode)
                    {
                        this.m_MachineName = reader.ReadString();
                    }
                    else if (LicenseMode.REMOTE_INSTANCE == this.m_Mode)
                    {
                        this.m_MachineName = reader.ReadString();
                        this.m_InstanceName = reader.ReadString();
                    }
                }
                catch (EndOfStreamException)
                {
                    this.m_DateToExpire = DateTime.MinValue;
                    this.m_Location = "Blob2";
                }
            }
        }

        /// <summary>
        /// Returns this so a caller can construct, read and use an instance in one expression, as
        /// the Deactivator does.
        /// </summary>
        private Licence DeserializeInternal(BinaryReader reader)
        {
            this.ReadObject(reader);
            return this;
        }

        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool ExtendTrial()
        {
            // Public form: uses the local machine hash and refuses a second extension.
            return this.ExtendTrial(default(string), false);
        }

        /// <summary>
        /// Restarts the trial and saves it in storage for the licence's mode. With force false it
        /// refuses a tampered licence or one already extended. Returns true only when the extension
        /// was written; the remote modes need a SqlConnection.
        /// </summary>
        internal bool ExtendTrial(string machineHash, bool force)
        {
            if (this.m_connection == null && this.m_Mode != LicenseMode.LOCAL_MACHINE)
            {
                throw new ActivationException("Unable to extend remote license without a valid SQL connection");
            }

            // stop this from being done twice before a key is type in
            if (!force && (this.TrialStatus == TrialStatus.Tampered || this.m_Extended))
                return false;

            // Only first-use trials are lengthened by this; when DateToExpire is set,
            // SecondsToTrialEnd ignores the first-used date.
            this.m_DateFirstUsed = DateTime.UtcNow;
            this.m_TrialStatus = TrialStatus.InTrial;
            this.m_Extended = true;
            // Keeps the response's primary product version in line with this licence so
            // ProductsActivated reports the right version after an extension.
            if (this.m_response != null)
            {
                this.m_response.LicenseMajorVersion = this.MajorVersion;
                this.m_response.LicenseMinorVersion = this.MinorVersion;
            }

            switch (this.Mode)
            {
                case LicenseMode.LOCAL_MACHINE:
                    WriteLicenseToRegistry(machineHash, this);
                    break;
                case LicenseMode.REMOTE_MACHINE:
                    {
                        // Remote key paths have the form Product\Major.Minor, with \Hash appended
                        // when a machine hash is given; for example App\2.1\H.
                        string strSubKeyPath = string.Format("{0}\\{1}.{2}{3}", this.m_ProductName, this.m_MajorVersion, this.m_MinorVersion, string.IsNullOrEmpty(machineHash) ? string.Empty : "\\" + machineHash);
                        WriteLicenseToRemoteRegistry(this.m_connection, strSubKeyPath, this);
                    }
                    break;
                case LicenseMode.REMOTE_INSTANCE:
                    {
                        // Instance level puts the instance name before the optional hash, for
                        // example App\2.1\INST\H.
                        string strSubKeyPath = string.Format("{0}\\{1}.{2}\\{3}{4}", this.m_ProductName, this.m_MajorVersion, this.m_MinorVersion, this.m_InstanceName, string.IsNullOrEmpty(machineHash) ? string.Empty : "\\" + machineHash);
                        WriteLicenseToRemoteRegistry(this.m_connection, strSubKeyPath, this);
                    }
                    break;
                default:
                    break;
            }
            // Lets IsExtended tell callers such as PrivateDisplayUI that this call extended the
            // trial.
            this.m_JustExtended = true;

            return true;
        }

        /// <summary>
        /// Checks a signed response against this licence. It verifies the signature, matches
        /// product code and version, and then checks session, serial and machine hash. On success
        /// it sets Activated and returns true. An extension response instead deactivates the old
        /// serial's products, forces a trial extension and returns false. Every other failure
        /// throws ActivationException.
        /// </summary>
        private bool Activate(string machineHash, XmlNode xmlNTopLevel, bool fCheckSessionId, out Response response)
        {
            // The previous response is dropped before any check, so a failed attempt also loses
            // it.
            this.m_response = new Response();

            this.m_response.XMLResponse = new XmlDocument();
            this.m_response.XMLResponse.XmlResolver = null;
            this.m_response.XMLResponse.PreserveWhitespace = true;
            // Keeps the verified XML so Reactivate can replay it later.
            this.m_response.XMLResponse.LoadXml(xmlNTopLevel.InnerXml);

            if (Licence.GetInformationFromLicense(xmlNTopLevel, ref this.m_response))
            {
                bool foundProductVersion = false;

                // The response's primary product may be another one; then this licence's code and
                // version must appear in the extra products list. Example: licence code 7 v2.0
                // with a primary code of 5 matches an entry "7, 2.0, pro" and takes edition pro.
                if (this.m_response.LicenseProductCode != this.m_ProductCode ||
                    this.m_response.LicenseMajorVersion != this.m_MajorVersion ||
                    this.m_response.LicenseMinorVersion != this.m_MinorVersion
                    )
                {
                    foreach (Product p in this.m_response.Products)
                    {
                        if (this.m_ProductCode == p.LicenseProductCode &&
                            this.m_MajorVersion == p.LicenseMajorVersion &&
                            this.m_MinorVersion == p.LicenseMinorVersion
                           )
                        {
                            foundProductVersion = true;
                            this.m_Edition = p.Edition;
                        }
                    }
                }
                else
                {
                    foundProductVersion = true;
                    this.m_Edition = this.m_response.Edition;
                }

                if (!foundProductVersion)
                {
                    throw new ActivationException(ClientResources.RESPONSE_MISMATCH);
                }
                else
                {
                    // Normal activation is checked in this order: session (only when
                    // fCheckSessionId), serial number, then machine hash.
                    if (!this.m_response.Extension)
                    {
                        if (fCheckSessionId && this.m_response.Session != this.m_Session)
                            throw new ActivationException(ClientResources.RESPONSE_WRONG_SESSION);
                        else if (this.m_response.LicenseSerialNumber != this.m_SerialNumber)
                        {/* "The xml response contains the wrong data - the serial number doesn't match"*/
                            throw new ActivationException(ClientResources.RESPONSE_MISMATCH);
                        }
                        else
                        {
                            // Uses the explicit machine hash when one is given, else the stored
                            // one; how close the hashes must be is decided by
                            // Licensing.HashesAreSimilar.
                            if (Licensing.HashesAreSimilar(this.m_response.LicenseMachineHash, !string.IsNullOrEmpty(machineHash) ? machineHash : this.MachineHash))
                            {
                                this.m_Activated = true;
                            }
                            else
                            {
                                throw new ActivationException(ClientResources.RESPONSE_WRONG_PC);
                            }
                        } // if
                    }
                    else
                    { // this is an extension request
                        // For extension responses the session is always checked, whatever
                        // fCheckSessionId says.
                        if (this.m_response.Session != this.m_Session)
                        {
                            throw new ActivationException(ClientResources.RESPONSE_WRONG_SESSION);
                        }
                        // The products registered under the previous serial are deactivated before
                        // the forced extension, so a second extension goes through even though
                        // m_Extended is already set.
                        foreach (Product p in this.ProductsActivatedNoNameResolution)
                        {
                            Deactivate(this, machineHash, this.m_strOldSerialNumber, p, this.Mode, this.Connection, this.InstanceName);
                        }
                        this.ExtendTrial(machineHash, true);
                        // response is set before returning false so DoActivate still receives the
                        // parsed response.
                        response = this.m_response;

                        //Preserve behaviour for old dialog's extension during activation support
                        this.SerialNumber = "";
                        // Returning false makes DoActivate switch to PersistNever, so an extension
                        // response is never saved as a licence.
                        this.Activated = false;
                        return false;
                    }
                }
            }
            else
            {
                // A bad signature or format is reported with the message set by
                // GetInformationFromLicense.
                throw new ActivationException(this.m_response.ErrorMessage);
            }

            response = this.m_response;
            return true;
        }

        /// <summary>
        /// Writes the response XML and the serial number to the remote serial-number tree, under
        /// the primary product's key and then under each extra product's key. SQL errors are
        /// ignored for each value so one failed write does not stop the others.
        /// </summary>
        private void PersistActivationRemote(string machineHash, string xml, Licence.Response response, string strInstance)
        {
            // The connection state is checked before any write.
            RemoteUtils.CheckRemoteState(this.m_connection);

            string strsubkey;
            // An instance segment is added only when strInstance is not empty, and the machine
            // hash only together with it; the segment's text comes from InstanceName. Example:
            // App\2.1\INST\H.
            if (!string.IsNullOrEmpty(machineHash))
                strsubkey = this.m_ProductName + "\\" + this.m_MajorVersion + "." + this.m_MinorVersion + (strInstance == "" ? "" : ("\\" + this.InstanceName + "\\" + machineHash));
            else
                strsubkey = this.m_ProductName + "\\" + this.m_MajorVersion + "." + this.m_MinorVersion + (strInstance == "" ? "" : ("\\" + this.InstanceName));

            try
            {
                RemoteUtils.WriteStringToReg(this.m_connection, RegRoot.ZALRILIO_ROOT, strsubkey, "License", xml);
            }
            catch (System.Data.SqlClient.SqlException)
            { }

            try
            {
                RemoteUtils.WriteStringToReg(this.m_connection, RegRoot.ZALRILIO_ROOT, strsubkey, "Serial number", this.m_SerialNumber);
            }
            catch (System.Data.SqlClient.SqlException)
            { }

            // Each extra product gets the same response XML and serial number under a key named
            // from that product's own name and version.
            foreach (Licence.Product p in response.Products)
            {
                if (!string.IsNullOrEmpty(machineHash))
                    strsubkey = p.ProductName + "\\" + p.LicenseMajorVersion + "." + p.LicenseMinorVersion + (strInstance == "" ? "" : ("\\" + this.InstanceName + "\\" + machineHash));
                else
                    strsubkey = p.ProductName + "\\" + p.LicenseMajorVersion + "." + p.LicenseMinorVersion + (strInstance == "" ? "" : ("\\" + this.InstanceName));

                try
                {
                    RemoteUtils.WriteStringToReg(this.m_connection, RegRoot.ZALRILIO_ROOT, strsubkey, "License", xml);
                }
                catch (System.Data.SqlClient.SqlException)
                { }

                try
                {
                    RemoteUtils.WriteStringToReg(this.m_connection, RegRoot.ZALRILIO_ROOT, strsubkey, "Serial number", this.m_SerialNumber);
                }
                catch (System.Data.SqlClient.SqlException)
                { }
            }
        }

        /// <summary>
        /// Selects the base key that OpenCreateRegistryKey opens from: the machine software key or
        /// the classes root.
        /// </summary>
        internal enum eRegistryKeyRoot
        {
            eHKLMSoftware,
            eClassesRoot
        }

        /// <summary>
        /// Creates the key when it is missing.
        /// </summary>
        internal static RegistryKey OpenCreateRegistryKey(eRegistryKeyRoot erkr, string strRegistryKey, bool fWriteable)
        {
            return OpenCreateRegistryKey(erkr, strRegistryKey, fWriteable, true);
        }

        /// <summary>
        /// Opens a key below the chosen root and creates it when missing. It returns null only when
        /// fTryCreateKey is false and the key does not exist. Other failures come out as
        /// RegistryMissingException. Creation reopens a writable root, either at the parent (when
        /// the parent exists) so only the last part is created, or at the root so the whole path is
        /// created.
        /// </summary>
        internal static RegistryKey OpenCreateRegistryKey(eRegistryKeyRoot erkr, string strRegistryKey, bool fWriteable, bool fTryCreateKey)
        {
            try
            {
                RegistryKey rkRoot;
                switch (erkr)
                {
                    case eRegistryKeyRoot.eHKLMSoftware:
                        // The root is first opened read-only; a writable root is opened only when
                        // a key has to be created.
                        rkRoot = Client.ServerComms.Utils.RKLocalMachineSoftware(false);
                        break;
                    case eRegistryKeyRoot.eClassesRoot:
                        rkRoot = Client.ServerComms.Utils.RKClassesRoot(false);
                        break;
                    default:
                        throw new RegistryMissingException("Invalid value for RegistryKeyRoot");
                }
                if(rkRoot == null)
                    throw new RegistryMissingException("Cannot find required root key");

                RegistryKey rk;
                if ((rk = rkRoot.OpenSubKey(strRegistryKey, fWriteable)) == null)
                {
                    if (!fTryCreateKey)
                    {
                        rkRoot.Close();
                        return null;
                    }
                    try
                    { // we may need to create the parents of this individual key
                        string[] strParts = strRegistryKey.Split('\\');
                        if (strParts.Length < 1)
                            throw new RegistryMissingException(string.Format("Cannot create sub key '{0}' , too small", strRegistryKey));
                        string strParent = null;
                        if (strParts.Length > 1)
                        {
                            // Example: for A\B\C with A\B present, the root is reopened at A\B and
                            // only C is created.
                            strParent = string.Join("\\", strParts, 0, strParts.Length - 1);
                            if ((rk = rkRoot.OpenSubKey(strParent, fWriteable)) != null)
                            {
                                rk.Close();
                                strRegistryKey = strParts[strParts.Length - 1];
                            }
                            else
                            {
                                strParent = null;
                            }
                        }
                        // The read-only root is closed before a writable one is opened in its
                        // place.
                        rkRoot.Close();
                        switch (erkr)
                        {
                            case eRegistryKeyRoot.eHKLMSoftware:
                                rkRoot = Client.ServerComms.Utils.RKLocalMachineSoftware(true, strParent);
                                break;
                            case eRegistryKeyRoot.eClassesRoot:
                                rkRoot = Client.ServerComms.Utils.RKClassesRoot(true, strParent);
                                break;
                            default:
                                throw new RegistryMissingException("Invalid value for RegistryKeyRoot");
                        }
                        rk = rkRoot.CreateSubKey(strRegistryKey);
                        // CreateSubKey returns a writable key, so a read-only caller gets the key
                        // closed and reopened read-only.
                        if (!fWriteable)
                        {
                            rk.Close();
                            // re-open the subkey read-only
                            if ((rk = rkRoot.OpenSubKey(strRegistryKey, fWriteable)) == null)
                                throw new RegistryMissingException("Cannot open sub key");
                        }
                    }
                    catch (RegistryMissingException)
                    {
                        throw;
                    }
                    catch
                    {
                        throw new RegistryMissingException("Cannot create missing sub key");
                    }
                }
                rkRoot.Close();
                return rk;
            }
            catch (SecurityException)
            {
                throw new RegistryMissingException("Cannot access key in readonly mode");
            }
            catch (RegistryMissingException)
            {
                throw;
            }
        }

        /// <summary>
        /// Saves a verified response according to the mode. Locally it writes the XML to each
        /// product's licence file and the serial number to each product's serial key. Remote modes
        /// go through PersistActivationRemote. Unknown modes save nothing.
        /// </summary>
        internal void PersistActivationResponse(string machineHash, string xml, Response response)
        {
            switch (this.Mode)
            {
                case LicenseMode.LOCAL_MACHINE:
                    try
                    {
                        // false overwrites any existing file. Failures to write the file are
                        // ignored, so a licence can be saved only in the registry.
                        using (StreamWriter writer = new StreamWriter(this.LicenseFileName(machineHash), false))
                        {
                            writer.Write(xml);
                        }
                    }
                    catch
                    { }
                    try
                    { // main app
                        string strKeyNameSerial = GetSerialKeyName(machineHash, this.m_ProductName, this.m_MajorVersion, this.m_MinorVersion);
                        // A missing or uncreatable serial key for the primary product is passed on
                        // to the caller; access errors are ignored.
                        using (RegistryKey regKeySerial = OpenCreateRegistryKey(eRegistryKeyRoot.eHKLMSoftware, strKeyNameSerial, true))
                        {
                            regKeySerial.SetValue("Serial number", this.m_SerialNumber);
                        }
                    }
                    catch (RegistryMissingException)
                    {
                        throw;
                    }
                    catch (System.Security.SecurityException)
                    { }
                    catch (System.IO.IOException)
                    { }
                    catch (System.UnauthorizedAccessException)
                    { }

                    // Extra products get the same XML under their own file names in the same
                    // directory, and their registry errors are all ignored.
                    foreach (Licence.Product p in response.Products)
                    {
                        try
                        {
                            using (StreamWriter writer = new StreamWriter(System.IO.Path.Combine(this.m_Path,
                                Licensing.LicenseFileNameS(machineHash, p.ProductName, p.LicenseMajorVersion, p.LicenseMinorVersion)), false))
                            {
                                writer.Write(xml);
                            }
                        }
                        catch
                        { }

                        try
                        {
                            string strKeyNameSerial = GetSerialKeyName(machineHash, p.ProductName, p.LicenseMajorVersion, p.LicenseMinorVersion);
                            using (RegistryKey regKeySerial = OpenCreateRegistryKey(eRegistryKeyRoot.eHKLMSoftware, strKeyNameSerial, true))
                            {
                                regKeySerial.SetValue("Serial number", this.m_SerialNumber);
                                // Persisted is set only after the serial number was stored for
                                // that product.
                                p.Persisted = true;
                            }
                        }
                        catch (RegistryMissingException)
                        { }
                        catch (System.Security.SecurityException)
                        { }
                        catch (System.IO.IOException)
                        { }
                        catch (System.UnauthorizedAccessException)
                        { }
                    }
                    break;
                case LicenseMode.REMOTE_MACHINE:
                    this.PersistActivationRemote(machineHash, xml, response, "");
                    break;
                case LicenseMode.REMOTE_INSTANCE:
                    this.PersistActivationRemote(machineHash, xml, response, this.InstanceName);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Deactivates this licence's own serial number across all products, using its mode,
        /// connection and instance.
        /// </summary>
        internal ActionStack Deactivate(string machineHash)
        {
            return Deactivate(this, machineHash, this.SerialNumber, null, this.Mode, this.Connection, this.InstanceName);
        }

        /// <summary>
        /// Chooses the deactivator for the mode. Machine-level remote deactivation passes an empty
        /// instance name, so no instance key is used. An unknown mode returns null without touching
        /// storage, and Close runs only after Deactivate returns.
        /// </summary>
        internal static ActionStack Deactivate(Licence lic, string machineHash, string strSerialNumber, Product prod, LicenseMode mode, SqlConnection conn, string strInstanceName)
        {
            Deactivator d;
            switch (mode)
            {
                case LicenseMode.LOCAL_MACHINE:
                    d = new LocalDeactivator();
                    break;
                case LicenseMode.REMOTE_MACHINE:
                    d = new RemoteDeactivator(conn, "");
                    break;
                case LicenseMode.REMOTE_INSTANCE:
                    d = new RemoteDeactivator(conn, strInstanceName);
                    break;
                default:
                    return null;
            }
            ActionStack act = d.Deactivate(lic, machineHash, strSerialNumber, prod);
            d.Close();
            return act;
        }

        /// <summary>
        /// Checks the signature of a response and reads its fields into response. The document must
        /// hold exactly one data and one signature element. The signature is base64 RSA with SHA-1
        /// over the UTF-8 bytes of the data element's text, tags included. Returns false, with
        /// ErrorMessage set, on format or signature failure.
        /// </summary>
        static internal bool GetInformationFromLicense(XmlNode xmlNDocumentRoot, ref Licence.Response response)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.PreserveWhitespace = true;
            // The node's inner XML is parsed again with whitespace kept; the signature covers
            // exact text, so any reformatting breaks verification.
            xd.LoadXml(xmlNDocumentRoot.InnerXml);

            XmlNodeList datanodelist = xd.GetElementsByTagName("data");
            XmlNodeList signaturenodelist = xd.GetElementsByTagName("signature");
            if (datanodelist.Count != 1 || signaturenodelist.Count != 1)
            {
                response.ErrorMessage = ClientResources.RESPONSE_WRONG_FORMAT;
                return false;
            }

            // read the signature data into a string
            string strdata = datanodelist[0].OuterXml;
            string strsignature = signaturenodelist[0].InnerXml;
            if (strsignature.Length == 0)
            {
                response.ErrorMessage = ClientResources.RESPONSE_NO_SIGNATURE;
                return false;
            }

            // The machine key store is used so the check also works where no user key store is
            // loaded.
            RSACryptoServiceProvider crypt = new RSACryptoServiceProvider(new CspParameters() { Flags = CspProviderFlags.UseMachineKeyStore });
            // The key holds only a modulus and an exponent, so it can check signatures but not
            // create them.
            string strModPubKey = "<RSAKeyValue><Modulus>zLizNmLUd4VlIWee1GXgn/KxEwcghPASQ+NUzZhbY2fTGzpW64T6yEOdHlIbhX1DX6yAz2gMZKfnpQL2aFqxh5ACFV9dONSTzuQzkqeXwFEARsMxGP3eTQSWMpwVhEcraSn1zOqMb3CRDeQpgasq0lv4HRFhbwalOifKarjEL/8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

            //now import the key
            crypt.FromXmlString(strModPubKey);

            // convert signature from base64 to bytes
            byte[] strsignatureB;
            try
            {
                strsignatureB = Convert.FromBase64String(strsignature);
            }
            catch (FormatException)
            {
                response.ErrorMessage = ClientResources.RESPONSE_WRONG_FORMAT;
                return false;
            }
            byte[] strdataA = System.Text.Encoding.UTF8.GetBytes(strdata);

            // Only the data element is covered by the signature; anything outside it is ignored.
            if (!RsaVerifyData(crypt, strdataA, new SHA1Managed(), strsignatureB))
            {
                response.ErrorMessage = ClientResources.RESPONSE_WRONG_SIGNATURE;
                return false;
            }

            // Cleared first, so only a response that contains an extension element is treated as
            // an extension.
            response.Extension = false;

            // Only the data element's direct children are read; unknown element names are skipped.
            foreach (XmlNode xn in datanodelist[0].ChildNodes)
            {
                switch (xn.Name)
                {
                    case "productcodes":
                        // A product whose code or version does not parse as Int32 is skipped and
                        // the rest are still read.
                        foreach (XmlNode product in xn.SelectNodes("product"))
                        {
                            Product p = new Product();
                            try
                            {
                                p.ProductName = product.SelectSingleNode("productname").InnerText;
                                p.LicenseProductCode = Convert.ToInt32(product.SelectSingleNode("productcode").InnerText);
                                p.LicenseMajorVersion = Convert.ToInt32(product.SelectSingleNode("majorversion").InnerText);
                                p.LicenseMinorVersion = Convert.ToInt32(product.SelectSingleNode("minorversion").InnerText);
                                p.Edition = product.SelectSingleNode("edition").InnerText;
                                response.Products.Add(p);
                            }
                            catch (System.FormatException) { }
                            catch (System.OverflowException) { }
                        }
                        break;
                    case "serialnumber":
                        response.LicenseSerialNumber = xn.InnerText;
                        break;
                    case "productcode":
                        // An unparseable number leaves the field at its previous value, which is 0
                        // for a new Response.
                        try
                        {
                            response.LicenseProductCode = Convert.ToInt32(xn.InnerText);
                        }
                        catch (System.FormatException) { }
                        catch (System.OverflowException) { }
                        break;
                    case "majorversion":
                        try
                        {
                            response.LicenseMajorVersion = Convert.ToInt32(xn.InnerText);
                        }
                        catch (System.FormatException) { }
                        catch (System.OverflowException) { }
                        break;
                    case "minorversion":
                        try
                        {
                            response.LicenseMinorVersion = Convert.ToInt32(xn.InnerText);
                        }
                        catch (System.FormatException) { }
                        catch (System.OverflowException) { }
                        break;
                    case "edition":
                        response.Edition = xn.InnerText;
                        break;
                    case "machinehash":
                        response.LicenseMachineHash = xn.InnerText;
                        break;
                    case "extension":
                        response.Extension = true;
                        break;
                    case "session":
                        response.Session = xn.InnerText;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Tries the hash-then-verify path first and falls back to VerifyData if that throws for
        /// any reason.
        /// </summary>
        private static bool RsaVerifyData(RSACryptoServiceProvider rsa, byte[] buffer, HashAlgorithm halg, byte[] signature)
        {
            try
            {
                return RsaVerifyDataFast(rsa, buffer, halg, signature);
            }
            catch
            {
                return rsa.VerifyData(buffer, halg, signature);
            }
        }

        private static bool RsaVerifyDataFast(RSACryptoServiceProvider rsa, byte[] buffer, HashAlgorithm halg, byte[] signature)
        {
            // The hash type's full type name is what CryptoConfig maps and what is passed on to
            // VerifyHash.
            string strT = halg.GetType().ToString();
            string strOid = CryptoConfig.MapNameToOID(strT);
            if (strOid == null)
            {
                // Thrown when the name has no mapping; RsaVerifyData catches it and uses
                // VerifyData instead.
                throw new CryptographicException("Uh-hoh, I couldn't find the oid for {0}", strT);
            }

            byte[] calculatedHash = halg.ComputeHash(buffer);
            return rsa.VerifyHash(calculatedHash, strT, signature);
        }

        internal string GetActivateRequestXML()
        {
            return this.ActivateRequestXML;
        }

        internal string GetDeactivateRequestXML()
        {
            return this.DeactivateRequestXML(null);
        }

        internal string GetDeactivateRequestXML(string machineHash)
        {
            return this.DeactivateRequestXML(machineHash);
        }

        internal bool IsActivated()
        {
            return this.Activated;
        }

        internal bool IsExtended()
        {
            return this.JustExtended;
        }

        internal bool IsTrialExtension()
        {
            // Reads the current response, so it reflects the most recent Activate call.
            return this.m_response.Extension;
        }

        /// <summary>
        /// Adds a product by name only, for deactivation. The primary product is skipped so it is
        /// not listed twice. The new entry keeps version 0.0, which HandleProduct matches as a real
        /// version, not as the -1 wildcard.
        /// </summary>
        internal void AddProductForDeactivation(string strProductName)
        {
            if (this.ProductName == strProductName)
                return;
            Product p = new Product();
            p.ProductName = strProductName;
            this.m_response.Products.Add(p);
        }
        #region Debug
        /// <summary>
        /// Reading DaysLeftInTrial also fixes the trial length at the default if it was unset.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n\tActivated : ");
            sb.Append(this.Activated);
            sb.Append("\r\n\tDaysLeftInTrial : ");
            sb.Append(this.DaysLeftInTrial);
            sb.Append("\r\n\tEdition : ");
            sb.Append(this.Edition);
            sb.Append("\r\n\tSerialNumber : ");
            sb.Append(this.SerialNumber);
            sb.Append("\r\n\tTrialStatus : ");
            sb.Append(this.TrialStatus);
            sb.Append("\r\n\tLicense Mode : ");
            sb.Append(this.Mode);
            return sb.ToString();
        }
        #endregion
        public void SetConnection(SqlConnection connection)
        {
            // A null connection is rejected so the remote modes always have a store to write to.
            if (null == connection)
            {
                throw new System.ArgumentNullException("connection");
            }
            this.m_connection = connection;
        }

        [Obsolete("Please specify a location to retrieve the license from in the registry", false)]
        static public Licence GetLicence(int productCode, string productName, int majorVersion, int minorVersion)
        {
            // Uses the default blob location.
            return GetLicence(productCode, productName, majorVersion, minorVersion, "Blob2");
        }
        /// <summary>
        /// Updates TrialStatus from the stored dates. A licence that is not already tampered
        /// becomes Tampered when any stored date lies in the future or a fixed expiry lies more
        /// than 120 days ahead. An in-trial licence then becomes Expired when its trial time has
        /// passed. Example: 14-day trial first used 15 days ago becomes Expired.
        /// </summary>
        private void DoLicenceTamperAndExpiredCheck()
        {
            // try the reg value now
            if (this.TrialStatus != TrialStatus.Tampered)
            {
                // Turning the clock back makes a saved date appear in the future, which is what
                // this catches.
                if (this.DateFirstUsed > DateTime.UtcNow || this.DateInstalled > DateTime.UtcNow || this.DateLastUsed > DateTime.UtcNow)
                {
                    this.ErrorMessage = "Computer clock has been tampered with - now";
                    this.TrialStatus = TrialStatus.Tampered;
                }
                if (this.DateToExpire > DateTime.MinValue && this.DateToExpire > DateTime.UtcNow.AddDays(MAX_NUMBER_OF_DAYS_IN_TIMEBOMB)) // more than 120 days away
                {
                    this.ErrorMessage = "Computer clock has been tampered with - expiry";
                    this.TrialStatus = TrialStatus.Tampered;
                }
            }
            // we are still not tampered 
            if (this.TrialStatus != TrialStatus.Tampered && this.TrialStatus != TrialStatus.Expired)
            {
                if (this.DateFirstUsed == DateTime.MinValue)
                {
                    // The first check after install marks the first use, which starts a first-use
                    // trial.
                    this.DateFirstUsed = DateTime.UtcNow;
                }
                if (this.TrialStatus == TrialStatus.InTrial)
                {
                    if (this.DateToExpire == DateTime.MinValue)
                    {
                        TimeSpan ts = DateTime.UtcNow.Subtract(this.DateFirstUsed);
                        // Example: 14 days and 1 second after first use exceeds
                        // TimeSpan.FromDays(14), so the status becomes Expired.
                        if (ts > TimeSpan.FromDays(this.NumberOfDaysInTrial))
                        {
                            this.TrialStatus = TrialStatus.Expired;
                        }
                    }
                    else
                    { // we might be expired
                        // A fixed expiry is compared with the current UTC time.
                        if (DateTime.UtcNow > this.DateToExpire)
                        {
                            this.TrialStatus = TrialStatus.Expired;
                        }
                    }
                }
            }
        }

        static public Licence GetLicence(int productCode, string productName, int majorVersion, int minorVersion, string location)
        {
            return GetLicence(null, productCode, productName, majorVersion, minorVersion, location);
        }

        static public Licence GetLicence(int productCode, string productName, int majorVersion, int minorVersion, string location, int numberOfDaysInTrial)
        {
            // Local-machine form with a caller-chosen trial length.
            return GetLicence(null, productCode, productName, majorVersion, minorVersion, location, numberOfDaysInTrial);
        }

        /// <summary>
        /// Key path of the hidden key tree that holds encrypted blobs: the tree's root, then
        /// Product\Major.Minor, with \Hash appended when a machine hash is given. Example:
        /// App\2.1\H.
        /// </summary>
        internal static string GetHiddenKeyName(string machineHash, string productName, int majorVersion, int minorVersion)
        {
            if (string.IsNullOrEmpty(machineHash))
                return "Thingummy Software\\Licensing\\" + productName + '\\' + majorVersion + '.' + minorVersion;
            else
                return "Thingummy Software\\Licensing\\" + productName + '\\' + majorVersion + '.' + minorVersion + @"\" + machineHash;
        }

        /// <summary>
        /// Same layout in the serial-number tree, which holds Serial number values and is the tree
        /// LocalDeactivator walks first.
        /// </summary>
        internal static string GetSerialKeyName(string machineHash, string productName, int majorVersion, int minorVersion)
        {
            if (string.IsNullOrEmpty(machineHash))
                return "ZalriLio\\Licensing\\" + productName + '\\' + majorVersion + '.' + minorVersion;
            else
                return "ZalriLio\\Licensing\\" + productName + '\\' + majorVersion + '.' + minorVersion + @"\" + machineHash;
        }

        /// <summary>
        /// GUID marker key under the classes root. InitializeAtInstall uses it to record that it
        /// has already run.
        /// </summary>
        private static string GetGuidKeyName(string guid)
        {
            return @"CLSID\" + guid;
        }

        //Pass null for machineHash to use the default
        internal static Licence GetLicence(string machineHash, int productCode, string productName, int majorVersion, int minorVersion, string location)
        {
            // Uses the default 14-day trial.
            return GetLicence(machineHash, productCode, productName, majorVersion, minorVersion, location, DEFAULT_NUMBER_OF_DAYS_IN_TRIAL);
        }

        //Pass null for machineHash to use the default
        internal static Licence GetLicence(string machineHash, int productCode, string productName, int majorVersion, int minorVersion, string location, int numberOfDaysInTrial)
        {
            Licensing.ThrowIfNotValidBoundedString(productName, true, 0, 255, "productName");
            Licensing.ThrowIfNotValidBoundedString(location, true, 0, 255, "location");
            Licensing.ThrowIfNotValidBoundedInt(productCode, 0, 999, "productCode");
            Licensing.ThrowIfNotValidBoundedInt(majorVersion, 0, 999, "majorVersion");
            Licensing.ThrowIfNotValidBoundedInt(minorVersion, 0, 999, "minorVersion");
            // The trial length is checked against DEFAULT_NUMBER_OF_DAYS_IN_TRIAL and 28.
            Licensing.ThrowIfNotValidBoundedInt(numberOfDaysInTrial, Licence.DEFAULT_NUMBER_OF_DAYS_IN_TRIAL, 28, "numberOfDaysInTrial");

            // Install-time defaults are used only if no blob can be read; a blob that loads
            // replaces this instance.
            Licence lret = new Licence(null, 0, DateTime.MinValue, location, LicenseMode.LOCAL_MACHINE);
            string strSubKeyName = GetHiddenKeyName(machineHash, productName, majorVersion, minorVersion);
            string strKeyNameSerial = GetSerialKeyName(machineHash, productName, majorVersion, minorVersion);

            try
            {
                // Without a licence directory the licence is marked tampered and the blob is not
                // read.
                lret.Path = Licensing.CreateLicenseDirectory();
            }
            catch (Exception e)
            {
                lret.ErrorMessage = e.Message;
                lret.TrialStatus = TrialStatus.Tampered;
            }


            RegistryKey regKey = null;
            MemoryStream ms = null;

            if (lret.TrialStatus != TrialStatus.Tampered)
            {
                try
                {
                    // This overload creates the key when it is missing, so a new key with no blob
                    // value is caught by the check below.
                    regKey = OpenCreateRegistryKey(eRegistryKeyRoot.eHKLMSoftware, strSubKeyName, false);
                    // NULL signals that we didn't find the registry key - this is bad and means tampered because if it didn't exist we would have created it above
                    if (regKey == null)
                    {
                        lret.TrialStatus = TrialStatus.Tampered;
                        lret.ErrorMessage = "Missing registry key";
                    }
                    else
                    {
                        // A value of another registry type fails the cast, and the catch below
                        // marks the licence tampered.
                        byte[] bufReg = (byte[])regKey.GetValue(location);

                        // no Blob means we were tampered with
                        if (bufReg == null)
                        {
                            lret.ErrorMessage = "Registry has been tampered with - missing";
                            lret.TrialStatus = TrialStatus.Tampered;
                        }
                        else
                        { // decrypt Blob into our object
                            byte[] bufDecrypted = Client.ServerComms.Utils.Decrypt(bufReg);
                            ms = new MemoryStream(bufDecrypted);
                            // lret is replaced by a new instance, so the Path and any message set
                            // earlier are lost; this is why Path is set again below.
                            lret = Deserialize(ms);
                            
                            // A blob only counts for the product code and location it was written
                            // for.
                            if (lret.ProductCode != productCode || lret.Location != location)
                            {
                                lret.ErrorMessage = "Registry has been tampered with - mismatch";
                                lret.TrialStatus = TrialStatus.Tampered;
                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    lret.ErrorMessage = e.Message;
                    lret.TrialStatus = TrialStatus.Tampered;
                }
                finally
                {
                    if (regKey != null) regKey.Close();
                    if (ms != null) ms.Close();
                }
            }
            try
            {
                // Sets the directory on whichever instance lret now holds.
                lret.Path = Licensing.CreateLicenseDirectory();
            }
            catch (Exception e)
            {
                lret.ErrorMessage = e.Message;
                lret.TrialStatus = TrialStatus.Tampered;
            }

            // The machine hash given by the caller is used; when none is given the local one is
            // calculated.
            lret.MachineHash = string.IsNullOrEmpty(machineHash) ? ZalriLio.Licensing.Client.ServerComms.Utils.GetMachineHash() : machineHash;
            // The caller's product identity overwrites whatever the blob held, so a file or
            // registry key name built afterwards uses the requested product.
            lret.ProductCode = productCode;
            // An empty serial skips validation and keeps the old serial field unchanged.
            lret.SerialNumber = "";
            // this can get overwritten by an old style file serial number
            lret.ProductName = productName;
            // probably not set by the serial number.
            lret.MajorVersion = majorVersion;
            // probably not set by the serial number.
            lret.MinorVersion = minorVersion;
            // probably not set by the serial number.
            lret.NumberOfDaysInTrial = numberOfDaysInTrial;

            lret.DoLicenceTamperAndExpiredCheck();

            // try our serial number registry key
            string strSerial = null;
            try
            {
                // The versioned serial key is read first; this overload creates the key when it is
                // missing.
                regKey = OpenCreateRegistryKey(eRegistryKeyRoot.eHKLMSoftware, strKeyNameSerial, false);
                // NULL means that the key wasn't there -in which case we have no serial number
                if (regKey != null)
                {
                    strSerial = (string)regKey.GetValue("Serial number");
                    regKey.Close();
                }
            }
            catch (RegistryMissingException e)
            {
                lret.ErrorMessage = e.Message;
                lret.TrialStatus = TrialStatus.Tampered;
            }
            // no serial number ?
            if (strSerial == null || !Licensing.IsValidSerialNumber(strSerial))
            {
                // look in the machine key
                string strMachineKey = "ZalriLio\\Licensing" + '\\' + productName;
                try
                {
                    regKey = OpenCreateRegistryKey(eRegistryKeyRoot.eHKLMSoftware, strMachineKey, false);
                    // NULL means that the key wasn't there -in which case we have no serial number
                    if (regKey != null)
                    {
                        strSerial = (string)regKey.GetValue("Serial number");
                        regKey.Close();
                    }
                }
                catch (RegistryMissingException e)
                {
                    lret.ErrorMessage = e.Message;
                    lret.TrialStatus = TrialStatus.Tampered;
                }
            }

            // Only a serial that passes validation is used, whichever key it came from.
            if (strSerial != null && Licensing.IsValidSerialNumber(strSerial))
            {
                lret.SerialNumber = strSerial;
                // Also recorded as the old serial, so a later extension response deactivates under
                // it.
                lret.m_strOldSerialNumber = strSerial;
                if (lret.Path != null)
                {
                    // The file name uses the caller's machine hash, which may be null, while the
                    // replay below checks against lret.MachineHash.
                    string strPath = lret.LicenseFileName(machineHash);
                    if (File.Exists(strPath))
                    {
                        try
                        { // reload license information from data as we now have a serial number
                            // Replaying the saved response restores Activated and Edition. It uses
                            // PersistAlways and no session check, so the files and serial values
                            // are written again.
                            lret.ActivateFromFile(lret.MachineHash, strPath);
                        }
                        catch (Exception e)
                        {
                            // A response that no longer checks out leaves the trial state
                            // unchanged and only records the reason.
                            lret.ErrorMessage = e.Message;
                        }
                    }
                }
            }

            // write out oldest version that hasn't been tampered with
            lret.DateLastUsed = DateTime.UtcNow;
            try
            {
                WriteLicenseToRegistry(machineHash, lret);
            }
            catch (RegistryMissingException e)
            {
                lret.ErrorMessage = e.Message;
                lret.TrialStatus = TrialStatus.Tampered;
            }
            return lret;
        }

        /// <summary>
        /// Installer entry point: validates the serial, writes the initial trial blob, reloads it,
        /// sets the serial and activates through the web service. The response is saved only if
        /// activation succeeds, and service failures reach the caller as exceptions.
        /// </summary>
        public static void InitializeAndActivateAtInstall(string strSerialNumber, string productName, int productCode, int majorVersion, int minorVersion, string guid, string location, DateTime expiry)
        {
            if (!Licensing.IsValidSerialNumber(strSerialNumber))
            {
                throw new LicensingException("Serial Number is an invalid format.");
            }

            InitializeAtInstall(productName, productCode, majorVersion, minorVersion, guid, location, expiry);

            // reload
            Licence lic = GetLicence(productCode, productName, majorVersion, minorVersion, location);

            // set serial number
            lic.SerialNumber = strSerialNumber;

            // doactivate
            lic.DoActivation(PersistStates.PersistOnlyIfActivated);
        }

        /// <summary>
        /// Remote counterpart of GetLicence. Machine and instance names come from the connection's
        /// DataSource, the blob is read from the blob root, the hash comes from the server, and the
        /// serial and License XML are read from the serial root. There is no trial-length argument,
        /// so the default applies.
        /// </summary>
        public static Licence GetRemoteLicense(int productCode, string productName, int majorVersion, int minorVersion, string location, LicenseMode mode, SqlConnection connection)
        {
            Licensing.ThrowIfNotValidBoundedString(productName, true, 0, 255, "productName");
            Licensing.ThrowIfNotValidBoundedString(location, true, 0, 255, "location");
            Licensing.ThrowIfNotValidBoundedInt(productCode, 0, 999, "productCode");
            Licensing.ThrowIfNotValidBoundedInt(majorVersion, 0, 999, "majorVersion");
            Licensing.ThrowIfNotValidBoundedInt(minorVersion, 0, 999, "minorVersion");

            Licence lret = new Licence(connection, 0, DateTime.MinValue, location, mode);
            string strSubKeyName = null;

            // The connection state is checked before any remote read.
            RemoteUtils.CheckRemoteState(connection);
            string[] sVals = connection.DataSource.Split('\\');
            // Example: DataSource "sql01\inst" gives machine SQL01 and, at instance level,
            // instance INST.
            string strMachineName = sVals[0].ToUpperInvariant();
            lret.MachineName = strMachineName;

            string strInstanceName = null;
            switch (mode)
            {
                case LicenseMode.REMOTE_MACHINE:
                    strSubKeyName = productName + '\\' + majorVersion + '.' + minorVersion;
                    break;
                case LicenseMode.REMOTE_INSTANCE:
                    if (LicenseMode.REMOTE_INSTANCE == mode)
                    {
                        // A DataSource with no instance part, or an empty one, uses the instance
                        // name DEFAULT.
                        if (sVals.Length < 2 || sVals[1] == "")
                            strInstanceName = "DEFAULT";
                        else
                        {
                            strInstanceName = sVals[1].ToUpperInvariant();
                        }
                    }
                    // Instance-level blobs live under Product\Major.Minor\INSTANCE; an unknown
                    // mode leaves the key name null.
                    strSubKeyName = productName + '\\' + majorVersion + '.' + minorVersion + '\\' + strInstanceName;
                    lret.InstanceName = strInstanceName;
                    break;
                default:
                    break;
            }

            MemoryStream ms = null;

            try
            {
                byte[] bufReg = RemoteUtils.ReadByteFromReg(connection, RegRoot.THINGUMMY_ROOT, strSubKeyName, location);
                // no Blob means we were tampered with
                if (bufReg == null)
                {
                    lret.ErrorMessage = "Registry has been tampered with - missing";
                    lret.TrialStatus = TrialStatus.Tampered;
                }
                else
                { // decrypt Blob into our object
                    byte[] bufDecrypted = Client.ServerComms.Utils.Decrypt(bufReg);
                    ms = new MemoryStream(bufDecrypted);
                    lret = Deserialize(ms);

                    // A remote blob must match product code, location, mode, machine and instance;
                    // a blob copied from another server or instance is marked tampered.
                    if (lret.ProductCode != productCode || lret.Location != location || lret.Mode != mode ||
                        lret.MachineName != strMachineName || lret.InstanceName != strInstanceName)
                    {
                        lret.ErrorMessage = "Registry has been tampered with - mismatch";
                        lret.TrialStatus = TrialStatus.Tampered;
                    }
                }
            }
            catch (Exception e)
            {
                // Messages are appended, so earlier text stays in ErrorMessage.
                lret.ErrorMessage += e.Message;
                lret.TrialStatus = TrialStatus.Tampered;
            }
            finally
            {
                if (ms != null) 
                    ms.Close();
            }

            // The hash comes from the server for the machine or the instance, so activation binds
            // to the server, not to the client running this code.
            switch(mode)
            {
                case LicenseMode.REMOTE_MACHINE:
                    lret.MachineHash = RemoteUtils.GetMachineHash(connection, strMachineName);
                    break;
                case LicenseMode.REMOTE_INSTANCE:
                    lret.MachineHash = RemoteUtils.GetInstanceHash(connection, strMachineName, strInstanceName);
                    break;
            }
            lret.ProductCode = productCode;
            lret.SerialNumber = "";
            // this can get overwritten by an old style file serial number
            lret.ProductName = productName;
            // probably not set by the serial number.
            lret.MajorVersion = majorVersion;
            // probably not set by the serial number.
            lret.MinorVersion = minorVersion;
            // probably not set by the serial number.

            lret.DoLicenceTamperAndExpiredCheck();

            // try our serial number registry key
            string strSerial = null;
            try
            {
                // The serial is read from the same key path in the serial root; SQL errors just
                // leave it null.
                strSerial = RemoteUtils.ReadStringFromReg(connection, RegRoot.ZALRILIO_ROOT, strSubKeyName, "Serial number");
            }
            catch (System.Data.SqlClient.SqlException)
            { }

            if (strSerial != null && Licensing.IsValidSerialNumber(strSerial))
            {
                lret.SerialNumber = strSerial;
                try
                {
                    // The stored License XML is replayed to restore the activation; failures are
                    // only recorded.
                    lret.ActivateFromString(lret.MachineHash, RemoteUtils.ReadStringFromReg(connection, RegRoot.ZALRILIO_ROOT, strSubKeyName, "License"));
                }
                catch (Exception e)
                {
                    lret.ErrorMessage += e.Message;
                }
            }

            // write out oldest version that hasn't been tampered with
            lret.DateLastUsed = DateTime.UtcNow;
            // Unlike GetLicence, failures here are not caught and reach the caller.
            WriteLicenseToRemoteRegistry(connection, strSubKeyName, lret);
            return lret;
        }


        /// <summary>
        /// The file is loaded with whitespace kept and without resolving external entities; the
        /// signature covers exact text. The response is saved again and the session is not checked.
        /// </summary>
        private void ActivateFromFile(string fileName)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.PreserveWhitespace = true;
            xd.Load(fileName);
            this.DoActivate(null, xd, PersistStates.PersistAlways, false);
        }

        private void ActivateFromFile(string machineHash, string fileName)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.PreserveWhitespace = true;
            xd.Load(fileName);
            this.DoActivate(machineHash, xd, PersistStates.PersistAlways, false);
        }

        private void ActivateFromString(string machineHash, string data)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.PreserveWhitespace = true;
            xd.LoadXml(data);
            this.DoActivate(machineHash, xd, PersistStates.PersistAlways, false);
        }

        /// <summary>
        /// For a response pasted or received by the caller: nothing is saved, and a parse failure
        /// becomes ActivationException with the wrong-format message.
        /// </summary>
        public void ActivateFromXML(string xml)
        {
            XmlDocument xd = new XmlDocument(); 
            try
            {
                xd.XmlResolver = null;
                xd.PreserveWhitespace = true;
                xd.InnerXml = xml;
            }
            catch
            {
                throw new ActivationException(ClientResources.RESPONSE_WRONG_FORMAT);
            }

            this.DoActivate(null, xd, PersistStates.PersistNever, false);
        }

        public void ActivateFromXML(string machineHash, string xml)
        {
            XmlDocument xd = new XmlDocument();
            try
            {
                xd.XmlResolver = null;
                xd.PreserveWhitespace = true;
                xd.InnerXml = xml;
            }
            catch
            {
                throw new ActivationException(ClientResources.RESPONSE_WRONG_FORMAT);
            }

            this.DoActivate(machineHash, xd, PersistStates.PersistNever, false);
        }

        /// <summary>
        /// Shared end point of every activation path. It runs Activate on the document node and
        /// then saves the response according to eps. It returns the parsed response; failed checks
        /// throw from Activate before anything is saved.
        /// </summary>
        internal Response DoActivate(string machineHash, XmlNode document, PersistStates eps, bool fCheckSessionID)
        {
            Response response;
            // Selecting "/" yields the document node; Activate re-parses its inner XML.
            if (!this.Activate(machineHash, document.SelectSingleNode(@"/"), fCheckSessionID, out response))
            {
                // An extension response makes Activate return false, and it is never saved.
                eps = PersistStates.PersistNever;
            }

            switch (eps)
            {
                case PersistStates.PersistAlways:
                    // The document node's inner XML is the whole document text, and that text is
                    // saved.
                    this.PersistActivationResponse(machineHash, document.SelectSingleNode(@"/").InnerXml, response);
                    break;
                case PersistStates.PersistOnlyIfActivated:
                    // Activate sets Activated on success, so this saves only activations that
                    // passed.
                    if (this.Activated)
                    {
                        this.PersistActivationResponse(machineHash, document.SelectSingleNode(@"/").InnerXml, response);
                    }
                    break;
                case PersistStates.PersistNever:
                default:
                    break;
            }
            return response;
        }

        private void ActivateFromString(string data)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.PreserveWhitespace = true;
            xd.LoadXml(data);
            this.DoActivate(null, xd, PersistStates.PersistAlways, false);
        }

        /// <summary>
        /// Checks a response for a bare licence that holds only the serial number and saves
        /// nothing. The returned instance carries the parsed response in LicResponse.
        /// </summary>
        public static Licence ActivateOnly(string machineHash, string strSerialNumber, string strXml)
        {
            if (!Licensing.IsValidSerialNumber(strSerialNumber))
            {
                throw new System.ArgumentException("Invalid Serial Number", "strSerialNumber");
            }
            Licence lic = new Licence();
            lic.SerialNumber = strSerialNumber;

            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.PreserveWhitespace = true;
            try
            {
                xd.LoadXml(strXml);
            }
            catch (XmlException)
            {
                throw new ActivationException(ClientResources.RESPONSE_WRONG_FORMAT);
            }

            lic.LicResponse = lic.DoActivate(machineHash ,xd, PersistStates.PersistNever, false);

            return lic;
        }

        internal void DoDeactivation(string strSerialNo, bool fDeactivateDirectlyUsingWebService, IList<string> lstProducts)
        {
            // Uses the local machine hash.
            this.DoDeactivation(null, strSerialNo, fDeactivateDirectlyUsingWebService, lstProducts);
        }

        /// <summary>
        /// Looks up the products registered under SerialNumber and deactivates them through
        /// m_license, calling the web service directly. Returns true only when the serial had at
        /// least one product; any exception, including a service failure, gives false.
        /// </summary>
        public bool DoDeactivation(string SerialNumber, Licence m_license)
        {
            bool fDeactivated = false;
            try
            {
                IDictionary<string, IList<Licence.Product>> dictRegisteredProducts = Licensing.DictGetAllRegisteredProducts(true);
                foreach (string Key in dictRegisteredProducts.Keys)
                {
                    if (Key == SerialNumber)
                    {
                        IList<Licence.Product> InstalledProducts;
                        dictRegisteredProducts.TryGetValue(Key, out InstalledProducts);
                        
                        if (InstalledProducts.Count >= 1)
                        {
                            List<string> arrProducts = new List<string>(InstalledProducts.Count);

                            foreach (Licence.Product productInList in InstalledProducts)
                            {
                                arrProducts.Add(productInList.ProductName);
                            }
                            fDeactivated = true;
                            m_license.DoDeactivation(Key, true, arrProducts);
                        }
                    }
                }                
            }
            catch (Exception)
            {
                return false;
            }
            return fDeactivated;
        }
            
        /// <summary>
        /// Deactivates strSerialNo for the named products on a temporary copy of this licence. The
        /// first name becomes the primary product and the rest are added as extras. Local or remote
        /// storage is cleared first and, if asked, the server is told. Service failures restore the
        /// cleared storage before the exception is rethrown.
        /// </summary>
        internal void DoDeactivation(string machineHash, string strSerialNo, bool fDeactivateDirectlyUsingWebService, IList<string> lstProducts)
        {
            Licence licTemp = new Licence();
            // The temporary copy shares this instance's Response object, so changes to its product
            // list also change this instance's list.
            licTemp.CopyFromOtherLicence(this);
            licTemp.m_strOldSerialNumber = strSerialNo;
            licTemp.SerialNumber = strSerialNo;
            // An empty product list throws ArgumentOutOfRangeException here, before anything is
            // deleted.
            licTemp.m_ProductName = lstProducts[0];
            licTemp.m_response.Products.Clear();
            for (int i = 1; i < lstProducts.Count; i++)
            {
                licTemp.AddProductForDeactivation(lstProducts[i]);
            }

            // Storage is cleared before the server call, and the returned stack records every
            // deletion so it can be undone.
            ActionStack act = licTemp.Deactivate(machineHash);
            if (fDeactivateDirectlyUsingWebService)
            {
                try
                {
                    licTemp.DeactivateFromWebService(machineHash, IntPtr.Zero);

                }
                catch (SoapException)
                {
                    // A SOAP fault undoes the local deletions and is reported with the SOAP error
                    // message.
                    act.ReverseActions();
                    throw new ActivationException(ClientResources.RESPONSE_SOAP_ERROR);
                }
                catch (ActivationException _aex)
                {
                    // Only connection errors undo the deletions; other ActivationExceptions keep
                    // the local deactivation and are rethrown.
                    if (_aex.ConnectionError)
                    {
                        act.ReverseActions();
                    }
                    throw;
                }
            }

            // Takes back the state of the temporary copy, such as the Activated and Edition values
            // the deactivator reset, and gives this instance a new, empty Response.
            this.CopyFromOtherLicenceNoProducts(licTemp);

        }
        /// <summary>
        /// The same as ActivateFromXML(xml) except that the caller chooses persistence and the
        /// response session must match this licence's session.
        /// </summary>
        public virtual void ActivateFromXML(string xml, PersistStates eps)
        {
            XmlDocument xd = new XmlDocument();
            try
            {
                xd.XmlResolver = null;
                xd.PreserveWhitespace = true;
                xd.InnerXml = xml;
            }
            catch
            {
                throw new ActivationException(ClientResources.RESPONSE_WRONG_FORMAT);
            }

            this.DoActivate(null, xd, eps, true);
        }

        public void ActivateFromXML(string machineHash, string xml, PersistStates eps)
        {
            XmlDocument xd = new XmlDocument();
            try
            {
                xd.XmlResolver = null;
                xd.PreserveWhitespace = true;
                xd.InnerXml = xml;
            }
            catch
            {
                throw new ActivationException(ClientResources.RESPONSE_WRONG_FORMAT);
            }

            this.DoActivate(machineHash, xd, eps, true);
        }

        /// <summary>
        /// Serializes the licence, encrypts the bytes and stores them as a binary value named after
        /// Location under the hidden key for its product and version. The key is created when
        /// missing; if it still cannot be obtained the method returns without writing.
        /// </summary>
        internal static void WriteLicenseToRegistry(string machineHash, Licence licence)
        {
            string strSubKeyName = GetHiddenKeyName(machineHash, licence.ProductName, licence.MajorVersion, licence.MinorVersion);

            using (RegistryKey hiddenKey = OpenCreateRegistryKey(eRegistryKeyRoot.eHKLMSoftware, strSubKeyName, true))
            {
                if(hiddenKey == null)
                    return;
                // write out this License object to a memory stream so that the data can be encrytped and stored 
                // in the registry
                byte[] rgbEncrypted;
                using (MemoryStream ms = new MemoryStream())
                {
                    licence.Serialize(ms);
                    byte[] licBuffer = ms.ToArray();
                    rgbEncrypted = Client.ServerComms.Utils.Encrypt(licBuffer);
                }

                hiddenKey.SetValue(licence.Location, rgbEncrypted);
            }
        }

        /// <summary>
        /// Remote counterpart: the same serialize-and-encrypt steps, written to the blob root at
        /// keyPath under the value named Location.
        /// </summary>
        private static void WriteLicenseToRemoteRegistry(SqlConnection connection, string keyPath, Licence licence)
        {
            byte[] licBuffer;
            using (MemoryStream ms = new MemoryStream())
            {
                licence.Serialize(ms);
                licBuffer = ms.ToArray();
            }

            byte[] rgbEncrypted = Client.ServerComms.Utils.Encrypt(licBuffer);
            RemoteUtils.WriteByteToReg(connection, RegRoot.THINGUMMY_ROOT, keyPath, licence.Location, rgbEncrypted);
        }

        [Obsolete("Please specify a location to store the license in the registry", false)]
        static public void InitializeAtInstall(string productName, int productCode, int majorVersion, int minorVersion, string guid)
        {
            // Uses the default location and no fixed expiry.
            InitializeAtInstall(productName, productCode, majorVersion, minorVersion, guid, "Blob2", DateTime.MinValue);
        }

        static public void InitializeAtInstall(string productName, int productCode, int majorVersion, int minorVersion, string guid, string location)
        {
            InitializeAtInstall(productName, productCode, majorVersion, minorVersion, guid, location, DateTime.MinValue);
        }

        /// <summary>
        /// Prepares a machine for the trial on first install and does nothing on later runs. It
        /// checks for the GUID marker key and creates it together with the serial and hidden keys,
        /// granting permissions where the platform allows. It writes a new trial blob only when
        /// none exists under location. Registry failures make it return quietly.
        /// </summary>
        static public void InitializeAtInstall(string productName, int productCode, int majorVersion, int minorVersion, string guid, string location, DateTime expiry)
        {
            Licensing.ThrowIfNotValidBoundedString(productName, true, 0, 255, "productName");
            Licensing.ThrowIfNotValidBoundedString(guid, true, 0, 255, "guid");
            Licensing.ThrowIfNotValidBoundedString(location, true, 0, 255, "location");
            Licensing.ThrowIfNotValidBoundedInt(productCode, 0, 999, "productCode");
            Licensing.ThrowIfNotValidBoundedInt(majorVersion, 0, 999, "majorVersion");
            Licensing.ThrowIfNotValidBoundedInt(minorVersion, 0, 999, "minorVersion");

            string strSubKeyName = GetHiddenKeyName(null, productName, majorVersion, minorVersion);
            string strKeyNameSerial = GetSerialKeyName(null, productName, majorVersion, minorVersion);
            string strKeyNameGuid = GetGuidKeyName(guid);

            // Turn OFF file virtualisation for our license type(s) - vista plonks license files in virtual store which breaks everything.
            Client.ServerComms.Utils.TurnOffFileVirtualizationForFileTypes(new string[] { Licence.s_strLicenceFileExtension });

            RegistryKey regKeyGuid = null;

            // don't create the guid key if we don't need to
	        try 
	        {
                // Permission or argument errors leave the marker null, so installation continues
                // as for a first run.
                regKeyGuid = Client.ServerComms.Utils.RKClassesRoot(false).OpenSubKey(strKeyNameGuid, false);
            }
            catch (SecurityException)
            {}
            catch (ArgumentException)
            {}

            if (regKeyGuid != null)
            {
                regKeyGuid.Close ();
                return;
            }
            else
            {
                try
                {
                    // The marker is created before the blob is written, so if a later step fails,
                    // later calls still find the marker and return early.
                    regKeyGuid = OpenCreateRegistryKey (eRegistryKeyRoot.eClassesRoot, strKeyNameGuid, false);
                    regKeyGuid.Close();
                }
                catch (RegistryMissingException)
                {
                    return;
                }

                RegistryKey regKeySerial = null;
                try
                {
                    // for serial
                    regKeySerial = OpenCreateRegistryKey(eRegistryKeyRoot.eHKLMSoftware, strKeyNameSerial, false);
                    // Permissions are set only on NT platforms, for the whole serial-number tree.
                    if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT)
                        Client.ServerComms.Utils.SetRegistryPermissions(Client.ServerComms.Utils.StrPathLocalMachineSoftware() + @"\ZalriLio\Licensing");
                    regKeySerial.Close();

                    // for license
                    RegistryKey regKeyLic = OpenCreateRegistryKey(eRegistryKeyRoot.eHKLMSoftware, strSubKeyName, true);

                    if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT)
                        Client.ServerComms.Utils.SetRegistryPermissions(Client.ServerComms.Utils.StrPathLocalMachineSoftware() + @"\Thingummy Software\Licensing");

                    // make sure key exists - assume it doesn't
                    byte[] buf1 = (byte[])regKeyLic.GetValue(location);
                    // An existing blob is kept, so reinstalling does not reset the trial.
                    if (buf1 != null)
                    {
                        regKeyLic.Close();
                        return;
                    }
                    regKeyLic.Close();
                }
                catch (RegistryMissingException)
                {
                    return;
                }

                // An expiry of DateTime.MinValue gives a first-use trial; any other value becomes
                // a fixed expiry.
                Licence lic = new Licence(null, productCode, expiry, location, LicenseMode.LOCAL_MACHINE);
                lic.ProductName = productName;
                lic.MajorVersion = majorVersion;
                lic.MinorVersion = minorVersion;

                try
                {
                    Licence.WriteLicenseToRegistry(null, lic);
                }
                catch (RegistryMissingException)
                {
                    return;
                }

                // The licence directory is only needed later for activation files, so failure to
                // create it here is ignored.
                try
                {
                    // finally create the directory that can activate
                    Licensing.CreateLicenseDirectory();
                }
                catch (ActivationException)
                {}
            }
        }

        /// <summary>
        /// Remote counterpart of InitializeAtInstall that works through SQL. The marker key lives
        /// in the GUID root as {guid}\Machine or {guid}\Instance\INST. An existing marker or blob
        /// ends the call, and most SQL errors are ignored, so an unreachable store can leave
        /// nothing written.
        /// </summary>
        static public void RemoteInitializeAtInstall(string productName, int productCode, int majorVersion, int minorVersion,
            string guid, string location, DateTime expiry, LicenseMode mode, SqlConnection connection)
        {
            Licensing.ThrowIfNotValidBoundedString(productName, true, 0, 255, "productName");
            Licensing.ThrowIfNotValidBoundedString(guid, true, 0, 255, "guid");
            Licensing.ThrowIfNotValidBoundedString(location, true, 0, 255, "location");
            Licensing.ThrowIfNotValidBoundedInt(productCode, 0, 999, "productCode");
            Licensing.ThrowIfNotValidBoundedInt(majorVersion, 0, 999, "majorVersion");
            Licensing.ThrowIfNotValidBoundedInt(minorVersion, 0, 999, "minorVersion");

            // The connection state is checked before anything else.
            RemoteUtils.CheckRemoteState(connection);

            string[] sVals = connection.DataSource.Split('\\');
            string strMachine = sVals[0].ToUpperInvariant();
            string strInstance = null;
            string strSubKeyName;
            string strGUIDSubKeyName;
            switch (mode)
            {
                case LicenseMode.REMOTE_MACHINE:
                    strSubKeyName = productName + '\\' + majorVersion + '.' + minorVersion;
                    strGUIDSubKeyName = @"{" + guid + @"}\Machine";

                    break;
                case LicenseMode.REMOTE_INSTANCE:
                    if (LicenseMode.REMOTE_INSTANCE == mode)
                    {
                        if (sVals.Length < 2 || sVals[1] == "")
                            strInstance = "DEFAULT";
                        else
                        {
                            strInstance = sVals[1].ToUpperInvariant();
                        }
                    }
                    strSubKeyName = productName + '\\' + majorVersion + '.' + minorVersion + '\\' + strInstance;
                    strGUIDSubKeyName = @"{" + guid + @"}\Instance\" + strInstance;
                    break;
                default:
                    // Only the two remote modes are handled; any other mode writes nothing.
                    return;
            }

            bool fExists = false;

            try
            {
                // If the existence check fails with a SQL error, fExists stays false and
                // installation goes on.
                fExists = RemoteUtils.CheckKeyExists(connection, RegRoot.GUID_ROOT, strGUIDSubKeyName);
            }
            catch (System.Data.SqlClient.SqlException)
            {}

            // don't create the guid key if we don't need to
            if (fExists)
                return; // GUID registry shows that we have been before

            try
            {
                RemoteUtils.CreateKey(connection, RegRoot.GUID_ROOT, strGUIDSubKeyName);
                RemoteUtils.CreateKey(connection, RegRoot.ZALRILIO_ROOT, strSubKeyName);
            }
            catch(System.Data.SqlClient.SqlException)
            {}

            byte[] buf1 = null;
            try
            {
                buf1 = RemoteUtils.ReadByteFromReg(connection, RegRoot.THINGUMMY_ROOT, strSubKeyName, location);
            }
            catch (System.Data.SqlClient.SqlException)
            { }

            if (buf1 != null)
                return; // The secret hidden key was present already - nothing to do - we have been here before


            // finally create the license - something to store the expiry date
            Licence lic = new Licence(connection, productCode, expiry, location, mode);
            lic.ProductName = productName;
            lic.MajorVersion = majorVersion;
            lic.MinorVersion = minorVersion;

            try
            {
                // Both names must be set before writing because WriteObject writes them for the
                // remote modes, and GetRemoteLicense compares them when loading.
                if (mode == LicenseMode.REMOTE_INSTANCE)
                    lic.InstanceName = strInstance;
                lic.MachineName = strMachine;
                Licence.WriteLicenseToRemoteRegistry(connection, strSubKeyName, lic);
            }
            catch (System.Data.SqlClient.SqlException)
            {}
        }

        [Obsolete("The no argument Display UI has been deprecated. Use DisplayUI(windowhandle) - handle can be null if no owning window", true)]
        public bool DisplayUI()
        {
            // Kept as a compile-time error so old callers move to an overload that takes an owner
            // window.
            throw new System.NotImplementedException("DisplayUI() should not be used - use DisplayUI(IWin32Window) instead.");
        }
        
        private static LicensingWizardForm CreateActivationForm(Licence lic, ActivateFromXml delafx, object objUserContext, Icon icon)
        {
            if (delafx == null)
                return new ActivationWizard(lic, icon);
            else
                return new ActivationWizard(lic, delafx, objUserContext, icon);
        }

        private static LicensingWizardForm CreateDeactivateForm(Licence lic, DeactivationWork deldwd, DeactivationGetSerialNumber delgsnd, object objUserContext, Icon icon)
        {
            // The delegate-based wizard is used only when both delegates are supplied.
            if (deldwd == null || delgsnd == null)
                return new DeactivationWizard(lic, icon);
            else
                return new DeactivationWizard(lic, deldwd, delgsnd, objUserContext, icon);
        }


        public bool DisplayUI(IWin32Window wndOwner, ActivateFromXml delafx, Icon icon, object objUserContext)
        {
            // This overload requires the delegate; the other overloads pass null to get the plain
            // wizard.
            Licensing.ThrowIfNull(delafx, "ActivateFromXmlDelegate is null");
            return PrivateDisplayUI(wndOwner, delafx, objUserContext, icon);
        }

        /// <summary>
        /// Shows the activation wizard for licences without a fixed expiry. An already activated
        /// licence is backed up first and restored if the dialog ends without OK, or with OK but
        /// with the activation lost and no extension. Abort marks the licence tampered. Returns
        /// true only for OK.
        /// </summary>
        private bool PrivateDisplayUI(IWin32Window wndOwner, ActivateFromXml delafx, object objUserContext, Icon icon)
        {
            Licence licBackup = null;

            if (this.DateToExpire == DateTime.MinValue)
            {
                // A new session makes any response captured earlier fail the session check during
                // this dialog.
                this.GenerateNewSession();

                if (this.Activated)
                {
                    licBackup = new Licence();
                    // The backup shares this instance's Response object, because
                    // CopyFromOtherLicence copies that reference.
                    licBackup.CopyFromOtherLicence(this);
                }

                LicensingWizardForm wzfrm = CreateActivationForm(this, delafx, objUserContext, icon);
                // The form can already carry Abort right after construction, which signals a
                // failure during setup, so the result is checked before the dialog is shown.
                if (wzfrm.DialogResult == DialogResult.Abort)  // odd things happened during init
                {
                    this.Activated = false;
                    this.SerialNumber = "";
                    this.m_TrialStatus = TrialStatus.Tampered;
                    return false;
                }

                // A dialog without an owner shows in the taskbar and is centred on the screen;
                // with an owner it is centred on the owner.
                wzfrm.ShowInTaskbar = wndOwner == null;
                wzfrm.StartPosition = wzfrm.ShowInTaskbar ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;

                if (wndOwner != null)
                    wzfrm.ShowDialog(wndOwner);
                else
                    wzfrm.ShowDialog();

                if (wzfrm.DialogResult == DialogResult.OK)
                {
                    // An OK that ended without activation is rolled back to the backup, unless the
                    // dialog extended the trial.
                    if (!this.Activated && licBackup != null && !this.IsTrialExtension() && !this.IsExtended())
                        this.CopyFromOtherLicence(licBackup);
                    return true;
                }
                else if (wzfrm.DialogResult == DialogResult.Abort)  // odd things happened during init
                {
                    this.Activated = false;
                    this.SerialNumber = "";
                    this.m_TrialStatus = TrialStatus.Tampered;
                    return false;
                }
            }
            else
            {
                // Licences with a fixed expiry cannot be activated from the UI.
                System.Windows.Forms.MessageBox.Show("You can't activate this license");
            }
            // Cancelling or closing the dialog restores the backed-up activation.
            if (licBackup != null)
                this.CopyFromOtherLicence(licBackup);
            return false;

        }

        public bool DisplayUI(IWin32Window wndOwner)
        {
            return PrivateDisplayUI(wndOwner, null, null, null);
        }

        public bool DisplayUI(IWin32Window wndOwner, Icon icon)
        {
            return PrivateDisplayUI(wndOwner, null, null, icon);
        }

        /// <summary>
        /// Replays the stored response with PersistAlways and a session check. It succeeds only
        /// while m_Session still equals the response's session; loading from the blob and opening
        /// PrivateDisplayUI both start a new one.
        /// </summary>
        public void Reactivate()
        {
            this.ActivateFromXML(this.m_response.XMLResponse.InnerXml, PersistStates.PersistAlways);
        }

        static public bool DisplayDeactivateUIStatic(IWin32Window wndOwner)
        {
            // Runs the deactivation wizard on a new, bare licence.
            return new Licence().DisplayDeactivateUI(wndOwner);
        }

        static public bool DisplayDeactivateUIStatic(IWin32Window wndOwner, DeactivationWork deldwd, DeactivationGetSerialNumber delgsnd, object objUserContext)
        {
            return new Licence().DisplayDeactivateUI(wndOwner, deldwd, delgsnd, objUserContext);
        }

        public bool DisplayDeactivateUI(IWin32Window wndOwner, DeactivationWork deldwd, DeactivationGetSerialNumber delgsnd, object objUserContext)
        {
            Licensing.ThrowIfNull(deldwd, "DeactivationWorkDelegate is null - if there is not delegate use DisplayUI(IWin32Window)");
            Licensing.ThrowIfNull(delgsnd, "DeactivationGetSerialNumberDelegate is null - if there is not delegate use DisplayDeactivateUI(IWin32Window)");
            return PrivateDisplayDeactivateUI(wndOwner, deldwd, delgsnd, objUserContext, null);
        }

        public bool DisplayDeactivateUI(IWin32Window wndOwner, DeactivationWork deldwd, DeactivationGetSerialNumber delgsnd, object objUserContext, Icon icon)
        {
            Licensing.ThrowIfNull(deldwd, "DeactivationWorkDelegate is null - if there is not delegate use DisplayUI(IWin32Window)");
            Licensing.ThrowIfNull(delgsnd, "DeactivationGetSerialNumberDelegate is null - if there is not delegate use DisplayDeactivateUI(IWin32Window)");
            return PrivateDisplayDeactivateUI(wndOwner, deldwd, delgsnd, objUserContext, icon);
        }

        /// <summary>
        /// Shows the deactivation wizard for licences without a fixed expiry, with the same
        /// setup-Abort check as the activation wizard but without a backup. Abort marks the licence
        /// tampered; only OK returns true.
        /// </summary>
        private bool PrivateDisplayDeactivateUI(IWin32Window wndOwner, DeactivationWork deldwd, DeactivationGetSerialNumber delgsnd, object objUserContext, Icon icon)
        {
            if (this.DateToExpire == DateTime.MinValue)
            {
                LicensingWizardForm wzfrm = CreateDeactivateForm(this, deldwd, delgsnd, objUserContext, icon);
                if (wzfrm.DialogResult == DialogResult.Abort)  // odd things happened during init
                {
                    this.Activated = false;
                    this.SerialNumber = "";
                    this.m_TrialStatus = TrialStatus.Tampered;
                    return false;
                }
                
                wzfrm.ShowInTaskbar = wndOwner == null;
                wzfrm.StartPosition = wzfrm.ShowInTaskbar ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;

                if (wndOwner != null)
                    wzfrm.ShowDialog(wndOwner);
                else
                    wzfrm.ShowDialog();

                if (wzfrm.DialogResult == DialogResult.OK)
                    return true;
                else if (wzfrm.DialogResult == DialogResult.Abort)  // odd things happened during init
                {
                    this.Activated = false;
                    this.SerialNumber = "";
                    this.m_TrialStatus = TrialStatus.Tampered;
                    return false;
                }

            }
            else
            {
                System.Windows.Forms.MessageBox.Show("You can't deactivate this license");
            }
            return false;
        }

        public bool DisplayDeactivateUI(IWin32Window wndOwner)
        {
            return PrivateDisplayDeactivateUI(wndOwner, null, null, null, null);
        }

        public bool DisplayDeactivateUI(IWin32Window wndOwner, Icon icon)
        {
            return PrivateDisplayDeactivateUI(wndOwner, null, null, null, icon);
        }

        /// <summary>
        /// Builds the deactivation request, falling back to the local machine hash, and sends it;
        /// failures throw ActivationException.
        /// </summary>
        internal void DeactivateFromWebService(string machineHash, IntPtr windowHandle)
        {
            DeactivateViaWebService(this.DeactivateRequestXML(machineHash), windowHandle);
        }

        /// <summary>
        /// Sends this licence's activation request to the web service and runs the reply through
        /// ActivateFromXML with eps and a session check. The service address can be changed with a
        /// registry value. A rejected or failed call throws ActivationException and nothing is
        /// activated.
        /// </summary>
        internal void ActivateFromWebService(IntPtr windowHandle, PersistStates eps)
        {
            Activation webService = new Activation();

            // Default service address; it is replaced by the Activation server URL registry value
            // when that value exists.
            webService.Url = @"http://licensing.vendor.example/Activation.asmx";

            try
            {
                using (RegistryKey rk = Client.ServerComms.Utils.RKLocalMachineSoftware(false).OpenSubKey(@"ZalriLio\Licensing", false))
                {
                    if (rk != null)
                    {
                        webService.Url = (string)rk.GetValue("Activation server URL", @"http://licensing.vendor.example/Activation.asmx");
                        rk.Close();
                    }
                }
            }
            catch
            {
                // Any error while reading the registry falls back to the default address.
                webService.Url = @"http://licensing.vendor.example/Activation.asmx";
            }

            string strXMLActReq = this.ActivateRequestXML;
            string strXMLResponse = "";

            bool bRet = false;
            bool fCanTryOtherWay = false;

            string strFriendlyError;
            try
            {
                // Returns false with a readable reason when the service rejects the request, and
                // may throw WebException on network failure.
                bRet = Licensing.CheckWithProxyCode(windowHandle, webService, strXMLActReq, out strXMLResponse, out strFriendlyError);
                if (!bRet)
                {
                    // Override tech error with nice message
                    if (strFriendlyError != null && strFriendlyError != "")
                    {
                        // A non-empty reason from the service is shown as it is, as the text of
                        // the ActivationException.
                        fCanTryOtherWay = true;
                    }
                }
            }
            catch (WebException wex)
            {
                // A connection failure gets the standard unable-to-connect text; other network
                // errors keep their own message.
                if (wex.Status == WebExceptionStatus.ConnectFailure)
                    strFriendlyError = ClientResources.MessageUnableToConnect;
                else
                    strFriendlyError = wex.Message;

                // Writing to the event log is best effort; missing rights, a missing source or a
                // log error are ignored.
                try
                {
                    // write to event log
                    EventLog el = new EventLog();
                    el.Source = "ZalriLio Licensing Client";
                    el.WriteEntry(string.Format(ClientResources.EventConnectProblem, wex.Message, webService.Url), EventLogEntryType.Error);
                }
                catch (System.Security.SecurityException)
                {
                }
                catch (System.ComponentModel.InvalidEnumArgumentException)
                {
                }
                catch (System.InvalidOperationException)
                {
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }

            }
            // Without a reason from the service, a connection-error message is built and thrown
            // with the two-argument form, flagged true.
            if (!bRet)
            {
                if (fCanTryOtherWay)
                {
                        // give friendly message and suggest trying again
                        throw new ActivationException(strFriendlyError);
                }
                else
                {
                    // give standard message
                    throw new ActivationException(Client.ServerComms.ErrorMessages.StrConnectionErrorMessage(strFriendlyError,true), true);
                }

            }
            // Converts the service's newline characters to CRLF; the converted text is what
            // ActivateFromXML verifies and may save.
            strXMLResponse = strXMLResponse.Replace("\n", "\r\n");

            this.ActivateFromXML(strXMLResponse, eps);
        }

        /// <summary>
        /// Sends a deactivation request for the given serial, session and hash with no product list
        /// and no owner window.
        /// </summary>
        internal static void DeactivateViaWebServiceForRemote(string strSerialNumber, string strSession, string strMachineHash, System.Net.ICredentials proxyCredentials)
        {
            Licence.DeactivateViaWebService(Licensing.GetDeactivationRequest(strSerialNumber, strSession, null, strMachineHash), IntPtr.Zero);
        }

        /// <summary>
        /// Sends a prepared deactivation request. The service's reply text is discarded; only
        /// success or failure counts. Failures are turned into ActivationException the same way as
        /// in ActivateFromWebService.
        /// </summary>
        internal static void DeactivateViaWebService(string strDeactivateXML, IntPtr windowHandle)
        {
            Activation webService = new Activation();

            webService.Url = @"http://licensing.vendor.example/Activation.asmx";

            try
            {
                using (RegistryKey rk = Client.ServerComms.Utils.RKLocalMachineSoftware(false).OpenSubKey(@"ZalriLio\Licensing", false))
                {
                    if (rk != null)
                    {
                        webService.Url = (string)rk.GetValue("Activation server URL", @"http://licensing.vendor.example/Activation.asmx");
                        rk.Close();
                    }
                }
            }
            catch
            {
                webService.Url = @"http://licensing.vendor.example/Activation.asmx";
            }

            bool bRet = false;
            string strHolder;
            bool fCanTryOtherWay = false;

            string strFriendlyError;
            try
            {
                bRet = Licensing.CheckWithProxyCode(windowHandle, webService, strDeactivateXML, out strHolder, out strFriendlyError);
                if (!bRet)
                {
                    // Override tech error with nice message
                    if (strFriendlyError != null && strFriendlyError != "")
                    {
                        fCanTryOtherWay = true;
                    }
                }
            }
            catch (WebException wex)
            {
                if (wex.Status == WebExceptionStatus.ConnectFailure)
                    strFriendlyError = ClientResources.MessageUnableToConnect ;
                else
                    strFriendlyError = wex.Message;

                try
                {
                    // write to event log
                    EventLog el = new EventLog();
                    el.Source = "ZalriLio Licensing Client";
                    el.WriteEntry(string.Format(ClientResources.EventConnectProblem, wex.Message, webService.Url), EventLogEntryType.Error);
                }
                catch (System.Security.SecurityException)
                {
                }
                catch (System.ComponentModel.InvalidEnumArgumentException)
                {
                }
                catch (System.InvalidOperationException)
                {
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }

            }
            if ( !bRet )
            {
                if (fCanTryOtherWay)
                {
                        // give friendly message and suggest trying again
                        throw new ActivationException(strFriendlyError);
                }
                else
                {
                    // give standard message
                    throw new ActivationException(Client.ServerComms.ErrorMessages.StrConnectionErrorMessage(strFriendlyError,false), true);
                }
            }
        }

        /// <summary>
        /// Requests an activation for this licence's product and session and returns the raw reply
        /// text without verifying or applying it.
        /// </summary>
        internal string ActivateFromWebServiceXML()
        {
            // only in here to support standalone trial extension
            Product p = new Product();
            p.ProductName = this.ProductName;
            p.LicenseMajorVersion = this.MajorVersion;
            p.LicenseMinorVersion = this.MinorVersion;
            p.LicenseProductCode = this.ProductCode;

		    return ActivateFromWebServiceForRemote(this.SerialNumber, this.MachineHash, p, this.m_Session);
        }

        internal static string ActivateFromWebServiceForRemote(string strSerialNumber, string strMachineHash, Licence.Product prod)
        {
            // A new session GUID is used, so a reply to this request will not match any stored
            // session.
            return ActivateFromWebServiceForRemote(strSerialNumber, strMachineHash, prod, Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Shared request path for the two methods above: resolves the service address, builds the
        /// request with GetActivationRequestXML and returns the reply with newlines converted.
        /// Failures throw ActivationException as in ActivateFromWebService.
        /// </summary>
        private static string ActivateFromWebServiceForRemote(string strSerialNumber, string strMachineHash, Licence.Product prod, string session)
        {
            Activation webService = new Activation();

            webService.Url = @"http://licensing.vendor.example/Activation.asmx";

            try
            {
                using (RegistryKey rk = Client.ServerComms.Utils.RKLocalMachineSoftware(false).OpenSubKey(@"ZalriLio\Licensing", false))
                {
                    if (rk != null)
                    {
                        webService.Url = (string)rk.GetValue("Activation server URL", @"http://licensing.vendor.example/Activation.asmx");
                        rk.Close();
                    }
                }
            }
            catch
            {
                webService.Url = @"http://licensing.vendor.example/Activation.asmx";
            }

            string strXMLActReq = Licence.GetActivationRequestXML(strSerialNumber, session, strMachineHash, prod);

            string strXMLResponse = "";

            bool bRet = false;
            bool fCanTryOtherWay = false;

            string strFriendlyError;
            try
            {
                bRet = Licensing.CheckWithProxyCode(IntPtr.Zero, webService, strXMLActReq, out strXMLResponse, out strFriendlyError);
                if (!bRet)
                {
                    // Override tech error with nice message
                    if (strFriendlyError != null && strFriendlyError != "")
                    {
                        fCanTryOtherWay = true;
                    }
                }
            }
            catch (WebException wex)
            {
                if (wex.Status == WebExceptionStatus.ConnectFailure)
                    strFriendlyError = ClientResources.MessageUnableToConnect;
                else
                    strFriendlyError = wex.Message;

                try
                {
                    // write to event log
                    EventLog el = new EventLog();
                    el.Source = "ZalriLio Licensing Client";
                    el.WriteEntry(string.Format(ClientResources.EventConnectProblem, wex.Message, webService.Url), EventLogEntryType.Error);
                }
                catch (System.Security.SecurityException)
                {
                }
                catch (System.ComponentModel.InvalidEnumArgumentException)
                {
                }
                catch (System.InvalidOperationException)
                {
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }

            }
            if (!bRet)
            {
                if (fCanTryOtherWay)
                {
                    // give friendly message and suggest trying again
                    throw new ActivationException(strFriendlyError);
                }
                else
                {
                    // give standard message
                    throw new ActivationException(Client.ServerComms.ErrorMessages.StrConnectionErrorMessage(strFriendlyError,true), true);
                }

            }
            strXMLResponse = strXMLResponse.Replace("\n", "\r\n");

            return strXMLResponse;
        }

        /// <summary>
        /// Reads a blob into a new licence; disposing the reader also closes the stream, so the
        /// stream cannot be used afterwards.
        /// </summary>
        internal static Licence Deserialize(Stream stream)
        {
            Licence ret;
            using (BinaryReader reader = new BinaryReader(stream))
            {
                ret = new Licence();
                ret.DeserializeInternal(reader);
            }
            return ret;
        }

        /// <summary>
        /// Extracts the activation response element from surrounding text and checks that it is
        /// well-formed XML. The signature is not checked here. Example:
        /// "junk&lt;activationresponse&gt;...&lt;/activationresponse&gt;tail" yields the part from
        /// the opening tag to the closing tag.
        /// </summary>
        internal static bool FVerifyActivationResponse(string strTxt, out string strVerified)
        {
            strVerified = null;
            string strUse = strTxt;
            strUse = strUse.Trim();
            int i;
            if ((i = strUse.IndexOf("<activationresponse>")) == -1)
            {
                // no valid response 
                return false;
            }

            int j;
            if ((j = strUse.IndexOf("</activationresponse>")) == -1)
            {
                // no valid response 
                return false;
            }

            // The length includes the closing tag, so the extracted text ends with it.
            string response = strUse.Substring(i, j - i + "</activationresponse>".Length);
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            try
            {
                xd.LoadXml(response);
                strVerified = response;
                return true;
            }
            catch (XmlException)
            {
                // can't verify
                return false;
            }
        }

        internal Licence DoActivation()
        {
            // The response is always saved on success.
            return this.DoActivation(PersistStates.PersistAlways);
        }

        /// <summary>
        /// Asks the remote service to activate another machine's hash and then applies the text it
        /// returns as response XML to this licence, with PersistAlways. Returns null when nothing
        /// comes back.
        /// </summary>
        public Licence DoActivationForMachineHash(string machineHash)
        {
            string strCanonicalMachineHash;
            
            RemoteLicence.ActivateMachineHash(this.SerialNumber, machineHash, this.ProductCode,
                this.ProductName, this.MajorVersion, this.MinorVersion, out strCanonicalMachineHash);

            if (string.IsNullOrEmpty(strCanonicalMachineHash))
            { // invalid response came back as information to retrieve was "not found"
                return null;
            }
            
            this.ActivateFromString(machineHash, strCanonicalMachineHash);
            return this;
        }

        /// <summary>
        /// The extension-request serial extends the trial locally, without the web service, and
        /// fails for a tampered licence or one already extended. Any other serial goes to the web
        /// service, with SOAP faults wrapped as ActivationException.
        /// </summary>
        internal Licence DoActivation(PersistStates eps)
        {
            if (this.IsExtensionRequestLicense())
            {
                if (this.TrialStatus == TrialStatus.Tampered || !this.ExtendTrial(null, false))
                {
                    throw new ActivationException(ClientResources.TRIAL_NOT_EXTENDED);
                }
            }
            else
            {
                try
                {
                    this.ActivateFromWebService(IntPtr.Zero, eps);
                }
                catch (SoapException e)
                {
                    throw new ActivationException(e.Message);
                }
            }
            return this;
        }

        /// <summary>
        /// Shows the activation wizard for a product described only by its identity and machine
        /// hash; the wizard's result is not returned.
        /// </summary>
        public static void DisplayUI(IWin32Window wndOwner, string productName, int productCode, int majorVersion, int minorVersion, string machineHash, ActivateFromXml delafx, Icon icon, object objUserContext)
        {
            Licence lic = new Licence();
            lic.ProductName = productName;
            lic.ProductCode = productCode;
            lic.MajorVersion = majorVersion;
            lic.MinorVersion = minorVersion;
            lic.MachineHash = machineHash;
            lic.DisplayUI(wndOwner, delafx, icon, objUserContext);
        }

        /// <summary>
        /// Deactivation counterpart, returning whether the wizard ended with OK.
        /// </summary>
        public static bool DisplayDeactivateUIStatic(IWin32Window wndOwner, string productName, int productCode, int majorVersion, int minorVersion, string machineHash, DeactivationWork deldwd, DeactivationGetSerialNumber delgsnd, Icon icon, object objUserContext)
        {
            Licence lic = new Licence();
            lic.ProductName = productName;
            lic.ProductCode = productCode;
            lic.MajorVersion = majorVersion;
            lic.MinorVersion = minorVersion;
            lic.MachineHash = machineHash;
            return lic.DisplayDeactivateUI(wndOwner, deldwd, delgsnd, objUserContext, icon);
        }

    #region Public_classes
        /// <summary>
        /// One licensed product version in a response or a deactivation list. Persisted records
        /// that its serial number was saved locally.
        /// </summary>
        public class Product
        {
            private bool    m_fPersisted;
            private int     m_iLicenseProductCode   = 0;
            private int     m_iLicenseMajorVersion  = 0;
            private int     m_iLicenseMinorVersion  = 0;
            private string  m_strProductName        = "";
            private string  m_strEdition            = "evaluation";
            public Product(){}

            public Product(int iLicensingProductCode, int iLicenseMajorVersion, int iLicenseMinorVersion, string strProductName, string strEdition)
            {
                this.m_iLicenseProductCode = iLicensingProductCode;
                this.m_iLicenseMajorVersion = iLicenseMajorVersion;
                this.m_iLicenseMinorVersion = iLicenseMinorVersion;
                this.m_strProductName = strProductName;
                this.m_strEdition = strEdition;
                this.m_fPersisted = false;
            }
            internal bool Persisted
            {
                get { return this.m_fPersisted; }
                set { this.m_fPersisted = value; }
            }
            public int LicenseProductCode
            {
                get { return this.m_iLicenseProductCode; }
                set { this.m_iLicenseProductCode = value; }
            }
            public int LicenseMajorVersion
            {
                get { return this.m_iLicenseMajorVersion; }
                set { this.m_iLicenseMajorVersion = value; }
            }
            public int LicenseMinorVersion
            {
                get { return this.m_iLicenseMinorVersion; }
                set { this.m_iLicenseMinorVersion = value; }
            }
            public string ProductName
            {
                get { return this.m_strProductName; }
                set { this.m_strProductName = value; }
            }
            public string Edition
            {
                get { return this.m_strEdition; }
                set { this.m_strEdition = value; }
            }

            public override string ToString()
            {
                // Example: App, 2.1, professional gives "App 2.1 Pro"; App, 2.0, evaluation gives
                // "App 2 " because minor 0 and that edition both print nothing.
                return ProductName
                    + " "
                    + LicenseMajorVersion + ((LicenseMinorVersion != 0) ? ("." + LicenseMinorVersion.ToString() + " ") : " ")
                    + StrGetFriendlyEdition(Edition);
            }

            /// <summary>
            /// Short label for an edition: evaluation and standard show nothing, professional and
            /// lite get short names, and any other edition text is shown as it is.
            /// </summary>
            public static string StrGetFriendlyEdition(string strEdition)
            {
                switch (strEdition)
                {
                    case "evaluation":
                        return "";
                    case "professional":
                        return "Pro";
                    case "lite":
                        return "Lite";
                    case "standard":
                        return "";
                    default:
                        return strEdition;
                }
            }
        }
    #endregion

        #region private_classes

        #region Response
        /// <summary>
        /// Parsed content of an activation response. GetInformationFromLicense fills the fields it
        /// finds, leaving the defaults for the rest; Products starts as an empty list and
        /// ErrorMessage carries the reason for a failed check.
        /// </summary>
        internal class Response
        {
            internal XmlDocument XMLResponse;
            internal bool Extension;
            internal string Session;
            internal int LicenseProductCode = 0;
            internal int LicenseMajorVersion = 0;
            internal int LicenseMinorVersion = 0;
            internal string LicenseMachineHash = "";
            internal string LicenseSerialNumber = "";
            internal string ErrorMessage = "";
            internal List<Product> Products = new List<Product> ();
            internal string Edition = "evaluation";
        }
        #endregion

        #region BaseClasses
        /// <summary>
        /// RegAccessor over the remote store: each instance remembers a root and a key path, and
        /// every operation is forwarded to RemoteUtils on the shared connection. FOK always reports
        /// true, so a missing key shows up only as empty enumerations or failed reads.
        /// </summary>
        internal class RemoteRegAccessor : RegAccessor
        {
            private readonly SqlConnection m_conn;
            private readonly RegRoot m_rroot;
            private readonly string m_strKeyPath;

            internal RemoteRegAccessor(RegRoot root, SqlConnection conn)
            {
                this.m_conn = conn;
                this.m_rroot = root;
                this.m_strKeyPath = "";
            }

            private RemoteRegAccessor(RegRoot root, string strKeyPath, SqlConnection conn)
            {
                this.m_conn = conn;
                this.m_rroot = root;
                this.m_strKeyPath = strKeyPath;
            }

            #region RegAccessorImplementation
            public RegAccessor OpenKey(string strKey)
            {
                // Child paths are built by appending a backslash and the name, so paths start with
                // a backslash, for example \App\2.1.
                return new RemoteRegAccessor(this.m_rroot, this.m_strKeyPath + @"\" + strKey, this.m_conn);
            }
            public void CloseKey()
            {}
            public void OpenKey()
            {}
            public bool  FOK()
            {
                return true;
            }
            /// <summary>
            /// The argument is ignored; the stored path is already relative to the root.
            /// </summary>
            public string StrLocation(RegAccessor ra)
            {
                return this.m_strKeyPath;
            }
            public ICollection<string>  IColGetSubKeys()
            {
                try
                {
                    // An enumeration error is treated as a key with no subkeys.
                    return RemoteUtils.EnumKeysFromReg(this.m_conn, this.m_rroot, this.m_strKeyPath);
                }
                catch
                {
                    return new List<string>();
                }
            }
            public ICollection<string>  IColGetValueNames()
            {
                try
                {
                    return RemoteUtils.EnumValuesFromReg(this.m_conn, this.m_rroot, this.m_strKeyPath);
                }
                catch
                {
                    return new List<string>();
                }
            }
            public object ObjGetValue(RegistryValueKind rvk, string strValueName)
            {
                // Only string and binary values are supported remotely; other kinds throw.
                switch (rvk)
                {
                    case RegistryValueKind.String:
                        return RemoteUtils.ReadStringFromReg(this.m_conn, this.m_rroot, this.m_strKeyPath, strValueName);
                    case RegistryValueKind.Binary:
                        return RemoteUtils.ReadByteFromReg(this.m_conn, this.m_rroot, this.m_strKeyPath, strValueName);
                    default:
                        throw new System.Exception("Unsupported Type can't be read from remote DB");
                }
            }
            public void SetValue(RegistryValueKind rvk, string strValueName, object objValue)
            {
                switch (rvk)
                {
                    case RegistryValueKind.String:
                        RemoteUtils.WriteStringToReg(this.m_conn, this.m_rroot, this.m_strKeyPath, strValueName, (string) objValue);
                        break;
                    case RegistryValueKind.Binary:
                        RemoteUtils.WriteByteToReg(this.m_conn, this.m_rroot, this.m_strKeyPath, strValueName, (byte[]) objValue);
                        break;
                    default:
                        throw new System.Exception("Unsupported Type can't be written to remote DB");
                }
            }
            public void  DeleteValue(string strValueName)
            {
                RemoteUtils.DeleteValueFromReg(this.m_conn, this.m_rroot, this.m_strKeyPath, strValueName);
            }
            public int CSubKeys()
            {
                return IColGetSubKeys().Count;
            }
            public int  CValues()
            {
                return IColGetValueNames().Count;
            }
            #endregion
        }

        //----------------------------------------------------------------------
        
        internal class LocalRegAccessor : RegAccessor
        {
            /// <summary>
            /// Null when the public constructor's open found nothing; FOK reports that. The public
            /// constructor opens under the machine software key without creating. The private one,
            /// used by OpenKey(string), creates a missing child, so child keys always exist
            /// afterwards.
            /// </summary>
            RegistryKey m_regKey = null;
            readonly string m_strKeyBase = null;
            internal LocalRegAccessor(string strKeyBase)
            {
                this.m_strKeyBase = strKeyBase;
                this.OpenKey();
            }

            private LocalRegAccessor(RegistryKey regBase, string strKeyBase)
            {
                // The child is opened writable and created if absent.
                this.m_regKey = regBase.OpenSubKey(strKeyBase, true);
                if (this.m_regKey == null)
                {
                    this.m_regKey = regBase.CreateSubKey(strKeyBase);
                }
            }

            #region RegAccessorImplementation
            public ICollection<string> IColGetSubKeys()
            {
                return this.m_regKey.GetSubKeyNames();
            }
            public bool FOK()
            {
                return this.m_regKey != null;
            }
            public void OpenKey()
            {
                this.m_regKey =  Client.ServerComms.Utils.RKLocalMachineSoftware(false).OpenSubKey(this.m_strKeyBase, true);
            }
            public string StrLocation(RegAccessor raBase)
            {
                // Drops the hive name from the key's full name, then makes the path relative to
                // the base accessor. Example: full name
                // HKEY_LOCAL_MACHINE\SOFTWARE\X\Licensing\App\2.1 with base SOFTWARE\X\Licensing
                // gives App\2.1.
                string strRet = this.m_regKey.Name.Substring(this.m_regKey.Name.IndexOf('\\') + 1);
                if (raBase != null)
                {
                    return strRet.Substring(strRet.IndexOf(raBase.StrLocation(null)) + raBase.StrLocation(null).Length + 1);
                }
                else
                    return strRet;
            }
            public ICollection<string> IColGetValueNames()
            {
                return this.m_regKey.GetValueNames();
            }
            public RegAccessor OpenKey(string strKey)
            {
                return new LocalRegAccessor(this.m_regKey, strKey);
            }
            public void CloseKey()
            {
                this.m_regKey.Close();
            }
            public object ObjGetValue(RegistryValueKind rvk, string strValueName)
            {
                // The value kind is ignored; the registry returns the stored type.
                return this.m_regKey.GetValue(strValueName);
            }
            public void SetValue(RegistryValueKind rvk, string strValueName, object objValue)
            {
                this.m_regKey.SetValue(strValueName, objValue);
            }
            public void DeleteValue(string strValueName)
            {
                // false lets deleting a missing value pass silently.
                this.m_regKey.DeleteValue(strValueName, false);
            }
            public int CSubKeys()
            {
                return this.m_regKey.SubKeyCount;
            }
            public int CValues()
            {
                return this.m_regKey.ValueCount;
            }
            #endregion
        }

        //----------------------------------------------------------------------

        internal interface RegAccessor
        {
            /// <summary>
            /// Common view over local registry keys and the remote store, so Deactivator and
            /// ActionStack work the same for both.
            /// </summary>
            ICollection<string> IColGetSubKeys();
            ICollection<string> IColGetValueNames();
            RegAccessor OpenKey(string strKey);
            void CloseKey();
            void OpenKey();
            bool FOK();
            string StrLocation(RegAccessor ra);
            object ObjGetValue(RegistryValueKind rvk, string strValueName);
            void SetValue(RegistryValueKind rvk, string strValueName, object objValue);
            void DeleteValue(string strValueName);
            int CSubKeys();
            int CValues();
        }
        #endregion

        #region ActionClasses
        /// <summary>
        /// One undo record: something that was deleted, where it was and the data needed to write
        /// it back. The eAction names the deletion; reversing it recreates the registry value or
        /// the file.
        /// </summary>
        internal class Action
        {
            private readonly eAction m_eact;
            private readonly string m_strLocation;
            private readonly string m_strValue;
            private readonly object m_objData;
            private readonly eDataType m_edt;
            private readonly RegAccessor m_regAccessor;

            private Action(eAction eact, string strLocation, string strValue, object objData, eDataType edt, RegAccessor regAccessor)
            {
                this.m_eact = eact;
                this.m_strLocation = strLocation;
                this.m_strValue = strValue;
                this.m_objData = objData;
                this.m_edt = edt;
                this.m_regAccessor = regAccessor;
            }
            /// <summary>
            /// Records a deleted registry value: the accessor it came from, the key path relative
            /// to it, the value name and the old data.
            /// </summary>
            internal static Action ActionRegistry(RegAccessor regAccessor, string strLocation, string strValue, object objData, eDataType edt)
            {
                Debug.Assert(strLocation != null && strLocation != "");
                Debug.Assert(strValue != null && strValue != "");

                return new Action(eAction.eactDeleteRegistryKey, strLocation, strValue, objData, edt, regAccessor);
            }

            /// <summary>
            /// Records a deleted file: its directory, its file name and its old contents.
            /// </summary>
            internal static Action ActionFile(string strLocation, string strFileName, object objData, eDataType edt)
            {
                Debug.Assert(strLocation != null && strLocation != "");
                Debug.Assert(strFileName != null && strFileName != "");

                return new Action(eAction.eactDeleteFile, strLocation, strFileName, objData, edt, null);
            }
            internal eAction Eact
            {
                get { return this.m_eact; }
            }
            internal string StrLocation
            {
                get { return this.m_strLocation; }
            }
            internal string StrValue
            {
                get { return this.m_strValue; }
            }
            internal object ObjData
            {
                get { return this.m_objData; }
            }
            internal eDataType Edt
            {
                get { return this.m_edt; }
            }
            internal RegAccessor RegAccessor
            {
                get { return this.m_regAccessor; }
            }

            internal enum eAction { eactDeleteRegistryKey, eactDeleteFile };
            internal enum eDataType { edtString, edtByteArray, edtNothing };
        }

        //----------------------------------------------------------------------

        internal class ActionStack
        {
            /// <summary>
            /// Undo log for deactivation, filled as values and files are deleted and emptied by
            /// ReverseActions.
            /// </summary>
            private readonly Stack<Action> m_stack;
            /// <summary>
            /// Represents a Stack of Reversible Operations
            /// </summary>
            internal ActionStack()
            {
                this.m_stack = new Stack<Action>();
            }

            internal void Push(Action act)
            {
                this.m_stack.Push(act);
            }
            /// <summary>
            /// Pops and undoes actions until the stack is empty, so the latest deletion is restored
            /// first. Pop on an empty stack throws InvalidOperationException, which ends the loop.
            /// A failure in one entry is swallowed and the next entry is tried.
            /// </summary>
            internal void ReverseActions()
            {
                try
                {
                    while (true)
                    {
                        Action act = this.m_stack.Pop();
                        switch (act.Eact)
                        {
                            case Action.eAction.eactDeleteRegistryKey:
                            {
                                if (act.StrLocation != null && act.StrLocation != "" &&
                                    act.StrValue != null && act.StrValue != "")
                                {
                                    try
                                    {
                                        // The base key is opened again because the deactivator may
                                        // have closed it. OpenKey(location) on a local accessor
                                        // creates the key if it has gone.
                                        act.RegAccessor.OpenKey();
                                        // Only entries whose accessor yields a LocalRegAccessor
                                        // are written back; a remote accessor gives null here and
                                        // its entry is skipped.
                                        LocalRegAccessor lc = act.RegAccessor.OpenKey(act.StrLocation) as LocalRegAccessor;
                                        if (lc != null)
                                        {

                                            RegistryValueKind rvk;
                                            switch (act.Edt)
                                            {
                                                case Action.eDataType.edtByteArray:
                                                    rvk = RegistryValueKind.Binary;
                                                    break;
                                                case Action.eDataType.edtString:
                                                    rvk = RegistryValueKind.String;
                                                    break;
                                                default:
                                                    rvk = RegistryValueKind.Unknown;
                                                    break;
                                            }
                                            if (rvk != RegistryValueKind.Unknown)
                                            {
                                                lc.SetValue(rvk, act.StrValue, act.ObjData);
                                            }
                                        }
                                        act.RegAccessor.CloseKey();
                                    }
                                    catch
                                    {
                                        act.RegAccessor.CloseKey();
                                    }
                                }
                                break;
                            }
                            case Action.eAction.eactDeleteFile:
                            {
                                if (act.StrLocation != null && act.StrLocation != "" &&
                                    act.StrValue != null && act.StrValue != "")
                                {
                                    try
                                    {
                                        // File.Create overwrites an existing file; string contents
                                        // are written back as ASCII bytes.
                                        FileStream f = File.Create(act.StrLocation + @"\" + act.StrValue);
                                        if (f != null)
                                        {
                                            if (act.ObjData != null)
                                            {
                                                byte[] buf;
                                                switch (act.Edt)
                                                {
                                                    case Action.eDataType.edtString:
                                                        buf = (new ASCIIEncoding()).GetBytes(act.ObjData as string);
                                                        break;
                                                    case Action.eDataType.edtByteArray:
                                                        buf = act.ObjData as byte[];
                                                        break;
                                                    default:
                                                        buf = null;
                                                        break;
                                                }
                                                if (buf != null)
                                                {
                                                    f.Write(buf, 0, buf.Length);
                                                }
                                            }
                                            f.Close();
                                        }
                                    }
                                    catch { }
                                }
                                break;
                            }
                        }
                    }
                }
                catch (InvalidOperationException)
                {}
            }
        }
        #endregion

        #region Deactivator
        /// <summary>
        /// Clears a serial number from storage in two passes. The first walks the serial-number
        /// tree, deletes matching Serial number values and collects the affected products. The
        /// second finds each product's blob keys, deletes the saved response XML and resets the
        /// blobs. Every deletion is pushed onto the ActionStack first.
        /// </summary>
        internal abstract class Deactivator
        {
            /// <summary>
            /// Serial-number tree accessor, walked in the first pass.
            /// </summary>
            protected readonly RegAccessor m_raRegistryLicense;
            /// <summary>
            /// Blob tree accessor, searched in the second pass.
            /// </summary>
            protected readonly RegAccessor m_raRegistryThingummy;
            internal abstract bool FHasInstance();
            internal abstract string StrInstanceName();

            internal abstract void DeleteProductXml(string machineHash, ActionStack actStack, RegAccessor ra, Product prod);

            protected Deactivator(RegAccessor raRegistryLicense, RegAccessor raRegistryThingummy)
            {
                this.m_raRegistryLicense = raRegistryLicense;
                this.m_raRegistryThingummy = raRegistryThingummy;
            }

            /// <summary>
            /// Closes both root accessors once deactivation is finished.
            /// </summary>
            internal void Close()
            {
                this.m_raRegistryLicense.CloseKey();
                this.m_raRegistryThingummy.CloseKey();
            }

            /// <summary>
            /// Deletes the Serial number value at a version key, and at its machine-hash subkey,
            /// when it equals strSerialNumber; a null serial matches any value. Each match adds a
            /// product to listProd. A version key name such as 2.1 gives major 2 and minor 1, and
            /// an empty name gives -1 for both.
            /// </summary>
            private void Deactivate(string machineHash, ActionStack actStack, ICollection<Product> listProd,
                string strRKProductName, string strRKProductVersion, RegAccessor raCurrent, string strSerialNumber, bool fClosekey)
            {
                Product p;

                if ((string)raCurrent.ObjGetValue(RegistryValueKind.String, "Serial number") == strSerialNumber
                    || strSerialNumber == null)
                {
                    p = new Product();
                    p.ProductName = strRKProductName;
                    p.LicenseMajorVersion = strRKProductVersion == "" ? -1 : int.Parse(strRKProductVersion.Substring(0, strRKProductVersion.IndexOf('.')));
                    p.LicenseMinorVersion = strRKProductVersion == "" ? -1 : int.Parse(strRKProductVersion.Substring(strRKProductVersion.IndexOf('.') + 1));

                    listProd.Add(p);
                    // The old value is recorded before it is deleted so ReverseActions can restore
                    // it.
                    actStack.Push(Action.ActionRegistry(this.m_raRegistryLicense, raCurrent.StrLocation(this.m_raRegistryLicense), "Serial number", strSerialNumber, Action.eDataType.edtString));
                    raCurrent.DeleteValue("Serial number");
                }

                if (machineHash != null)
                {
                    // For local keys OpenKey creates a missing hash subkey, so FOK is true there.
                    RegAccessor raMachineHash = raCurrent.OpenKey(machineHash);
                    if (raMachineHash.FOK())
                    {
                        if ((string)raMachineHash.ObjGetValue(RegistryValueKind.String, "Serial number") == strSerialNumber
                            || strSerialNumber == null)
                        {
                            p = new Product();
                            p.ProductName = strRKProductName;
                            p.LicenseMajorVersion = strRKProductVersion == "" ? -1 : int.Parse(strRKProductVersion.Substring(0, strRKProductVersion.IndexOf('.')));
                            p.LicenseMinorVersion = strRKProductVersion == "" ? -1 : int.Parse(strRKProductVersion.Substring(strRKProductVersion.IndexOf('.') + 1));

                            listProd.Add(p);
                            actStack.Push(Action.ActionRegistry(this.m_raRegistryLicense, raMachineHash.StrLocation(this.m_raRegistryLicense), "Serial number", strSerialNumber, Action.eDataType.edtString));
                            raMachineHash.DeleteValue("Serial number");
                        }
                        if (fClosekey)
                        {
                            raMachineHash.CloseKey();
                        }
                    }
                }
                if (fClosekey)
                {
                    raCurrent.CloseKey();
                }
            }

            /// <summary>
            /// At instance level the Serial number value sits one key lower, under the instance
            /// name.
            /// </summary>
            private void DeactivateInstance(string machineHash, ActionStack actStack, ICollection<Product> listProd,
                string strRKProductName, string strRKProductVersion, RegAccessor raProductVersion, string strSerialNumber, string strInstanceName, bool fCloseKey)
            {
                RegAccessor raInstance = raProductVersion.OpenKey(strInstanceName);
                if (raInstance.FOK())
                {
                    Deactivate(machineHash, actStack, listProd, strRKProductName, strRKProductVersion, raInstance, strSerialNumber, fCloseKey);
                    raProductVersion.CloseKey();
                }
            }

            /// <summary>
            /// Handles one product key: it is skipped when p names another product. Each version
            /// subkey is kept only if it matches p's version, -1 meaning any, and is then recorded
            /// in listVersions and deactivated at machine or instance level.
            /// </summary>
            internal void HandleProduct(string machineHash, RegAccessor raLicense, ActionStack actStack, List<Product> listProd, List<string> listVersions, Product p, string strRKProductName, string strSerialNumber)
            {
                if (p != null && p.ProductName != strRKProductName)
                {
                    return;
                }

                RegAccessor raCurrentProductName = raLicense.OpenKey(strRKProductName);
                if (raCurrentProductName.FOK())
                {
                    foreach (string strRKProductVersion in raCurrentProductName.IColGetSubKeys())
                    {
                        if (p != null)
                        { //which product version(s) were we centrally registered against?
                            if (p.LicenseMajorVersion != -1)
                            {
                                try
                                {
                                    // Example: 2.1 gives major 2. A key without a dot such as 2
                                    // makes Substring throw, and that key is skipped.
                                    if (int.Parse(strRKProductVersion.Substring(0, strRKProductVersion.IndexOf('.'))) != p.LicenseMajorVersion)
                                    {
                                        continue;
                                    }
                                }
                                catch { continue; }
                            }

                            if (p.LicenseMinorVersion != -1)
                            {
                                try
                                {
                                    if (int.Parse(strRKProductVersion.Substring(strRKProductVersion.IndexOf('.') + 1)) != p.LicenseMinorVersion)
                                    {
                                        continue;
                                    }
                                }
                                catch { continue; }
                            }
                        }
                        listVersions.Add(strRKProductVersion);
                        RegAccessor raRKProductVersion = raCurrentProductName.OpenKey(strRKProductVersion);

                        if (raRKProductVersion.FOK())
                        {
                            if (FHasInstance())
                            {
                                DeactivateInstance(machineHash, actStack, listProd, strRKProductName, strRKProductVersion, raRKProductVersion, strSerialNumber, this.StrInstanceName(), true);
                            }
                            else
                            {
                                Deactivate(machineHash, actStack, listProd, strRKProductName, strRKProductVersion, raRKProductVersion, strSerialNumber, true);
                            }
                        }
                    }
                    raCurrentProductName.CloseKey();
                }
            }

            /// <summary>
            /// Runs both passes and returns the undo stack. When licence is given, its Activated
            /// and Edition fields are reset from the blobs it finds, and it is marked tampered when
            /// its fixed expiry has passed.
            /// </summary>
            internal ActionStack Deactivate(Licence licence, string machineHash, string strSerialNumber, Product p)
            {
                List<Product> lp = new List<Product>();
                List<string> lsVersions = new List<string>();
                ActionStack actStack = new ActionStack();


                // First pass: every product name key in the serial-number tree.
                if (this.m_raRegistryLicense.FOK())
                {
                    // 1st pass - look in types of product
                    foreach (string strRKProductName in this.m_raRegistryLicense.IColGetSubKeys())
                    {
                        this.HandleProduct(machineHash, this.m_raRegistryLicense, actStack, lp, lsVersions, p, strRKProductName, strSerialNumber);
                    }
                }

                // Second pass, only for products found in the first pass.
                if (this.m_raRegistryThingummy.FOK())
                {
                    // 2nd pass
                    foreach (Product pro in lp)
                    {
                        // now try to find hidden license for this product with the specific version(s)
                        List<PairedString> listKeys = new List<PairedString>(5);
                        if (pro.LicenseMajorVersion != -1 && pro.LicenseMinorVersion != -1)
                        {
                            PairedString ps = new PairedString();
                            // Example: App\H\2.1\INST, where the hash and instance parts appear
                            // only when present.
                            ps.m_str1 = pro.ProductName + '\\' +
                                        ((!string.IsNullOrEmpty(machineHash) ? (machineHash + '\\') : "")) +
                                        pro.LicenseMajorVersion + '.' + pro.LicenseMinorVersion +
                                        (FHasInstance() ? "\\" + StrInstanceName() : "");
                            ps.m_str2 = null;
                            listKeys.Add(ps);
                        }
                        else
                        {
                            // now try to find hidden license for this product with same version as reg key
                            RegAccessor raThingummyName = this.m_raRegistryThingummy.OpenKey(pro.ProductName);
                            foreach (string strProductVersion in raThingummyName.IColGetSubKeys())
                            {
                                // With no known version, every version key under the product in
                                // the blob tree is tried except those already handled in the first
                                // pass.
                                if (lsVersions.Find(str => str == strProductVersion) == null)
                                {
                                    PairedString ps = new PairedString();
                                    ps.m_str1 = pro.ProductName + '\\' +
                                                ((!string.IsNullOrEmpty(machineHash) ? (machineHash + '\\') : "")) +
                                                strProductVersion + (FHasInstance() ? "\\" + StrInstanceName() : "");
                                    ps.m_str2 = strProductVersion;
                                    listKeys.Add(ps);
                                }
                            } // foreach
                            raThingummyName.CloseKey();
                        }

                        foreach (PairedString key in listKeys)
                        {
                            PairedString ps = key;
                            RegAccessor raThingummyVersion = this.m_raRegistryThingummy.OpenKey(ps.m_str1);
                            if (raThingummyVersion.FOK())
                            {
                                // The version is taken from the key name the first time a blob key
                                // is found.
                                if (pro.LicenseMajorVersion == -1 && pro.LicenseMinorVersion == -1)
                                {
                                    if (ps.m_str2 == null || ps.m_str1 == "")
                                        continue;
                                    // default to the product version given in the strRKProductVersion if not specified
                                    pro.LicenseMajorVersion = int.Parse(ps.m_str2.Substring(0, ps.m_str2.IndexOf('.')));
                                    pro.LicenseMinorVersion = int.Parse(ps.m_str2.Substring(ps.m_str2.IndexOf('.') + 1));
                                }
                                // The saved response XML is removed before the blobs are reset.
                                this.DeleteProductXml(machineHash, actStack, raThingummyVersion, pro);

                                foreach (string label in raThingummyVersion.IColGetValueNames())
                                {
                                    try
                                    {
                                        // Every value under the version key is treated as a blob;
                                        // one that cannot be decrypted or read is deleted in the
                                        // catch below, without an undo entry.
                                        byte[] buf = (byte[])raThingummyVersion.ObjGetValue(RegistryValueKind.Binary, label);
                                        Licence lic = new Licence().DeserializeInternal(new BinaryReader(new MemoryStream(Client.ServerComms.Utils.Decrypt(buf))));


                                        // The undo entry keeps the encrypted bytes as they were,
                                        // so a reversal restores the blob exactly.
                                        actStack.Push(Action.ActionRegistry(this.m_raRegistryThingummy, ps.m_str1, label, buf, Action.eDataType.edtByteArray));
                                        lic.Activated = false;
                                        lic.Edition = "evaluation";
                                        if (licence != null)
                                        {
                                            licence.Activated = lic.Activated;
                                            licence.Edition = lic.Edition;
                                        }
                                        pro.Edition = lic.Edition;
                                        pro.LicenseProductCode = lic.ProductCode;

                                        // A blob whose fixed expiry has passed is rewritten as
                                        // tampered; other blobs are left unchanged in storage.
                                        if (lic.DateToExpire > DateTime.MinValue && lic.DateToExpire < DateTime.Now)
                                        { // "spent" time bomb - will force a "tamper" more rapidly
                                            lic.TrialStatus = TrialStatus.Tampered;
                                            byte[] rgbEncrypted;
                                            using (MemoryStream ms = new MemoryStream())
                                            {
                                                lic.Serialize(ms);
                                                byte[] licBuffer = ms.ToArray();
                                                rgbEncrypted = Client.ServerComms.Utils.Encrypt(licBuffer);
                                            }
                                            raThingummyVersion.SetValue(RegistryValueKind.Binary, label, rgbEncrypted);
                                        }
                                        if (licence != null)
                                        {
                                            if (licence.DateToExpire > DateTime.MinValue && licence.DateToExpire < DateTime.Now)
                                            { // "spent" time bomb - will force a "tamper" more rapidly
                                                licence.TrialStatus = TrialStatus.Tampered;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    { // can't decrypt - the value is not a valid licence
                                        raThingummyVersion.DeleteValue(label);
                                    }
                                }
                                raThingummyVersion.CloseKey();
                            }
                        }
                    }
                }
                return actStack;
            }

            /// <summary>
            /// A blob key to visit. m_str1 is its path under the blob root; m_str2 holds the
            /// version key name, or null when the version was already known.
            /// </summary>
            internal class PairedString
            {
                internal string m_str1;
                internal string m_str2;
            }
        }

        //----------------------------------------------------------------------

        internal class RemoteDeactivator : Deactivator
        {
            /// <summary>
            /// Empty for machine level, so FHasInstance is false and no instance key is used.
            /// </summary>
            private readonly string m_strInstanceName;

            internal RemoteDeactivator(SqlConnection conn, string strInstanceName)
                : base(new RemoteRegAccessor(RegRoot.ZALRILIO_ROOT, conn),
                new RemoteRegAccessor(RegRoot.THINGUMMY_ROOT, conn))
            {
                this.m_strInstanceName = strInstanceName;
            }

            internal override bool FHasInstance()
            {
                return this.m_strInstanceName != null && this.m_strInstanceName != "";
            }
            internal override string StrInstanceName()
            {
                return this.m_strInstanceName;
            }

            /// <summary>
            /// Remotely the response XML is a License string value; the old value is recorded
            /// before it is deleted.
            /// </summary>
            internal override void DeleteProductXml(string machineHash, ActionStack actStack, RegAccessor ra, Product prod)
            {
                actStack.Push(Action.ActionRegistry(this.m_raRegistryThingummy, ra.StrLocation(this.m_raRegistryThingummy), "License", ra.ObjGetValue(RegistryValueKind.String, "License"), Action.eDataType.edtString));
                ra.DeleteValue("License");
            }
        }

        //----------------------------------------------------------------------------
        internal class LocalDeactivator : Deactivator
        {
            /// <summary>
            /// The two local trees: the serial-number tree and the hidden blob tree.
            /// </summary>
            internal LocalDeactivator()
                : base(new LocalRegAccessor("ZalriLio\\Licensing"), new LocalRegAccessor("Thingummy Software\\Licensing"))
            { }

            internal override bool FHasInstance()
            {
                return false;
            }

            internal override string StrInstanceName()
            {
                return null;
            }

            /// <summary>
            /// Reads a file for the undo log; any error gives an empty string, which is then
            /// written back on reversal.
            /// </summary>
            private static string StrGetFileContents(string strFile)
            {
                string strRet = "";
                try
                {
                    System.IO.FileInfo f = new System.IO.FileInfo(strFile);
                    using (System.IO.FileStream fs = f.OpenRead())
                    {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                        {
                            strRet = sr.ReadToEnd();
                        }
                    }
                }
                catch { }
                return strRet;
            }

            /// <summary>
            /// Deletes the product's licence files from the shared application data licence folder;
            /// names are matched by prefix through the trailing wildcard. If none is found there,
            /// an exact-name file in a per-product folder under Program Files is tried. Each file's
            /// text is recorded first, and all errors are ignored.
            /// </summary>
            internal override void DeleteProductXml(string machineHash, ActionStack actStack, RegAccessor ra, Product prod)
            {
                try
                {
                    string strSearch = Licensing.LicenseFileNameS(machineHash, prod.ProductName, prod.LicenseMajorVersion, prod.LicenseMinorVersion) + "*";
                    bool fFound = false;

                    string strDir;
                    string[] strFiles = Directory.GetFiles(
                        strDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ZalriLio\Licenses"),
                        strSearch,
                    SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < strFiles.Length; i++)
                    {
                        string strFile = strFiles[i];
                        // Only the bare file name is stored, so ReverseActions recreates the file
                        // in strDir.
                        actStack.Push(Action.ActionFile(strDir, strFile.Substring(strFile.LastIndexOf('\\') + 1), StrGetFileContents(strFile), Action.eDataType.edtString));
                        System.IO.File.Delete(strFile);
                        fFound = true;
                    }
                    if (!fFound)
                    {
                        strSearch = Licensing.LicenseFileNameS(machineHash, prod.ProductName, prod.LicenseMajorVersion, prod.LicenseMinorVersion);
                        strFiles = Directory.GetFiles(strDir = System.IO.Path.Combine(Environment.GetFolderPath (Environment.SpecialFolder.ProgramFiles), 
							string.Format(@"ZalriLio\{0} {1}", prod.ProductName, prod.LicenseMajorVersion)), strSearch, SearchOption.TopDirectoryOnly);
                        for (int i = 0; i < strFiles.Length; i++)
                        {
                            string strFile = strFiles[i];
                            actStack.Push(Action.ActionFile(strDir, strFile.Substring(strFile.LastIndexOf('\\') + 1), StrGetFileContents(strFile), Action.eDataType.edtString));
                            System.IO.File.Delete(strFile);
                        }
                    }
                }
                catch { }
            }
        }
        #endregion

        #endregion
    }
}
