/*
 * Static helpers for the licensing client: checksum-checked format tests for machine hashes and
 * serial numbers, argument guards, a license directory and file name, and mapping between internal
 * and display product names. DictGetRegisteredProducts starts an empty dictionary keyed by serial
 * number. DictGetRegisteredProductsException fills it by calling GetNewProductInformation and then
 * GetOldProductInformation for each product key under BASE_KEY. GetDeactivationRequest builds a
 * signed XML request. CheckWithProxyCode sends that request, or an activation request, and retries
 * with prompted proxy credentials whenever the proxy answers that it needs authentication.
 */
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using ZalriLio.Licensing.Client.ServerComms;
using ZalriLio.Licensing.Client.localhost;

namespace ZalriLio.Licensing.Client {
	internal static class Licensing
	{	
		#region Constants
		// A phrase which signals that a user wants their trial extended
		internal const string I_NEED_MORE_TIME = "I NEED MORE TIME";
		/// <summary>
		/// Read by GetOldProductInformation under HKLM software; its version subkeys for a product,
		/// less those found under the product's own key, become the versions that method lists.
		/// </summary>
		internal const string HIDDEN_BASE_KEY = @"Thingummy Software\Licensing";

		/// <summary>
		/// Root scanned by DictGetRegisteredProductsException; each subkey is taken as a product
		/// name unless it passes IsValidMachineHash.
		/// </summary>
		internal const string BASE_KEY = @"ZalriLio\Licensing";
		internal const string DEFAULT_LOCATION = "Blob2";

		// The licensing server WebService end-point
		internal const string ACTIVATION_URL = "http://licensing.vendor.example/Activation.asmx";

		/// <summary>
		/// Each pair holds an internal name at index 0 and its display name at index 1; every
		/// reader below skips entries whose length is not 2, and matching is exact and
		/// case-sensitive.
		/// </summary>
		internal static string[][] s_rgrgProductNameSubstitutions =
			new string[][]
				{
					new string[]
						{
							"SQL Dependency Viewer", "SQL Dependency Tracker"
						},
					new string[]
						{
							"SQL DOC", "SQL Doc"
						},
					new string[]
						{
							"SQL Toolkit", "SQL Comparison SDK"
						}
				};

		#endregion Constants

		/// <summary>
		/// Accepts a hash that contains four groups of four upper-case hex digits and ends with the
		/// CRC16 of its first 14 characters, written as four hex digits. For example, for
		/// "AAAA-BBBB-CCCC-XXXX" the CRC covers "AAAA-BBBB-CCCC", and a CRC of 0x1A2 must appear as
		/// "01A2".
		/// </summary>
		internal static bool IsValidMachineHash(string hash)
		{
			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}");
			// The pattern has no anchors, so it only has to occur somewhere in the string; a null
			// hash makes IsMatch throw ArgumentNullException.
			if (!r.IsMatch(hash))
			{
				// First check basic pattern for match
				return false;
			}
			// Calculate and compare checksum
			String crcVal = hash.Substring(0, 14);
			// Get crc code
			string requiredCrc = String.Format("{0:X4}", ZalriLio.Licensing.Client.ServerComms.Utils.CRC16(crcVal));
			// X4 gives upper-case, zero-padded digits, the same form the pattern demands for the
			// last group.
			if (!hash.EndsWith(requiredCrc))
			{
				// second check CRC for 'match'
				return false;
			}

			// conforms to hash pattern
			return true;
		}
		#region Parameter Checking Methods
		/// <summary>
		/// Any non-null value passes; a null throws with the given name so the exception points at
		/// the caller's argument.
		/// </summary>
		internal static void ThrowIfNull(object obj, string strParamName)
		{
			if (obj == null) {
				throw new ArgumentNullException(strParamName);
			}
		}

		/// <summary>
		/// A null string passes unless fNotNull is set; otherwise the length must lie within both
		/// bounds inclusive. With bounds 1 and 10, an empty string and an 11-character string both
		/// throw ArgumentOutOfRangeException.
		/// </summary>
		internal static void ThrowIfNotValidBoundedString(string str, 
			bool fNotNull, int cchMinLength, int cchMaxLength, string strParamName)
		{
			if (str == null) {
				if (fNotNull) {
					throw new ArgumentNullException(strParamName);
				}
			} else {
				if (str.Length < cchMinLength) {
					throw new ArgumentOutOfRangeException(strParamName, str, "Str Length is less than " + cchMinLength);
				}
				if (str.Length > cchMaxLength) {
					throw new ArgumentOutOfRangeException(strParamName, str, "Str Length is greater than " + cchMaxLength);
				}
			}
		}

