/*
 * Derives a machine identifier from three values: the first network interface that is not PPP,
 * loopback or SLIP, the first fixed-volume serial that can be read, and the machine name. Each is
 * reduced to a 16-bit CRC, and the results are joined as four dashed hex groups ending in a
 * checksum of the first three. The same class also holds DES encryption with one fixed key and IV
 * pair, registry helpers that switch to the Wow6432Node view from a flag computed once at type
 * load, an update of the file-virtualization exclusion list, and a P/Invoke routine that replaces
 * a file's or registry key's DACL with a single full-access entry for the world SID. Every field
 * and method other than the private constructor is static, and the flag and the key arrays are the
 * only shared state.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Collections.Generic;

namespace ZalriLio.Licensing.Client.ServerComms
{
    // Based on MSDN http://msdn.microsoft.com/library/default.asp?url=/library/en-us/secauthz/security/how_to_add_an_ace_to_a_discretionary_acl.asp
    internal class Utils
    {
        #region Consts
        /// <summary>
        /// Passed as the only sub-authority when building the world SID in SetPermissionsInternal;
        /// the sub-authority count given there is 1, so the seven later slots are ignored.
        /// </summary>
        private const int SECURITY_WORLD_RID = 0;

        /// <summary>
        /// Combined with STANDARD_RIGHTS_ALL in SetPermissionsInternal: 0xFFFF | 0x1F0000 =
        /// 0x1FFFFF, every object-specific and standard right in one mask.
        /// </summary>
        private const UInt32 SPECIFIC_RIGHTS_ALL = 0xFFFF;
        private const UInt32 STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        private const UInt32 STANDARD_RIGHTS_ALL = 0x001F0000;

        // Inheritance definitions mostly unused at the moment
        private const UInt32 NO_INHERITANCE = 0x0;
        private const UInt32 SUB_OBJECTS_ONLY_INHERIT = 0x1;
        private const UInt32 SUB_CONTAINERS_ONLY_INHERIT = 0x2;
        /// <summary>
        /// Value used by SetPermissionsInternal; it is the object-inherit and container-inherit
        /// bits together (0x1 | 0x2), so the entry flows down to both files and subfolders or
        /// subkeys.
        /// </summary>
        private const UInt32 SUB_CONTAINERS_AND_OBJECTS_INHERIT = 0x3;
        private const UInt32 INHERIT_NO_PROPAGATE = 0x4;
        private const UInt32 INHERIT_ONLY = 0x8;

        #endregion

        #region Enums
        // AccessMode enum for specifying the form of an ACL set operation
        private enum ACCESS_MODE
        {
            /// <summary>
            /// Numeric order must mirror the native enum because the value is marshalled as an int;
            /// SetPermissionsInternal uses SET_ACCESS, which makes the new entry replace rather
            /// than add to any rights already listed for the trustee.
            /// </summary>
            NOT_USED_ACCESS = 0,
            GRANT_ACCESS,
            SET_ACCESS,
            DENY_ACCESS,
            REVOKE_ACCESS,
            SET_AUDIT_SUCCESS,
            SET_AUDIT_FAILURE
        };

        // Which parts of the security descriptor are read or set
        [Flags]
        private enum SECURITY_INFORMATION : uint
        {
            /// <summary>
            /// Only DACL_SECURITY_INFORMATION is passed in SetPermissionsInternal, so
            /// SetNamedSecurityInfo rewrites the discretionary list and leaves owner, group and
            /// audit list untouched.
            /// </summary>
            OWNER_SECURITY_INFORMATION = 1,
            GROUP_SECURITY_INFORMATION = 2,
            DACL_SECURITY_INFORMATION = 4,
            SACL_SECURITY_INFORMATION = 8,
            UNPROTECTED_SACL_SECURITY_INFORMATION = 0x10000000,
            UNPROTECTED_DACL_SECURITY_INFORMATION = 0x20000000,
            PROTECTED_SACL_SECURITY_INFORMATION = 0x40000000,
            PROTECTED_DACL_SECURITY_INFORMATION = 0x80000000
        }

        // pre-selected clarifiers for the SetEntriesInACL call
        private enum MULTIPLE_TRUSTEE_OPERATION
        {
            NO_MULTIPLE_TRUSTEE,
            TRUSTEE_IS_IMPERSONATE
        }
        // pre-selected clarifiers for the SetEntriesInACL call
        private enum TRUSTEE_FORM
        {
            /// <summary>
            /// SetPermissionsInternal picks TRUSTEE_IS_SID, which tells SetEntriesInAcl that
            /// TRUSTEE.ptstrName carries a SID pointer instead of a name string.
            /// </summary>
            TRUSTEE_IS_SID,
            TRUSTEE_IS_NAME,
            TRUSTEE_BAD_FORM,
            TRUSTEE_IS_OBJECTS_AND_SID,
            TRUSTEE_IS_OBJECTS_AND_NAME
        }
        // pre-selected clarifiers for the SetEntriesInACL call
        private enum TRUSTEE_TYPE
        {
            TRUSTEE_IS_UNKNOWN,
            TRUSTEE_IS_USER,
            TRUSTEE_IS_GROUP,
            TRUSTEE_IS_DOMAIN,
            TRUSTEE_IS_ALIAS,
            TRUSTEE_IS_WELL_KNOWN_GROUP,
            TRUSTEE_IS_DELETED,
            TRUSTEE_IS_INVALID,
            TRUSTEE_IS_COMPUTER
        }

        /// <summary>
        /// Tells SetNamedSecurityInfo how to read the object name; SetDirectoryPermissions passes
        /// SE_FILE_OBJECT and SetRegistryPermissions passes SE_REGISTRY_KEY.
        /// </summary>
        private enum SE_OBJECT_TYPE
        {
            SE_UNKNOWN_OBJECT_TYPE = 0,
            SE_FILE_OBJECT,
            SE_SERVICE,
            SE_PRINTER,
            SE_REGISTRY_KEY,
            SE_LMSHARE,
            SE_KERNEL_OBJECT,
            SE_WINDOW_OBJECT,
            SE_DS_OBJECT,
            SE_DS_OBJECT_ALL,
            SE_PROVIDER_DEFINED_OBJECT,
            SE_WMIGUID_OBJECT,
            SE_REGISTRY_WOW64_32KEY
        }
        #endregion

        #region Structs

        // SID_IDENTIFIER_AUTHORITY gets used for well known SID ids...
        [StructLayout(LayoutKind.Sequential)]
        struct SID_IDENTIFIER_AUTHORITY
        {
            //  This is the only way to declare a fixed length array
            //  inside a structure. That's right the array size is a constant.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            internal readonly byte[] Value;

            /// <summary>
            /// Value is marshalled as exactly six inline bytes, so the array given here is expected
            /// to hold six.
            /// </summary>
            internal SID_IDENTIFIER_AUTHORITY(byte[] value)
            {
                Value = value;
            }
        }
        
        /// <summary>
        /// Field order and sizes must match the native TRUSTEE layout, since it is embedded in
        /// EXPLICIT_ACCESS and passed to SetEntriesInAcl.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct TRUSTEE
        {
            internal IntPtr pMultipleTrustee;
            internal MULTIPLE_TRUSTEE_OPERATION MultipleTrusteeOperation;
            internal TRUSTEE_FORM TrusteeForm;
            internal TRUSTEE_TYPE TrusteeType;
            /// <summary>
            /// With TrusteeForm set to TRUSTEE_IS_SID this holds the SID pointer; the SID must stay
            /// allocated until SetEntriesInAcl has built the new ACL from it.
            /// </summary>
            internal IntPtr ptstrName;
        }

        // Used in the SetEntriesInACL function.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct EXPLICIT_ACCESS
        {
            internal UInt32 grfAccessPermissions;
            internal ACCESS_MODE grfAccessMode;
            // inheritence
            internal UInt32 grfInheritance;
            /// <summary>
            /// Embedded by value, so assigning a TRUSTEE copies the whole struct into this entry.
            /// </summary>
            internal TRUSTEE Trustee;
        }
	#endregion

        #region DllImports

        // Reads the volume serial number of a drive.
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        static extern bool GetVolumeInformation(string RootPathName,
             IntPtr VolumeNameBuffer, UInt32 VolumeNameSize,
             ref uint VolumeSerialNumber, IntPtr MaximumComponentLength,
             IntPtr FileSystemFlags, IntPtr FileSystemNameBuffer, UInt32 nFileSystemNameSize);

        // to set the directory permissions, we need to be able to get the old security info...
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern UInt32 GetNamedSecurityInfo(
            string pObjectName, SE_OBJECT_TYPE ObjectType,
            SECURITY_INFORMATION SecurityInfo,
            out IntPtr pSidOwner, out IntPtr pSidGroup,
            out IntPtr pDacl, out IntPtr pSacl, out IntPtr pSecurityDescriptor);

        //... set it to some other security info
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern UInt32 SetNamedSecurityInfo(string pObjectName,
            SE_OBJECT_TYPE ObjectType, SECURITY_INFORMATION SecurityInfo, IntPtr psidOwner,
            IntPtr psidGroup, IntPtr pDacl, IntPtr pSacl);

        // to perform the setting, we need to have a security id, so allocate one for the everyone SID
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AllocateAndInitializeSid(ref SID_IDENTIFIER_AUTHORITY pIdentifierAuthority,
                       Byte nSubAuthorityCount,
                       int dwSubAuthority0,
                       int dwSubAuthority1,
                       int dwSubAuthority2,
                       int dwSubAuthority3,
                       int dwSubAuthority4,
                       int dwSubAuthority5,
                       int dwSubAuthority6,
                       int dwSubAuthority7,
                       out IntPtr pSid);

        //then build a new ACL from the explicit access entries.
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int SetEntriesInAcl(UInt32 cCountOfExplicitEntries,
           ref EXPLICIT_ACCESS pListOfExplicitEntries,
           IntPtr OldAcl,
           out IntPtr NewAcl);

        #endregion

        #region DllFunctions

        /// <summary>
        /// Releases the SID from AllocateAndInitializeSid; SetPermissionsInternal calls it in its
        /// finally block.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern IntPtr FreeSid(IntPtr pSid);
        

        #endregion

        /// <summary>
        /// Evaluated once when the type is first used; every registry helper below takes its
        /// Wow6432Node choice from it.
        /// </summary>
        internal static bool s_f64BitMachine = FIs64BitMachine();
        private Utils() { }

        #region 64 bit / registry helpers
        private static bool FIs64BitMachine()
        {
            return FIs64BitEnvironmentVariable(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE"));
        }

        /// <summary>
        /// Matches "64" anywhere in the text: "AMD64" and "IA64" give true, "x86" gives false; a
        /// null argument throws NullReferenceException.
        /// </summary>
        internal static bool FIs64BitEnvironmentVariable(string strEnvProcArchitecture)
        {
            return strEnvProcArchitecture.IndexOf("64") != -1;
        }

        internal static RegistryKey RKLocalMachineSoftware(bool fWriteable)
        {
            return RKLocalMachineSoftware(fWriteable, null);
        }

        /// <summary>
        /// On a 64-bit machine subpath "A\B" becomes SOFTWARE\Wow6432Node\A\B, otherwise
        /// SOFTWARE\A\B; a missing key returns null, and the caller owns and must close the
        /// returned key.
        /// </summary>
        internal static RegistryKey RKLocalMachineSoftware(bool fWriteable, string subpath)
        {
            string strPath = s_f64BitMachine ? @"SOFTWARE\Wow6432Node" : "SOFTWARE";
            if (!String.IsNullOrEmpty(subpath))
                strPath = strPath + @"\" + subpath;
            return Registry.LocalMachine.OpenSubKey(strPath, fWriteable);
        }

        internal static RegistryKey RKClassesRoot(bool fWriteable)
        {
            return RKClassesRoot(fWriteable, null);
        }

        internal static RegistryKey RKClassesRoot(bool fWriteable, string subPath)
        {
            if (String.IsNullOrEmpty(subPath))
            {
                // With no subpath on a 32-bit machine the shared ClassesRoot key is returned
                // directly, so fWriteable has no effect in that case.
                return s_f64BitMachine
                           ? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Classes", fWriteable)
                           : Registry.ClassesRoot;
            }
            return s_f64BitMachine
                       ? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Classes\" + subPath, fWriteable)
                       : Registry.ClassesRoot.OpenSubKey(subPath, fWriteable);
        }

        /// <summary>
        /// Same 32-bit view choice as RKLocalMachineSoftware, but in the MACHINE\ object-name form
        /// that named-security-info calls take for registry keys, so it can prefix a path passed to
        /// SetRegistryPermissions.
        /// </summary>
        internal static string StrPathLocalMachineSoftware()
        {
            return s_f64BitMachine ? @"MACHINE\SOFTWARE\Wow6432Node" : @"MACHINE\SOFTWARE";
        }
        #endregion

        #region CryptoHelper Fns
        /// <summary>
        /// Encrypt and Decrypt share this key and IV, so data round-trips only while both arrays
        /// stay unchanged; altering either makes earlier ciphertext unreadable.
        /// </summary>
        private static byte[] s_rgbKey = new Byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
        private static byte[] s_rgbIV = new Byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        internal static byte[] Encrypt(byte[] decryptedData)
        {
            // DES with the provider's default CBC mode and PKCS7 padding rounds output up to a
            // multiple of 8 and adds a whole block when already aligned: 5 bytes give 8, 8 give
            // 16, empty input gives 8.
            using (var memStream = new MemoryStream())
            {
#pragma warning disable 0618
                DES des = new DESCryptoServiceProvider();
#pragma warning restore 0618

                CryptoStream cs = new CryptoStream(memStream, des.CreateEncryptor(s_rgbKey, s_rgbIV), CryptoStreamMode.Write);

                cs.Write(decryptedData, 0, decryptedData.Length);
                // FlushFinalBlock writes the padded last block into memStream; calling ToArray
                // before it would drop the final block.
                cs.FlushFinalBlock();

                byte[] arrResult = memStream.ToArray();
                cs.Close();

                return arrResult;
            }

        }

        internal static byte[] Decrypt(byte[] encryptedData)
        {
            // Capacity only; decrypted output is never longer than the ciphertext because padding
            // is stripped.
            using (var memoryStream = new MemoryStream(encryptedData.Length))
            {
#pragma warning disable 0618
                DES des = new DESCryptoServiceProvider();
#pragma warning restore 0618

                CryptoStream cs = new CryptoStream(memoryStream, des.CreateDecryptor(s_rgbKey, s_rgbIV), CryptoStreamMode.Write);
                cs.Write(encryptedData, 0, encryptedData.Length);
                cs.Flush();
                // Close processes the final block and strips the padding, so ToArray has to come
                // after it; MemoryStream.ToArray still works on a closed stream. Ciphertext that
                // is not a whole number of 8-byte blocks, or that has bad padding, throws
                // CryptographicException here.
                cs.Close();
                byte[] arrResult = memoryStream.ToArray();
                return arrResult;
            }
        }

        #endregion

        #region CRC Fns
        /// <summary>
        /// Bitwise CRC with polynomial 0x1021 and a zero start value, feeding each char most
        /// significant bit first. Only the low 8 bits of each char are read, so a char above 0xFF
        /// hashes like its low byte. An empty string gives 0, and null throws.
        /// </summary>
        internal static uint CRC16(string text)
        {
            const int MAX8BIT = 7;
            const long MASK16BIT = 0x8000; // Break off the 16th bit (8000 == 1000 0000 0000 0000)
            const long POLY = 0x1021; // X16 + X12 + X5 + 1

            long result = 0;
            for (int index = 0; index < text.Length; index++)
            {
                int nextChar = text[index];
                for (int bitno = MAX8BIT; bitno >= 0; bitno--)
                {
                    // == binds tighter than ^, so this is a bool XOR: mix is true when the
                    // outgoing top bit differs from the incoming data bit.
                    bool mix = (result & MASK16BIT) == MASK16BIT ^
                        ((nextChar & (1 << bitno)) != 0);
                    // Subtraction binds tighter than &, so the mask is 0x7FFF and result stays
                    // within 16 bits. Trace for "A" (0x41): bit 6 sets result to 0x1021, three
                    // shifts give 0x8108, bit 2 carries out to 0x0210 ^ 0x1021 = 0x1231, then
                    // 0x2462, and bit 0 gives 0x48C4 ^ 0x1021 = 0x58E5.
                    result = (result & MASK16BIT - 1) << 1;
                    if (mix)
                        result ^= POLY;
                }
            }

            return (uint)result;
        }

        #endregion


        /// <summary>
        /// X4 gives four uppercase digits, zero-padded (0xABC becomes "0ABC"), so the result is
        /// always 19 characters; the last group is the CRC of the first fourteen and lets a reader
        /// check them.
        /// </summary>
        internal static string StrMakeMachineHash(string strMACAddress, string strHardDriveID, string strMachineName)
        {
            var strHash = String.Format("{0:X4}-{1:X4}-{2:X4}", CRC16(strMACAddress),
                                           CRC16(strHardDriveID), CRC16(strMachineName));
            return String.Format("{0}-{1:X4}", strHash, CRC16(strHash));
        }

        // Scrambles the values coming in, ostensibly so that the hash will differ in different instances - but not if the hash
        // was generated by this instance.
        internal static string StrMakeMachineHashWithLocalXor(string strMACAddress, string strHardDriveID, string strMachineName)
        {
            // Each CRC of an input value is XORed with the CRC of this machine's own value unless
            // the two are equal. Input taken from this machine therefore reproduces
            // GetMachineHash's string exactly, while other input shifts: 0x58E5 against a local
            // 0x1234 becomes 0x4AD1.
            uint crc16Mac = CRC16(strMACAddress);
            uint crc16BlankMac = CRC16(GetMACAddress());
            uint crc16HardDriveId = CRC16(strHardDriveID);
            uint crc16BlankHarDriveId = CRC16(GetHardDriveID());
            uint crc16MachineName = CRC16(strMachineName);
            uint crc16BlankMachineName = CRC16(Environment.MachineName);

            // Skipping equal values keeps a matching group intact instead of turning it into 0000.
            if (crc16Mac != crc16BlankMac)
                crc16Mac ^= crc16BlankMac;
            if (crc16HardDriveId != crc16BlankHarDriveId)
                crc16HardDriveId ^= crc16BlankHarDriveId;
            if (crc16MachineName != crc16BlankMachineName)
                crc16MachineName ^= crc16BlankMachineName;

            var strHash =
                String.Format("{0:X4}-{1:X4}-{2:X4}", crc16Mac, crc16HardDriveId, crc16MachineName);

            return String.Format("{0}-{1:X4}", strHash, CRC16(strHash));
        }

        /// <summary>
        /// GetMACAddress and GetHardDriveID fall back to fixed strings, so a hash is still produced
        /// on a machine without a network card or a readable fixed drive.
        /// </summary>
        internal static string GetMachineHash()
        {
            return StrMakeMachineHash(GetMACAddress(), GetHardDriveID(),
                                                   Environment.MachineName);
        }

        /// <summary>
        /// Only a major version of exactly 6 counts; systems reporting 5.x or 10.x return false,
        /// and TurnOffFileVirtualizationForFileTypes then returns without changes.
        /// </summary>
        internal static bool ComputerRunningVista()
        {
            return Environment.OSVersion.Version.Major == 6;
        }

        internal static void TurnOffFileVirtualizationForFileTypes(string[] rgstrFileTypes)
        {
            if(!ComputerRunningVista())
                return;
            // Opened writable; if the key does not exist, the method does nothing.
            var key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\luafv\Parameters", true);

            if (key != null)
            {
                // we need to go in and grab the current excluded extensions
                Object objExcludedExtensions = key.GetValue("ExcludedExtensionsAdd");

                // are there already excluding extensions
                string[] rgstrCurrentExcludedExtensions;
                if (objExcludedExtensions == null)
                {
                    // With no existing value the given list is written as is, duplicates included.
                    rgstrCurrentExcludedExtensions = rgstrFileTypes;
                }
                else
                {
                    if (objExcludedExtensions is String[])
                    {
                        bool fFoundNew = false;
                        var lstrExtensions = new List<string>((string[])objExcludedExtensions);
                        foreach (var strNewExtension in rgstrFileTypes)
                        {
                            // Exact, case-sensitive match against the growing list, so a repeated
                            // input is added once: existing {".dat"} plus {".dat", ".lic"} gives
                            // {".dat", ".lic"}.
                            if (lstrExtensions.Find(strToMatch => strToMatch == strNewExtension) == null)
                            {
                                lstrExtensions.Add(strNewExtension);
                                fFoundNew = true;
                            }
                        }
                        // When every requested extension is already present, the registry value is
                        // left unwritten.
                        if (!fFoundNew)
                            return;
                        else
                            rgstrCurrentExcludedExtensions = lstrExtensions.ToArray();
                    }
                    else
                    {
                        // A value of another registry type is replaced by just the given list, and
                        // its old content is lost.
                        rgstrCurrentExcludedExtensions = rgstrFileTypes;
                    }
                }

                key.SetValue("ExcludedExtensionsAdd", rgstrCurrentExcludedExtensions,
                             RegistryValueKind.MultiString);
                key.Close();
            }
        }

        /// <summary>
        /// Picks the first interface, in enumeration order, whose type is not PPP, loopback or
        /// SLIP, and returns PhysicalAddress.ToString, hex digits with no separators. "NO CARD" is
        /// returned when no network is available or every interface is filtered out, so the result
        /// depends on adapter order.
        /// </summary>
        private static string GetMACAddress()
        {
            // No connection is a special case
            if (!NetworkInterface.GetIsNetworkAvailable())
                return "NO CARD";

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var nic in nics)
            {
                // ignore PPP, Loopback and SLIP interfaces
                switch (nic.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ppp:
                    case NetworkInterfaceType.Loopback:
                    case NetworkInterfaceType.Slip:
                        continue;
                    default:
                        return nic.GetPhysicalAddress().ToString();
                }

            }

            // no suitable network interface found
            return "NO CARD";
        }

        // Return the string of hex chars for the harddrive serial number.
        private static string GetHardDriveID()
        {
            // Returns the serial of the first fixed drive for which GetVolumeInformation succeeds,
            // in lowercase hex without padding: 0x1A2B3C4D gives "1a2b3c4d" and 0xABC gives "abc".
            // The constant below is returned when no drive qualifies or IOException or
            // UnauthorizedAccessException is thrown; other exceptions propagate.
            try
            {
                var dis = DriveInfo.GetDrives();
                foreach (var driveInfo in dis)
                {
                    if(driveInfo.DriveType == DriveType.Fixed)
                    {
                        // Only the serial number is requested; every other buffer is passed as
                        // null with size 0.
                        UInt32 id = 0;
                        if (GetVolumeInformation(driveInfo.Name, IntPtr.Zero, 0,
                                                 ref id, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0))
                        {
                            return String.Format("{0:x}", id);
                        }
                    }
                }

            }// Can catch security here because we don't really care - it just means we can't get the HDD info from the system.
            catch (IOException)
            {
                // really don't care, just means we can't determine the name from the current machine 
                // - substitute the hash with a fixed identifier
            }
            catch (UnauthorizedAccessException)
            {
                // really don't care, just means we can't determine the name from the current machine 
                // - substitute the hash with a fixed identifier
            }
            return "12345678";
        }
        #region Set File/Registry permissions
        internal static void SetDirectoryPermissions(string strDir)
        {
            SetPermissionsInternal(strDir, SE_OBJECT_TYPE.SE_FILE_OBJECT);
        }
        internal static void SetRegistryPermissions(string key)
        {
            SetPermissionsInternal(key, SE_OBJECT_TYPE.SE_REGISTRY_KEY);
        }

        /// <summary>
        /// Runs in order: allocate the world SID, wrap it in one EXPLICIT_ACCESS entry, build a new
        /// ACL from that entry, then write it as the object's DACL. Each failing step throws
        /// ActivationException, and the finally block frees whatever had been allocated up to that
        /// point.
        /// </summary>
        private static void SetPermissionsInternal(string strObj, SE_OBJECT_TYPE seot)
        {
            //ok, allocate a world sid as it's easiest
            IntPtr pEveryoneSID = IntPtr.Zero;
            IntPtr pNewAcl = IntPtr.Zero;
            try
            {
                // Six-byte world authority with one sub-authority, SECURITY_WORLD_RID; the count
                // of 1 makes the other seven arguments ignored.
                SID_IDENTIFIER_AUTHORITY sidIdAuthW = new SID_IDENTIFIER_AUTHORITY(new byte[] { 0, 0, 0, 0, 0, 1 });
                bool bSuccess = AllocateAndInitializeSid(ref sidIdAuthW,
                                                         1, SECURITY_WORLD_RID, 0, 0, 0, 0, 0, 0, 0,
                                                         out pEveryoneSID);
                if (!bSuccess)
                {
                    throw new ActivationException("Couldn't allocate world sid");
                }

                //init the trustee structure...
                TRUSTEE netUsers;
                netUsers.pMultipleTrustee = IntPtr.Zero;
                netUsers.MultipleTrusteeOperation = MULTIPLE_TRUSTEE_OPERATION.NO_MULTIPLE_TRUSTEE;
                netUsers.TrusteeForm = TRUSTEE_FORM.TRUSTEE_IS_SID;
                netUsers.TrusteeType = TRUSTEE_TYPE.TRUSTEE_IS_WELL_KNOWN_GROUP;
                netUsers.ptstrName = pEveryoneSID;

                //init the explicit access structure...
                EXPLICIT_ACCESS ea;
                ea.grfAccessPermissions = SPECIFIC_RIGHTS_ALL | STANDARD_RIGHTS_ALL;
                ea.grfAccessMode = ACCESS_MODE.SET_ACCESS; //less dumb than grant			
                ea.grfInheritance = SUB_CONTAINERS_AND_OBJECTS_INHERIT;
                // The old ACL is passed as IntPtr.Zero, so the new ACL holds only this entry (mask
                // 0x1FFFFF, inheritance 0x3), and the DACL written below replaces the explicit
                // entries the object had.
                ea.Trustee = netUsers;

                //... get the new ACL...
                if (SetEntriesInAcl(1, ref ea, IntPtr.Zero, out pNewAcl) != 0)
                {
                    throw new ActivationException("Could not set entries in ACL");
                }

                //... and set it!
                if (0 != SetNamedSecurityInfo(strObj, seot, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION, IntPtr.Zero, IntPtr.Zero, pNewAcl, IntPtr.Zero))
                {
                    throw new ActivationException("Could not set security info");
                }
            }
            finally
            {
                if (pEveryoneSID != IntPtr.Zero)
                {
                    try
                    {
                        // Exceptions while freeing are swallowed so that pNewAcl is still released
                        // below.
                        FreeSid(pEveryoneSID);
                    }
                    catch
                    {
                        // Always want to free the pointer, as long as it doesn't raise an exception while doing so..but
                        // if it does we can't do much about it.
                    }
                }
                // The ACL is only released here, after SetNamedSecurityInfo has applied it or a
                // step has thrown.
                if (pNewAcl != IntPtr.Zero)
                {
                    try
                    {
                        Marshal.FreeHGlobal(pNewAcl);
                    }
                    catch
                    {
                        // Ditto above comment.
                    }
                }
            }
        }
        #endregion
    }
}
