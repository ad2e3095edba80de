/*
 * Registry access on the machine that runs a SQL Server, for the REMOTE_MACHINE and REMOTE_INSTANCE
 * licence modes. Every call goes through the caller's SqlConnection to that server's registry
 * procedures (xp_regread, xp_regwrite, xp_regenumkeys, xp_regenumvalues, xp_regdeletevalue), so
 * the login needs the rights those procedures ask for (sysadmin). The three RegRoot roots are the
 * same keys the local code uses, laid out as on the local side: HKLM\SOFTWARE, or
 * HKLM\SOFTWARE\Wow6432Node when the server machine is 64-bit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ZalriLio.Licensing.Client.ServerComms;

namespace ZalriLio.Licensing.Client
{
    internal static class RemoteUtils
    {
        #region Consts
        private const string ROOT_KEY = "HKEY_LOCAL_MACHINE";

        // Where Windows keeps the machine-wide PROCESSOR_ARCHITECTURE variable.
        private const string ENVIRONMENT_KEY = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
        private const string PROCESSOR_ARCHITECTURE = "PROCESSOR_ARCHITECTURE";

        // Instance name used when the server reports none, as the callers do for a data source
        // without an instance part.
        private const string DEFAULT_INSTANCE = "DEFAULT";

        // Temporary value written (and deleted again) by CreateKey, since xp_regwrite creates keys
        // only as a side effect of writing a value.
        private const string CREATE_KEY_VALUE_NAME = "CreateKey";

        private const string SQL_REGREAD_VALUE = "EXEC master.dbo.xp_regread @rootkey, @key, @value_name";
        private const string SQL_REGREAD_KEY = "EXEC master.dbo.xp_regread @rootkey, @key";
        private const string SQL_REGWRITE = "EXEC master.dbo.xp_regwrite @rootkey, @key, @value_name, @type, @value";
        private const string SQL_REGDELETEVALUE = "EXEC master.dbo.xp_regdeletevalue @rootkey, @key, @value_name";
        private const string SQL_REGENUMKEYS = "EXEC master.dbo.xp_regenumkeys @rootkey, @key";
        private const string SQL_REGENUMVALUES = "EXEC master.dbo.xp_regenumvalues @rootkey, @key";
        private const string SQL_CREATEKEY =
            "EXEC master.dbo.xp_regwrite @rootkey, @key, @value_name, N'REG_SZ', N'';\r\n" +
            "EXEC master.dbo.xp_regdeletevalue @rootkey, @key, @value_name";
        private const string SQL_SERVER_NAMES =
            "SELECT CONVERT(nvarchar(128), SERVERPROPERTY('MachineName')),\r\n" +
            "       CONVERT(nvarchar(128), SERVERPROPERTY('ComputerNamePhysicalNetBIOS')),\r\n" +
            "       CONVERT(nvarchar(128), SERVERPROPERTY('InstanceName'))";
        #endregion

        /// <summary>
        /// Throws if there is no connection, and opens it if it is closed.
        /// </summary>
        internal static void CheckRemoteState(SqlConnection connection)
        {
            if (connection == null)
            {
                throw new ActivationException("A remote licence needs a valid SQL connection");
            }
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
        }

        #region Values
        /// <summary>
        /// Reads a string value; null when the value is absent.
        /// </summary>
        internal static string ReadStringFromReg(SqlConnection connection, RegRoot root, string key, string valueName)
        {
            return ObjReadValue(connection, ROOT_KEY, StrKeyPath(connection, root, key), valueName) as string;
        }

        /// <summary>
        /// Reads a binary value; null when the value is absent.
        /// </summary>
        internal static byte[] ReadByteFromReg(SqlConnection connection, RegRoot root, string key, string valueName)
        {
            return ObjReadValue(connection, ROOT_KEY, StrKeyPath(connection, root, key), valueName) as byte[];
        }

        /// <summary>
        /// Writes a REG_SZ value, creating the key if needed.
        /// </summary>
        internal static void WriteStringToReg(SqlConnection connection, RegRoot root, string key, string valueName, string value)
        {
            WriteValue(connection, root, key, valueName, "REG_SZ", SqlDbType.NVarChar, value);
        }

        /// <summary>
        /// Writes a REG_BINARY value, creating the key if needed.
        /// </summary>
        internal static void WriteByteToReg(SqlConnection connection, RegRoot root, string key, string valueName, byte[] value)
        {
            WriteValue(connection, root, key, valueName, "REG_BINARY", SqlDbType.VarBinary, value);
        }

        internal static void DeleteValueFromReg(SqlConnection connection, RegRoot root, string key, string valueName)
        {
            using (SqlCommand cmd = CmdCreate(connection, SQL_REGDELETEVALUE, StrKeyPath(connection, root, key)))
            {
                cmd.Parameters.Add("@value_name", SqlDbType.NVarChar).Value = valueName;
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region Keys
        /// <summary>
        /// The names of the key's subkeys.
        /// </summary>
        internal static ICollection<string> EnumKeysFromReg(SqlConnection connection, RegRoot root, string key)
        {
            return IColReadNames(connection, SQL_REGENUMKEYS, StrKeyPath(connection, root, key));
        }

        /// <summary>
        /// The names of the key's values.
        /// </summary>
        internal static ICollection<string> EnumValuesFromReg(SqlConnection connection, RegRoot root, string key)
        {
            return IColReadNames(connection, SQL_REGENUMVALUES, StrKeyPath(connection, root, key));
        }

        internal static bool CheckKeyExists(SqlConnection connection, RegRoot root, string key)
        {
            // Without a value name xp_regread returns one row, one column ("Key Exist"): 1 or 0.
            using (SqlCommand cmd = CmdCreate(connection, SQL_REGREAD_KEY, StrKeyPath(connection, root, key)))
            {
                object objExists = cmd.ExecuteScalar();
                return objExists != null && objExists != DBNull.Value && Convert.ToInt32(objExists) != 0;
            }
        }

        /// <summary>
        /// Creates the key and any missing parents, leaving no values behind.
        /// </summary>
        internal static void CreateKey(SqlConnection connection, RegRoot root, string key)
        {
            using (SqlCommand cmd = CmdCreate(connection, SQL_CREATEKEY, StrKeyPath(connection, root, key)))
            {
                cmd.Parameters.Add("@value_name", SqlDbType.NVarChar).Value = CREATE_KEY_VALUE_NAME;
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region Machine hashes
        /// <summary>
        /// The hash that licences of the server's machine are bound to. Built like the local
        /// machine hash, from names the server reports about its machine and the machine name the
        /// caller connects to.
        /// </summary>
        internal static string GetMachineHash(SqlConnection connection, string machineName)
        {
            string strMachineName, strPhysicalName, strInstanceName;
            GetServerNames(connection, out strMachineName, out strPhysicalName, out strInstanceName);

            return Utils.StrMakeMachineHash(strPhysicalName, strMachineName, machineName);
        }

        /// <summary>
        /// The hash that licences of one SQL Server instance are bound to: the machine hash's
        /// names, each qualified by the instance name.
        /// </summary>
        internal static string GetInstanceHash(SqlConnection connection, string machineName, string instanceName)
        {
            string strMachineName, strPhysicalName, strInstanceName;
            GetServerNames(connection, out strMachineName, out strPhysicalName, out strInstanceName);

            return Utils.StrMakeMachineHash(strPhysicalName + @"\" + strInstanceName,
                                            strMachineName + @"\" + strInstanceName,
                                            machineName + @"\" + instanceName);
        }

        // The server's machine name (the virtual name on a cluster), the physical computer it runs
        // on (the machine name again where the server does not report it) and its instance name
        // (DEFAULT for a default instance), all upper case.
        private static void GetServerNames(SqlConnection connection, out string strMachineName, out string strPhysicalName, out string strInstanceName)
        {
            using (SqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = SQL_SERVER_NAMES;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    strMachineName = reader.GetString(0).ToUpperInvariant();
                    strPhysicalName = reader.IsDBNull(1) ? strMachineName : reader.GetString(1).ToUpperInvariant();
                    strInstanceName = reader.IsDBNull(2) ? DEFAULT_INSTANCE : reader.GetString(2).ToUpperInvariant();
                }
            }
        }
        #endregion

        #region Helpers
        // The full path under HKEY_LOCAL_MACHINE of a key below one of the roots. The roots are the
        // local ones: Licensing.BASE_KEY and Licensing.HIDDEN_BASE_KEY under SOFTWARE, and the
        // CLSID key of the machine's classes (what HKEY_CLASSES_ROOT shows) for GUID_ROOT. As in
        // ServerComms.Utils, SOFTWARE\Wow6432Node takes the place of SOFTWARE on a 64-bit machine.
        // The key may be empty or start with a backslash (RemoteRegAccessor builds it that way).
        private static string StrKeyPath(SqlConnection connection, RegRoot root, string key)
        {
            string strSoftware = FIs64BitServer(connection) ? @"SOFTWARE\Wow6432Node" : "SOFTWARE";
            string strRoot;
            switch (root)
            {
                case RegRoot.ZALRILIO_ROOT:
                    strRoot = strSoftware + @"\" + Licensing.BASE_KEY;
                    break;
                case RegRoot.THINGUMMY_ROOT:
                    strRoot = strSoftware + @"\" + Licensing.HIDDEN_BASE_KEY;
                    break;
                case RegRoot.GUID_ROOT:
                    strRoot = strSoftware + @"\Classes\CLSID";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("root");
            }

            string strSubKey = key == null ? "" : key.TrimStart('\\');
            return strSubKey.Length == 0 ? strRoot : strRoot + @"\" + strSubKey;
        }

        // Reads the server machine's PROCESSOR_ARCHITECTURE and tests it the way the local code
        // tests its own.
        private static bool FIs64BitServer(SqlConnection connection)
        {
            string strArchitecture = ObjReadValue(connection, ROOT_KEY, ENVIRONMENT_KEY, PROCESSOR_ARCHITECTURE) as string;
            return Utils.FIs64BitEnvironmentVariable(strArchitecture ?? "");
        }

        private static SqlCommand CmdCreate(SqlConnection connection, string strSql, string strKeyPath)
        {
            return CmdCreate(connection, strSql, ROOT_KEY, strKeyPath);
        }

        private static SqlCommand CmdCreate(SqlConnection connection, string strSql, string strRootKey, string strKeyPath)
        {
            SqlCommand cmd = connection.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = strSql;
            cmd.Parameters.Add("@rootkey", SqlDbType.NVarChar).Value = strRootKey;
            cmd.Parameters.Add("@key", SqlDbType.NVarChar).Value = strKeyPath;
            return cmd;
        }

        // xp_regread with a value name returns one row (Value, Data); an absent value gives no row
        // or a null Data.
        private static object ObjReadValue(SqlConnection connection, string strRootKey, string strKeyPath, string strValueName)
        {
            using (SqlCommand cmd = CmdCreate(connection, SQL_REGREAD_VALUE, strRootKey, strKeyPath))
            {
                cmd.Parameters.Add("@value_name", SqlDbType.NVarChar).Value = strValueName;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read() && !reader.IsDBNull(1))
                    {
                        return reader.GetValue(1);
                    }
                }
            }
            return null;
        }

        private static void WriteValue(SqlConnection connection, RegRoot root, string key, string valueName, string strType, SqlDbType dbtValue, object value)
        {
            using (SqlCommand cmd = CmdCreate(connection, SQL_REGWRITE, StrKeyPath(connection, root, key)))
            {
                cmd.Parameters.Add("@value_name", SqlDbType.NVarChar).Value = valueName;
                cmd.Parameters.Add("@type", SqlDbType.NVarChar).Value = strType;
                cmd.Parameters.Add("@value", dbtValue).Value = value ?? DBNull.Value;
                cmd.ExecuteNonQuery();
            }
        }

        // The first column of every row of every result set, each name once. xp_regenumvalues
        // gives a multi-string value one row per string, all under the same name.
        private static ICollection<string> IColReadNames(SqlConnection connection, string strSql, string strKeyPath)
        {
            List<string> lstNames = new List<string>();
            using (SqlCommand cmd = CmdCreate(connection, strSql, strKeyPath))
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    do
                    {
                        while (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                                continue;
                            string strName = Convert.ToString(reader.GetValue(0));
                            if (!lstNames.Contains(strName))
                                lstNames.Add(strName);
                        }
                    } while (reader.NextResult());
                }
            }
            return lstNames;
        }
        #endregion
    }
}