		/// <summary>
		/// Both bounds are inclusive, so with 0 and 5 the values 0 and 5 pass, while -1 and 6
		/// throw.
		/// </summary>
		internal static void ThrowIfNotValidBoundedInt(
			int iVal, int iMinValue, int iMaxValue, string strParamName)
		{
			if (iVal < iMinValue) {
				throw new ArgumentOutOfRangeException(strParamName, iVal, "Value is less than " + iMinValue);
			}
			if (iVal > iMaxValue) {
				throw new ArgumentOutOfRangeException(strParamName, iVal, "Value is greater than " + iMaxValue);
			}
		}
		#endregion Parameter Checking Methods

		/// <summary>
		/// Two hashes are similar when both are valid and any one of their first three groups, at
		/// offsets 0, 5 and 10, is equal; the checksum group is never compared. For example,
		/// "1111-2222-3333-…" and "9999-2222-8888-…" match on the second group.
		/// </summary>
		internal static bool HashesAreSimilar(string hash1, string hash2)
		{
			if (!Licensing.IsValidMachineHash(hash1)
				|| !Licensing.IsValidMachineHash(hash2))
			{
				return false;
			}

			if (
				(hash1.Substring(0,4) == hash2.Substring(0,4)) ||
				(hash1.Substring(5,4) == hash2.Substring(5,4)) ||
				(hash1.Substring(10,4) == hash2.Substring(10,4)))
			{
				return true;
			}
			return false;
		}

		//Check to see if serial number is of correct format
		internal static bool IsValidSerialNumberOfExtension(string serialNumber)
		{
			// The trial phrase is compared exactly before any case folding, so "i need more time"
			// falls through to IsValidSerialNumber and fails both of its patterns.
			return Licensing.I_NEED_MORE_TIME == serialNumber || IsValidSerialNumber(serialNumber);

		}

		internal static bool IsValidSerialNumber(string serialNumber)
		{
			// Upper-casing and trimming first lets lower-case letters and surrounding spaces
			// through; a null serial number throws NullReferenceException here.
			serialNumber = serialNumber.ToUpper().Trim();
			// Older form: two letters, two single characters, five digits, then four hex digits.
			// The checksum covers the first 12 characters, for example "AB-1-C-12345", which is
			// everything before the last hyphen.
			System.Text.RegularExpressions.Regex oldRe = new System.Text.RegularExpressions.Regex("^[A-Z]{2}-[0-9A-Z]{1}-[0-9A-Z]{1}-\\d{5}-[0-9A-F]{4}$");
			// Newer form: digits grouped 3-3-6, then four hex digits. The checksum covers the
			// first 14 characters, for example "123-456-789012", again everything before the last
			// hyphen.
			System.Text.RegularExpressions.Regex newRe = new System.Text.RegularExpressions.Regex(@"^\d{3}-\d{3}-\d{6}-[0-9A-F]{4}$");

            string strCrcVal;
            string strRequiredCrc;

            // Each form is checked in turn; a string matching neither pattern returns false
            // without any checksum being computed.
            if (oldRe.IsMatch(serialNumber)) //old pattern
            {
                //Calculate and compare checksum
                strCrcVal = serialNumber.Substring(0,12);
                //Get crc code
                strRequiredCrc = String.Format("{0:X4}", ZalriLio.Licensing.Client.ServerComms.Utils.CRC16(strCrcVal));
                if (!serialNumber.EndsWith(strRequiredCrc))
                {
					return false;
                }
            }
            else if (newRe.IsMatch(serialNumber)) // new pattern
            {
                //Calculate and compare checksum
                strCrcVal = serialNumber.Substring(0, 14);
                //Get crc code
                strRequiredCrc = String.Format("{0:X4}", ZalriLio.Licensing.Client.ServerComms.Utils.CRC16(strCrcVal));
                if (!serialNumber.EndsWith(strRequiredCrc))
                {
                    return false;
                }

            }
            else
            {
                // would have returned already if it was a valid pattern.
                return false;
            }

            return true;
		}

