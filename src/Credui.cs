/*
 * P/Invoke wrappers for the Windows credential prompt in credui.dll (CredUIPromptForCredentials,
 * CredUIParseUserName, CredUIConfirmCredentials), used when a proxy asks for credentials. Flag,
 * return code and buffer length values are the ones wincred.h and winerror.h define.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZalriLio.Licensing.Client
{
    internal static class Credui
    {
        #region Consts
        // CREDUI_MAX_USERNAME_LENGTH (CRED_MAX_USERNAME_LENGTH, 256 + 1 + 256)
        private const int MAX_USERNAME_LENGTH = 513;
        // CREDUI_MAX_PASSWORD_LENGTH (CRED_MAX_CREDENTIAL_BLOB_SIZE / 2)
        private const int MAX_PASSWORD_LENGTH = 1280;
        // CREDUI_MAX_DOMAIN_TARGET_LENGTH (CRED_MAX_DOMAIN_TARGET_NAME_LENGTH, 256 + 1 + 80)
        private const int MAX_DOMAIN_TARGET_LENGTH = 337;
        #endregion

        /// <summary>
        /// CREDUI_INFO: the prompt's parent window, message and caption.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class Info
        {
            // cbSize and hbmBanner are only read by credui.dll.
#pragma warning disable 0414
            private int cbSize = Marshal.SizeOf(typeof(Info));
#pragma warning restore 0414
            internal IntPtr hwndParent;
            internal string pszMessageText;
            internal string pszCaptionText;
#pragma warning disable 0414
            private IntPtr hbmBanner = IntPtr.Zero;
#pragma warning restore 0414
        }

        /// <summary>
        /// CREDUI_FLAGS_* values for PromptForCredentials.
        /// </summary>
        [Flags]
        internal enum Flags
        {
            SHOW_SAVE_CHECK_BOX = 0x40,
            ALWAYS_SHOW_UI = 0x80,
            EXPECT_CONFIRMATION = 0x20000,
            GENERIC_CREDENTIALS = 0x40000
        }

        /// <summary>
        /// The Windows error codes the three calls return.
        /// </summary>
        internal enum ReturnCodes
        {
            NO_ERROR = 0,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_INSUFFICIENT_BUFFER = 122,
            ERROR_INVALID_FLAGS = 1004,
            ERROR_NOT_FOUND = 1168,
            ERROR_CANCELLED = 1223,
            ERROR_NO_SUCH_LOGON_SESSION = 1312,
            ERROR_INVALID_ACCOUNT_NAME = 1315
        }

        #region DllImports
        [DllImport("credui.dll", EntryPoint = "CredUIPromptForCredentialsW", CharSet = CharSet.Unicode)]
        private static extern ReturnCodes CredUIPromptForCredentials(Info pUiInfo, string pszTargetName,
            IntPtr pContext, int dwAuthError,
            StringBuilder pszUserName, int ulUserNameBufferSize,
            StringBuilder pszPassword, int ulPasswordBufferSize,
            [MarshalAs(UnmanagedType.Bool)] ref bool pfSave, Flags dwFlags);

        [DllImport("credui.dll", EntryPoint = "CredUIParseUserNameW", CharSet = CharSet.Unicode)]
        private static extern ReturnCodes CredUIParseUserName(string pszUserName,
            StringBuilder pszUser, int ulUserBufferSize,
            StringBuilder pszDomain, int ulDomainBufferSize);

        [DllImport("credui.dll", EntryPoint = "CredUIConfirmCredentialsW", CharSet = CharSet.Unicode)]
        private static extern ReturnCodes CredUIConfirmCredentials(string pszTargetName,
            [MarshalAs(UnmanagedType.Bool)] bool bConfirm);
        #endregion

        /// <summary>
        /// Shows the credential prompt for target. user and password fill the prompt and receive
        /// what was entered; save the Save check box. reserved is the API's reserved context and
        /// must be 0.
        /// </summary>
        internal static ReturnCodes PromptForCredentials(Info info, string target, int reserved,
            ref string user, ref string password, ref bool save, Flags flags)
        {
            StringBuilder sbUser = new StringBuilder(user, MAX_USERNAME_LENGTH + 1);
            StringBuilder sbPassword = new StringBuilder(password, MAX_PASSWORD_LENGTH + 1);

            ReturnCodes result = CredUIPromptForCredentials(info, target, new IntPtr(reserved), 0,
                sbUser, MAX_USERNAME_LENGTH + 1, sbPassword, MAX_PASSWORD_LENGTH + 1, ref save, flags);

            if (result == ReturnCodes.NO_ERROR)
            {
                user = sbUser.ToString();
                password = sbPassword.ToString();
            }
            return result;
        }

        /// <summary>
        /// Splits an account name as entered in the prompt ("DOMAIN\user", "user@domain") into
        /// user and domain.
        /// </summary>
        internal static ReturnCodes ParseUserName(string account, out string user, out string domain)
        {
            StringBuilder sbUser = new StringBuilder(MAX_USERNAME_LENGTH + 1);
            StringBuilder sbDomain = new StringBuilder(MAX_DOMAIN_TARGET_LENGTH + 1);

            ReturnCodes result = CredUIParseUserName(account, sbUser, MAX_USERNAME_LENGTH + 1,
                sbDomain, MAX_DOMAIN_TARGET_LENGTH + 1);

            user = sbUser.ToString();
            domain = sbDomain.ToString();
            return result;
        }

        /// <summary>
        /// Tells Windows whether the credentials last prompted for target (with
        /// EXPECT_CONFIRMATION) worked, so it saves or discards them.
        /// </summary>
        internal static ReturnCodes ConfirmCredentials(string target, bool confirm)
        {
            return CredUIConfirmCredentials(target, confirm);
        }
    }
}
