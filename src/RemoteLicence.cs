/*
 * Produces machine hashes for other computers by querying their hardware over WMI, and manages
 * licences keyed by such hashes on their behalf. A remote hash is built from the computer name, a
 * fixed-disk volume serial and an IP-enabled adapter's MAC address. It is then used to load or
 * prepare a licence record, to activate or deactivate through the licensing web service, or to
 * apply returned activation XML. Extension responses and trial extension act first on the locally
 * stored licence and then on every valid machine-hash subkey under the product's hidden registry
 * key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Xml;
using System.Runtime.Serialization;
using ZalriLio.Licensing.Client.ServerComms;


namespace ZalriLio.Licensing.Client {
  
  /// <summary>
  /// Support for remote licensing. 
  /// </summary>
  internal class RemoteLicenceException : Exception {
    internal RemoteLicenceException() : base() { }
    internal RemoteLicenceException(string message) : base(message) { }
    internal RemoteLicenceException(string message, Exception innerException) : base(message, innerException) { }
    internal RemoteLicenceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  /// <summary>
  /// Support for remote licensing. The workflow for remote licensing, either via calls to the enclosing
  /// client app (!)  or via the per-product client libraries is:
  /// 
  ///  1. GetMachineHashForRemote => (machine hash) (on the remote client)
  ///  2. GetLicenseForMachineHash (machine hash) => (some licence info and a request URI) (on the central client)
  ///  3. ( request activation xml via client comms - needs user interaction ) => (real licence response xml) (on the remote client)
  ///  4. ActivateMachineHash(real licence response xml, machine hash) (on the remote client)
  /// </summary>
  internal static class RemoteLicence {
    #region WMI support for getting arbitrary machines' hashes
    /// <summary>
    /// Utility to pass anonymous code (delegates) to the WMI subsystem.
    /// </summary>
    /// <param name="obj"></param>
    private delegate void UseManagementObject(ManagementObject obj);
    
    /// <summary>
    /// Utility for getting WMI data from a remote machine
    /// </summary>
    /// <param name="scope"></param>
    /// <param name="qry"></param>
    /// <param name="callback"></param>
    private static void DoWmiQuery(ManagementScope scope, string qry, UseManagementObject callback) {
      // Each result object is disposed right after the callback returns, so a callback must not
      // keep the object beyond its call.
      ObjectQuery query = new ObjectQuery(qry);
      using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query)) {
        using (ManagementObjectCollection services = searcher.Get()) {
          foreach (ManagementObject obj in services) {
            callback(obj);
            obj.Dispose();
          }
        }
      }
    }
    
    /// <summary>
    /// Returns the named property of the first object found by the WMI query, or an empty string.
    /// </summary>
    /// <param name="scope"></param>
    /// <param name="qry"></param>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    private static string StrExecuteWMI(ManagementScope scope, string qry, string propertyName) {
      string ret = string.Empty; // most of these are strings
      DoWmiQuery(scope, qry, delegate(ManagementObject obj) {
        // Only the first object's value is kept; later results are still enumerated and disposed
        // but ignored, and an empty return can mean that nothing matched.
        if (ret.Length == 0) ret = obj[propertyName].ToString();
      });
      return ret;
    }

    /// <summary>
    /// Helper function to get the machine hash by doing (dirty) WMI queries over the
    /// network.
    /// </summary>
    /// <param name="strMachineName">machine name</param>
    /// <returns></returns>
    public static string GetHashForRemoteMachineWMI(string strMachineName) {
      return GetHashForRemoteMachineWMI(strMachineName, null, null);
    }

    /// <summary>
    /// Helper function to get the machine hash by doing (dirty) WMI queries over the
    /// network.
    /// </summary>
    /// <param name="machineName">machine name</param>
    /// <param name="username">The user name to use when logging in to the remote machine, or null/""</param>
    /// <param name="password">The password to use when logging in to the remote machine, or null/""</param>
    /// <returns></returns>
    public static string GetHashForRemoteMachineWMI(string machineName, string username, string password) {
      return GetHashForRemoteMachineWMI(machineName, username, password, false);
    }


    /// <summary>
    /// Helper function to get the machine hash by doing (dirty) WMI queries over the
    /// network.
    /// </summary>
    /// <param name="machineName">machine name</param>
    /// <param name="username">The user name to use when logging in to the remote machine, or null/""</param>
    /// <param name="password">The password to use when logging in to the remote machine, or null/""</param>
    /// <param name="hashWithLocalMachine"></param>
    /// <returns></returns>
    public static string GetHashForRemoteMachineWMI(string machineName, string username, string password, bool hashWithLocalMachine) {
      try {

        // Every exception raised in this block, including these argument checks and WMI connection
        // failures, reaches the caller as a RemoteLicenceException that carries only the original
        // message.
        if (machineName == null) throw new ArgumentNullException("machineName");

        ConnectionOptions options = new ConnectionOptions();
        // A null user name or password leaves the ConnectionOptions defaults in place, so the
        // connection uses the current user's credentials.
        if (username != null) options.Username = username;
        if (password != null) options.Password = password;
        if (machineName.Length > 255) throw new ArgumentException("Machine name is too long", "machineName");
        // For machineName "PC1" the scope path is \\PC1\root\cimv2; Connect is called up front so
        // an unreachable machine or bad credentials fail before any query runs.
        ManagementScope scope = new ManagementScope(@"\\" + machineName + @"\root\cimv2", options);
        scope.Connect();

        string strMachineName = StrExecuteWMI(scope, "select Name from Win32_ComputerSystem", "Name");
        // Without a computer name the hash cannot be built, so the method fails rather than
        // hashing partial data.
        if (strMachineName.Length == 0) {
          throw new ActivationException("Cannot get Machine Hash via WMI");
        }

        // DriveType=3 selects local fixed disks, and the serial of the first one returned is used.
        string strVolumeSerial = StrExecuteWMI(scope, "select VolumeSerialNumber from Win32_LogicalDisk where DriveType=3", "VolumeSerialNumber");
        string macAddress = "";
        // Only adapters with IP enabled are considered, and the first one's MacAddress is kept.
        DoWmiQuery(scope, "select MacAddress from Win32_NetworkAdapterConfiguration  where IPEnabled=TRUE", delegate(ManagementObject obj) {
          if (macAddress.Length == 0) {
            macAddress = (string)obj["MacAddress"];
          }
        });
        // When no disk serial or MAC address was found, fixed fallback strings are used so a hash
        // can still be computed.
        if (strVolumeSerial == "")
          strVolumeSerial = "12345678";
        if (macAddress == "")
          macAddress = "NO CARD";

        // Colons are removed from the MAC address and the serial is lower-cased before hashing,
        // e.g. "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E"; the flag picks which Utils routine
        // combines the three values.
        if (hashWithLocalMachine)
        {
          return (Utils.StrMakeMachineHashWithLocalXor(macAddress.Replace(":", ""), strVolumeSerial.ToLower(), strMachineName));
        }
        else
        {
          return (Utils.StrMakeMachineHash(macAddress.Replace(":", ""), strVolumeSerial.ToLower(), strMachineName));
        }
      }
      catch (Exception e) {
        throw new RemoteLicenceException("Cannot get Machine Hash via WMI : Exception "+e.Message);
      }
    }
    #endregion

    #region Client side licensing functions
    /// <summary>
    /// Returns null for an empty or malformed hash, and otherwise the licence stored for that hash.
    /// </summary>
    public static Licence GetLicenseForMachineHash(string strMachineHash, int productCode, string productName, int majorVersion, int minorVersion, string strLocation) {
      
      if (string.IsNullOrEmpty(strMachineHash) || !Licensing.IsValidMachineHash(strMachineHash))
      {
        return null;
      }

      Licence licence = Licence.GetLicence(strMachineHash, productCode, productName, majorVersion, minorVersion, strLocation);

      // A licence that is not activated is replaced by one loaded without a hash, stamped with the
      // given hash and written to the registry under it. It is written before being read back so
      // the caller gets the record as stored.
      if (!licence.Activated) {
        // it's expired, or it's an aborted activation from before - overide the machine hash     
        licence = Licence.GetLicence(null, productCode, productName, majorVersion, minorVersion, strLocation);
        licence.MachineHash = strMachineHash;
        
        Licence.WriteLicenseToRegistry(strMachineHash, licence);

        // just reload it for safeties sake :)
        licence = Licence.GetLicence(strMachineHash, productCode, productName, majorVersion, minorVersion, strLocation);
      }

      return licence;
    }

    /// <summary>
    /// Wrapper to expose licence activation for other machines' hashes to remote client
    /// </summary>
    /// <param name="strSerialNumber"></param>
    /// <param name="strMachineHash">Machine hash of the box to activate</param>
    /// <param name="strXMLResponse">Output from activation</param>
    /// <returns></returns>
    public static bool ActivateMachineHash(string strSerialNumber, string strMachineHash, int productCode, string productName, int majorVersion, int minorVersion, out string strXMLResponse) {
      
      try {
        // The product description sent to the web service is built from the separate arguments.
        // Any failure, whether building the request or calling the service, gives false with an
        // empty response string, and the exception itself is discarded.
        Licence.Product product = new Licence.Product();
        product.ProductName = productName;
        product.LicenseMajorVersion = majorVersion;
        product.LicenseMinorVersion = minorVersion;
        product.LicenseProductCode = productCode;
        strXMLResponse = Licence.ActivateFromWebServiceForRemote(strSerialNumber, strMachineHash, product);
      }
      catch {
        strXMLResponse = "";
        return false;
      }

      return true;
    }

    /// <summary>
    /// Wrapper to expose licence deactivation for other machines' hashes to remote clients.
    /// </summary>
    /// <param name="machineHash"></param>
    /// <param name="serialNumber"></param>
    /// <param name="fDeactivateDirectlyUsingWebService"></param>
    /// <param name="lstProducts"></param>
    /// <returns></returns>
    public static bool DeactivateMachineHash(string machineHash, string serialNumber, bool fDeactivateDirectlyUsingWebService, IList<string> lstProducts) {

      // Deactivation runs through a new Licence object using only the given hash, serial number
      // and product list. True is returned whenever DoDeactivation returns, and any exception it
      // throws reaches the caller.
      Licence lic = new Licence();
      lic.DoDeactivation(machineHash, serialNumber, fDeactivateDirectlyUsingWebService, lstProducts);

      return true;
    }

    /// <summary>
    /// Given XML returned from activation or deactivation webservice, make a Licence object based on it and cache it
    /// </summary>
    /// <param name="licence"></param>
    /// <param name="xml"></param>
    /// <param name="eps"></param>
    /// <returns></returns>
    public static bool ActivateFromXML(Licence licence, string xml, PersistStates eps) {

      if (licence == null) throw new ArgumentNullException("licence");
      if (xml == null) throw new ArgumentNullException("xml");

      XmlDocument xd = new XmlDocument();

      // we're receiving back signed XML. Make sure none of it is clobbered.
      try {
        // PreserveWhitespace must be set before the XML is parsed, because whitespace dropped at
        // parse time cannot be restored and would alter the signed content.
        xd.PreserveWhitespace = true;
        xd.InnerXml = xml;
      }
      catch {
        // Malformed XML is reported as an ActivationException with a resource message instead of a
        // false result.
        throw new ActivationException(ClientResources.RESPONSE_WRONG_FORMAT);
      }

      Licence.Response response = new Licence.Response();
      // False is returned when the document yields no licence information, and the licence is left
      // unchanged.
      if (!Licence.GetInformationFromLicense(xd.SelectSingleNode("/"), ref response)) {
        return false; // looking at somehow signed xml wasn't our XSD.
      }

      
      // An extension response does not activate this licence; it extends the trial of the stored
      // licence for the same product code, name, version and location and returns that result. Any
      // other response is applied to this licence under its own machine hash with DoActivate.
      if (response.Extension) {
        return ApplyExtensionLicence(licence.ProductCode, licence.ProductName, 
                      licence.MajorVersion, licence.MinorVersion, licence.Location);
      }
      else {

        // we've got a real licence - apply it.
        licence.DoActivate(licence.MachineHash, xd, eps, false);
        return true;
      }
    }

    private static bool ApplyExtensionLicence(int productCode, string productName,
                            int majorVersion, int minorVersion, string location) {

      // The trial is extended on the licence read without a machine hash; if that fails, no
      // registry entries are removed.
      Licence licence = Licence.GetLicence(null, productCode, productName, majorVersion, minorVersion, location); // no machine hash here
      if (!licence.ExtendTrial(null, true)) {
        return false;
      }

      /*
       * But why do we do this ?
       * 
       * Extending the trial license aborts an existing registered license which may have been 
       * created locally with LocalRegAccessor in Licensing.cs. Thus the next time that the activation
       * library is invoked local licences without remote licences will be expired, without the hack above.
       * 
       * It's OK to extend just the local copy because when SQLCop or SQLBup successfully checks out a licence in 
       * the first place the trial for all machine hashes for that licence are extended.
       */
      List<string> machineHashes = new List<string>(10);
      // Valid machine-hash subkeys are collected and the key is closed before any Deactivate call,
      // so no deletion runs while those subkeys are being enumerated. Subkeys that are not in hash
      // format are never touched.
      Licence.LocalRegAccessor product = new Licence.LocalRegAccessor(Licence.GetHiddenKeyName(null, productName, majorVersion, minorVersion));
      if (product.FOK()) {
        // if we find a key which isn't in machine hash format, ignore it.
        foreach (string subKey in product.IColGetSubKeys()) {
          if (Licensing.IsValidMachineHash(subKey))
            machineHashes.Add(subKey);
        }
        product.CloseKey();
      }

      Licence.Product prod = new Licence.Product();
      prod.ProductName = productName;
      prod.LicenseMajorVersion = majorVersion;
      prod.LicenseMinorVersion = minorVersion;
      prod.LicenseProductCode = productCode;

      // For each collected hash the stored licence for this product is removed in local-machine
      // mode, with no serial number, connection or e-mail address supplied.
      foreach (string machineHash in machineHashes) {
        // delete everything we previously knew about licences.
        // Args: (Licence thiss, string strMachineHash, string strSerialNumberToRemove, Product product, LicenseMode lm, SqlConnection connLicensing, string strEmailAddress)
        Licence.Deactivate(null, machineHash, null, prod, LicenseMode.LOCAL_MACHINE, null, "");
      }

      return true;
    }

    /// <summary>
    /// Apply product X's licence to all the machine hashes that we know about in local registry.
    /// </summary>
    /// <param name="productCode"></param>
    /// <param name="productName"></param>
    /// <param name="majorVersion"></param>
    /// <param name="minorVersion"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool ExtendTrialForAllMachines(int productCode, string productName,
                                      int majorVersion, int minorVersion, string location) {
      // The locally stored trial, with no machine hash, is extended first; if that fails, false is
      // returned and no other machine's trial is changed.
      Licence licence = Licence.GetLicence(null, productCode, productName, majorVersion, minorVersion, location);
      if (!licence.ExtendTrial(null, false)) {
        return false;
      }

      // iterate over other known machine hashes and extend their trial period.
      Licence.LocalRegAccessor product = new Licence.LocalRegAccessor(Licence.GetHiddenKeyName(null, productName, majorVersion, minorVersion));
      if (product.FOK()) {
        // A machine's trial is extended only if its licence is not activated. The per-machine
        // results are not checked, so true is returned once the local extension has succeeded.
        foreach (string subKey in product.IColGetSubKeys()) {
          if (Licensing.IsValidMachineHash(subKey)) {
            licence = Licence.GetLicence(subKey, productCode, productName, majorVersion, minorVersion, location);
            if (!licence.Activated) {
              licence.ExtendTrial(subKey, false);
            }
          }
        }
        product.CloseKey();
      }

      return true;
    }

    #endregion
  }
}