		/// <summary>
		/// Create a directory in the common application data folder to store licenses.
		/// </summary>
		/// <returns>The path to the newly created directory.</returns>
		/// <exception cref="ActivationException">The directory couldn't be created.</exception>
		internal static string CreateLicenseDirectory()
		{
			// The directory sits under the all-users application data folder; if it already
			// exists, it is returned without its permissions being touched.
			string licenseDirectory = Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZalriLio\\Licenses");
			
			if (!Directory.Exists(licenseDirectory))
			{
				// The First time this is run, it needs to create the directory, and then ensure current users can write
				try
				{
					// Creation and permission setting share one try block, so a failure in either
					// is reported as an ActivationException with the resource message, and the
					// original exception is dropped. A directory created before the permission
					// step failed stays in place, and later calls return it as it is.
					Directory.CreateDirectory(licenseDirectory);
					Utils.SetDirectoryPermissions(licenseDirectory);
				}
					// Oops, we don't have permissions to write there.
				catch
				{
					throw new ActivationException(ClientResources.UnableToCreate);
				}
			}
			return licenseDirectory;
		}

		/// <summary>
		/// Product, then hash with no separator, then version. For example, ("H1", "Tool", 2, 5)
		/// gives "ToolH1_v2_5.lic", and a null or empty hash gives "Tool_v2_5.lic".
		/// </summary>
		internal static string LicenseFileNameS(string machineHash, string productName, int majorVersion, int minorVersion)
		{
			return string.Format(
				"{0}{1}_v{2}_{3}.{4}",
				productName,
				string.IsNullOrEmpty(machineHash) ? "" : machineHash,
				majorVersion,
				minorVersion,
				"lic"
				);
		}

		internal static IDictionary<string, IList<Licence.Product> > DictGetAllRegisteredProducts(bool fShowProductVersions) {
			// A null serial number turns off the serial filter in the registry walk, so every
			// serial found is returned.
			return DictGetRegisteredProducts(null, fShowProductVersions);
		}

		/// <summary>
		/// Applies each pair in table order and replaces every occurrence of the internal name with
		/// its display name; matching is case-sensitive.
		/// </summary>
		internal static string StrReplaceProductNamesInText(string strText) {
			StringBuilder sb = new StringBuilder(strText);
			foreach (string[] rstrProductNameSubstitution in s_rgrgProductNameSubstitutions) {
				if (rstrProductNameSubstitution.Length == 2) {
					sb.Replace(rstrProductNameSubstitution[0], rstrProductNameSubstitution[1]);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Display name to internal name, the reverse of StrGetProductDisplayName; a name with no
		/// match is returned unchanged.
		/// </summary>
		internal static string StrGetProductInternalName(string strProductName) {
			foreach (string[] rstrProductNameSubstitution in s_rgrgProductNameSubstitutions) {
				if (rstrProductNameSubstitution.Length == 2) {
					if (strProductName == rstrProductNameSubstitution[1]) {
						return rstrProductNameSubstitution[0];
					}
				}
			}
			return strProductName;
		}

		/// <summary>
		/// Internal name to display name; the first matching pair wins, and an unmatched name is
		/// returned unchanged.
		/// </summary>
		internal static string StrGetProductDisplayName(string strProductName) {
			foreach (string[] rstrProductNameSubstitution in s_rgrgProductNameSubstitutions) {
				if (rstrProductNameSubstitution.Length == 2) {
					if (strProductName == rstrProductNameSubstitution[0]) {
						return rstrProductNameSubstitution[1];
					}
				}
			}
			return strProductName;
		}

		/// <summary>
		/// Get the registered products for the specified licence number.
		/// </summary>
		internal static IDictionary<string, IList<Licence.Product> > DictGetRegisteredProducts(string strSerialNo, bool fShowProductVersions) {
			Dictionary<string, IList<Licence.Product> > dictRegisteredProducts = new Dictionary<string,IList<Licence.Product> >();

			try {
				DictGetRegisteredProductsException(strSerialNo, fShowProductVersions, ref dictRegisteredProducts);
			} catch (RegistryMissingException) {
				// A RegistryMissingException throws away whatever the walk had gathered and yields
				// an empty dictionary; any other exception propagates to the caller.
				dictRegisteredProducts.Clear();
			}

			return dictRegisteredProducts;
		}

		/// <summary>
		/// Treats each subkey of the product key as a version named "major.minor" that holds its
		/// own "Serial number" value. With fShowProductVersions set, it adds one entry per matching
		/// version. Without it, each serial gets at most one entry per display name, with versions
		/// set to -1.
		/// </summary>
		internal static void GetNewProductInformation(
			Dictionary<string, IList<Licence.Product> > dictRegisteredProducts,
			string strSerialNo, string strProductName, RegistryKey rkeyProduct,
			bool fShowProductVersions)
		{
			foreach (string strProductVersion in rkeyProduct.GetSubKeyNames()) {
				RegistryKey rkeyVersion = rkeyProduct.OpenSubKey(strProductVersion, false);
				if (rkeyVersion == null) {
					continue;
				}

				// The inner catch swallows any error for one version, such as a name without a dot
				// or a non-string serial value, and moves on; finally still closes the version
				// key.
				try {
					try {
						string strLicenseInformation = (string) rkeyVersion.GetValue("Serial number");
						if (!(strLicenseInformation == null || strLicenseInformation == "")) {
							// An empty or missing serial value is skipped; a null strSerialNo
							// accepts every serial.
							if (strSerialNo == null || strLicenseInformation == strSerialNo) {
								// The list is created on first sight of a serial, so the
								// TryGetValue below always finds one.
								if (!dictRegisteredProducts.ContainsKey(strLicenseInformation)) {
									dictRegisteredProducts.Add(strLicenseInformation, 
										new List<Licence.Product>());
								}
								IList<Licence.Product> listProducts;
								dictRegisteredProducts.TryGetValue(strLicenseInformation, out listProducts);
								string strExternalProductName = StrGetProductDisplayName(strProductName);
								if (fShowProductVersions) {
									Licence.Product product = new Licence.Product();
									product.ProductName = strExternalProductName;
									product.Edition = "";
									product.LicenseProductCode = -1;
									// The name is split at its first dot: "3.10" gives major 3 and
									// minor 10, while "12" has no dot, so Substring gets -1 and
									// throws into the catch below.
									product.LicenseMajorVersion = 
										int.Parse(strProductVersion.Substring(0,
											strProductVersion.IndexOf('.')));
									product.LicenseMinorVersion = 
										int.Parse(strProductVersion.Substring(
										strProductVersion.IndexOf('.') + 1));
									listProducts.Add(product);
								} else {
									// Check if it's already there first (don't care about
									// version)
									bool fFound = false;
									// The duplicate check looks only at the display name, so two
									// versions of one product under the same serial yield a single
									// entry.
									foreach (Licence.Product productT in listProducts) {
										if (productT.ProductName == strExternalProductName) {
											fFound = true;
											break;
										}
									}
									if (!fFound) {
										Licence.Product product = new Licence.Product();
										product.ProductName = strExternalProductName;
										product.Edition = "";
										product.LicenseProductCode = -1;
										product.LicenseMajorVersion = -1;
										product.LicenseMinorVersion = -1;
										listProducts.Add(product);
									}
								}
							}	
						}
					} catch {
					}
				} finally {
					rkeyVersion.Close();
				}
			}
		}

		/// <summary>
		/// Reads the "Serial number" value stored directly on the product key rather than under a
		/// version subkey. Its entries are built in a fresh list, which is then merged into the
		/// dictionary under that serial.
		/// </summary>
		internal static void GetOldProductInformation(
			Dictionary<string, IList<Licence.Product> > dictRegisteredProducts,
			string strSerialNo, string strProductName, RegistryKey rkeyProduct,
			bool fShowProductVersions)
		{
			string strLicenseInformation = (string) rkeyProduct.GetValue("Serial number");
			if (!(strLicenseInformation == null || strLicenseInformation == "")) {
				if (strSerialNo == null || strLicenseInformation == strSerialNo) {
					string strExternalProductName = StrGetProductDisplayName(strProductName);
					List<Licence.Product> listProducts = new List<Licence.Product>();

					if (fShowProductVersions) {
						List<string> listVersions = new List<string>();
						// If the key under HIDDEN_BASE_KEY for this product can't be opened, the
						// method returns before adding anything, not even the serial.
						RegistryKey rkeyTemp = Licence.OpenCreateRegistryKey(
							Licence.eRegistryKeyRoot.eHKLMSoftware, 
							HIDDEN_BASE_KEY + @"\" + strProductName, false);
						if (rkeyTemp == null) {
							return;
						}
						foreach (string strProductVersion in rkeyTemp.GetSubKeyNames()) {
							listVersions.Add(strProductVersion);
						}
						rkeyTemp.Close();

						// Removing the version names that exist as subkeys of the product key
						// means those versions, handled by GetNewProductInformation, are not
						// listed a second time.
						foreach (string strProductVersion in rkeyProduct.GetSubKeyNames()) {
							listVersions.Remove(strProductVersion);
						}

						foreach (string strProductVersion in listVersions) {
							Licence.Product product = new Licence.Product();
							product.ProductName = strExternalProductName;
							product.Edition = "";
							product.LicenseProductCode = -1;
							// Unlike the new-style walk, nothing in this method catches a parse
							// failure, so a version name without a dot throws out of the whole
							// registry walk.
							product.LicenseMajorVersion = 
								int.Parse(strProductVersion.Substring(0,
									strProductVersion.IndexOf('.')));
							product.LicenseMinorVersion = 
								int.Parse(strProductVersion.Substring(
								strProductVersion.IndexOf('.') + 1));
							listProducts.Add(product);
						}
					} else {
						// Check if it's already there first (don't care about version)
						bool fFound = false;
						foreach (Licence.Product product in listProducts) {
							if (product.ProductName == strExternalProductName) {
								fFound = true;
								break;
							}
						}
						if (!fFound) {
							// Without versions, one entry with versions set to -1 stands for the
							// product under this serial.
							Licence.Product product = new Licence.Product();
							product.ProductName = strExternalProductName;
							product.Edition = "";
							product.LicenseProductCode = -1;
							product.LicenseMajorVersion = -1;
							product.LicenseMinorVersion = -1;
							listProducts.Add(product);
						}
					}

					// A new serial takes the freshly built list itself; for a serial already
					// present, the entries are appended as they are, with no check against those
					// already there.
					if (!dictRegisteredProducts.ContainsKey(strLicenseInformation)) {
						// No products in dictionary yet with this licence
						dictRegisteredProducts.Add(strLicenseInformation, listProducts);
					} else {
						IList<Licence.Product> listProductsT;
						dictRegisteredProducts.TryGetValue(strLicenseInformation,
							out listProductsT);
						foreach (Licence.Product product in listProducts) {
							listProductsT.Add(product);
						}
					}
				}	
			}
		}

		internal static void DictGetRegisteredProductsException(string strSerialNo, bool fShowProductVersions, ref Dictionary<string, IList<Licence.Product> > dictRegisteredProducts) {
			// A null base key leaves the dictionary as it was, so the caller gets an empty result.
			RegistryKey rkeyBase = Licence.OpenCreateRegistryKey(
				Licence.eRegistryKeyRoot.eHKLMSoftware, BASE_KEY, true, false);
			if (rkeyBase == null) {
				return;
			}
			foreach (string strProductName in rkeyBase.GetSubKeyNames()) {
				// Machine hashes share this key with product names; IsValidMachineHash is what
				// tells them apart.
				if (IsValidMachineHash(strProductName)) { 
					// Skip, must be machine hash
					continue;
				}
				RegistryKey rkeyProduct = rkeyBase.OpenSubKey(strProductName, false);
				if (rkeyProduct == null) {
					continue;
				}
				// The new-style pass runs first, so the old-style merge appends to any list it
				// created for the same serial.
				GetNewProductInformation(dictRegisteredProducts, strSerialNo, 
					strProductName, rkeyProduct, fShowProductVersions);
				GetOldProductInformation(dictRegisteredProducts, strSerialNo, strProductName,
					rkeyProduct, fShowProductVersions);
				rkeyProduct.Close();
			}
			rkeyBase.Close();
		}

        /// <summary>
        /// Extracts the quoted realm from a Proxy-Authenticate header, falling back to a resource
        /// string when the header is null or has no realm. For example, with the header Basic
        /// realm="Office Proxy", realmStart points just past realm=" and realmEnd at the next
        /// quote, which gives "Office Proxy".
        /// </summary>
        internal static string GetRealm(string proxyHeader)
        {
            string realmValue = ClientResources.HTTProxy;
            if (proxyHeader != null && proxyHeader.IndexOf("realm=\"") >= 0)
            {
                int realmStart = proxyHeader.IndexOf("realm=\"") + "realm=\"".Length;
                // With no closing quote, realmEnd is -1, the length passed to Substring is
                // negative, and Substring throws.
                int realmEnd = proxyHeader.IndexOf("\"", realmStart + 1);
                realmValue = proxyHeader.Substring(realmStart, realmEnd - realmStart);
            }
            return realmValue;
        }

        /// <summary>
        /// Makes up to four attempts, numbered 0 to 3, starting with the default proxy and default
        /// credentials and a 15000 ms (15-second) timeout. Only an HTTP 407 from the proxy leads to
        /// a retry, after new credentials have been gathered. Any other WebException is rethrown. A
        /// 407 on the last attempt becomes a WebException carrying HTTPProxyAuthFailed.
        /// </summary>
        internal static bool CheckWithProxyCode(IntPtr windowHandle, Activation activation, string request, out string response, out string errorMessage)
        {
			response = "";
            errorMessage = "";
            activation.Proxy = System.Net.WebRequest.DefaultWebProxy;
            activation.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
            activation.Timeout = 15000;

            string password = "";
            bool saveInfo = false;
            bool boolResult = false;
            for (int attemptNo = 0; attemptNo <= 3; attemptNo++)
            {
                try
                {
                    // A request containing the deactivation wrapper is sent to DeactivateLicence,
                    // which leaves response as ""; any other request is sent to ActivateLicence.
                    if (request.Contains("<deactivationrequest>"))
                        boolResult = activation.DeactivateLicence(request, out errorMessage);
                    else
                        boolResult = activation.ActivateLicence(request, out response, out errorMessage);
                    // The prompt below asks for confirmation, so credentials the user chose to
                    // save are confirmed against the proxy address only after a call succeeds.
                    if (saveInfo)
                    {
                        Credui.ConfirmCredentials(((System.Net.WebProxy)activation.Proxy).Address.AbsoluteUri, true);
                    }
                    return boolResult;
                }
                catch (System.Net.WebException ex)
                {
                    if (ex.Status != System.Net.WebExceptionStatus.ProtocolError) throw;
                    if (((System.Net.HttpWebResponse)ex.Response).StatusCode != System.Net.HttpStatusCode.ProxyAuthenticationRequired) throw;
                    if (attemptNo == 3)
                    {
                        throw new System.Net.WebException(ClientResources.HTTPProxyAuthFailed, ex, ex.Status, ex.Response);
                    }
                    // With no window handle, there is no parent for a prompt, so the 407 is
                    // rethrown unchanged.
                    if (windowHandle == IntPtr.Zero) throw;

                    string username, domain;
                    // Windows versions below 5.1 use the EnterPassword dialog; later ones use the
                    // credential prompt in the branch below.
                    if (Environment.OSVersion.Version.Major < 5 || (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 0))
                    {
                        EnterPassword dialog = new EnterPassword(GetRealm(ex.Response.Headers["PROXY-AUTHENTICATE"]));
                        DialogResult result = dialog.ShowDialog();
                        // Cancel becomes a cancellation WebException; any other result that is not
                        // OK becomes a password error.
                        if (result != DialogResult.OK)
                        {
                            if (result == DialogResult.Cancel)
                                throw new System.Net.WebException(ClientResources.MessageCancel);

                            throw new System.Net.WebException(ClientResources.ErrPassword);
                        }
                        domain = dialog.domain;
                        username = dialog.username;
                        password = dialog.password;
                    }
                    else
                    {
                        Credui.Info info = new Credui.Info();
                        info.pszCaptionText = ClientResources.HTTPProxyAuthNeeded;
                        info.pszMessageText = GetRealm(ex.Response.Headers["PROXY-AUTHENTICATE"]);
                        info.hwndParent = windowHandle;

                        string account = "";
                        Credui.Flags flags = Credui.Flags.SHOW_SAVE_CHECK_BOX
                                          | Credui.Flags.EXPECT_CONFIRMATION
                                          | Credui.Flags.GENERIC_CREDENTIALS;
                        // From the second prompt on, ALWAYS_SHOW_UI is added so the user sees the
                        // dialog again instead of reusing what was just rejected.
                        if (attemptNo > 0)
                            flags |= Credui.Flags.ALWAYS_SHOW_UI;

                        Credui.ReturnCodes result = Credui.PromptForCredentials(
                            info,
                            System.Net.WebRequest.DefaultWebProxy.GetProxy(new Uri(activation.Url)).DnsSafeHost,
                            0,
                            ref account,
                            ref password,
                            ref saveInfo,
                            flags);
                        if (result != Credui.ReturnCodes.NO_ERROR)
                        {
                            if (result == Credui.ReturnCodes.ERROR_CANCELLED)
                                throw new System.Net.WebException(ClientResources.MessageCancel);

                            throw new System.Net.WebException(String.Format(ClientResources.ErrCred, result));
                        }
                        // An account that can't be split into user and domain is used whole with
                        // an empty domain; any other parse error throws.
                        result = Credui.ParseUserName(account, out username, out domain);
                        if (result != Credui.ReturnCodes.NO_ERROR)
                        {
                            if (result != Credui.ReturnCodes.ERROR_INVALID_ACCOUNT_NAME)
                                throw new System.Net.WebException(String.Format(ClientResources.ErrUser, result));

                            username = account;
                            domain = "";
                        }
                    }
                    // These credentials replace the defaults, so the next loop iteration retries
                    // the same request through the proxy with them.
                    activation.Proxy.Credentials = new System.Net.NetworkCredential(username, password, domain);
                }
            }
            return boolResult;
        }

        /// <summary>
        /// Builds the request as XML text with protocol version 3, the machine hash, serial,
        /// session and, when listProducts is not null, each product's internal name. It then signs
        /// that text and wraps it. The signature covers exactly the text from &lt;data&gt; to
        /// &lt;/data&gt;, not the wrapper lines added on return.
        /// </summary>
        internal static string GetDeactivationRequest(string serialNumber, string strSession, List<Licence.Product> listProducts, string machineHash)
        {
            StringBuilder strbldr = new StringBuilder();
			strbldr.Append("<data>\r\n");
            strbldr.Append(string.Format("<version>{0}</version>\r\n", 3));
            strbldr.Append("<machinehash>" + machineHash + "</machinehash>\r\n");
            strbldr.Append("<serialnumber>" + serialNumber + "</serialnumber>\r\n");
            strbldr.Append("<session>" + strSession + "</session>\r\n");
            if (listProducts != null)
            {
                strbldr.Append("<products>\r\n");

                string strProductName;
                foreach (Licence.Product item in listProducts)
                {
                    strProductName = item.ProductName;
                    // Convert the external product name back into the internal one
                    foreach (string[] rstrProductNameSubstitution in s_rgrgProductNameSubstitutions)
                    {
                        if (rstrProductNameSubstitution.Length == 2)
                        {
                            if (strProductName == rstrProductNameSubstitution[1])
                            {
                                strProductName = rstrProductNameSubstitution[0];
                            }
                        }
                    }
                    strbldr.Append("<product name=\"" + strProductName + "\" />\r\n");
                }
                strbldr.Append("</products>\r\n");
            }
            strbldr.Append("</data>");

            string requestdata = strbldr.ToString();

            //modulus+exponant+p+q+dp+dq+invq
            RSACryptoServiceProvider rsaprovider = new RSACryptoServiceProvider(new CspParameters() { Flags = CspProviderFlags.UseMachineKeyStore });
            string privatekey =
                    "<RSAKeyValue>" +
                        "<Modulus>MODULUS_PLACEHOLDER</Modulus>" +
                        "<Exponent>EXPONENT_PLACEHOLDER</Exponent>" +
                        "<P>P_PLACEHOLDER</P>" +
                        "<Q>Q_PLACEHOLDER</Q>" +
                        "<DP>DP_PLACEHOLDER</DP>" +
                        "<DQ>DQ_PLACEHOLDER</DQ>" +
                        "<InverseQ>INVERSEQ_PLACEHOLDER</InverseQ>" +
                        "<D>D_PLACEHOLDER</D>" +
                        "</RSAKeyValue>";
            // Loads the full key, private parameters included, which SignData needs in order to
            // sign.
            rsaprovider.FromXmlString(privatekey);


            byte[] datatoencode = UTF8Encoding.UTF8.GetBytes(requestdata);

            // Hashes the UTF-8 bytes with SHA-1 and signs the hash with the loaded RSA key using
            // PKCS#1 v1.5 padding; the signature is then sent as Base64.
            byte[] encrypteddata = rsaprovider.SignData(datatoencode, new SHA1Managed());

            string signature = System.Convert.ToBase64String(encrypteddata);

            return "<deactivationrequest>\r\n" + requestdata + "\r\n<signature>\r\n" + signature + "\r\n</signature>\r\n</deactivationrequest>\r\n";
        }
    }
}
