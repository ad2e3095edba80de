using System;

namespace ZalriLio.Licensing.Client.ServerComms
{
	internal class ErrorMessages
	{
		private ErrorMessages()
		{
		}

		internal static string StrConnectionErrorMessage(string strErrorToWrap, bool fActivation)
		{
			// The same wrapping is used for both wizards; the flag only chooses which resource
			// format string receives the error text.
			return string.Format(fActivation ? ClientResources.ACTIVATION_ERROR_MESSAGE_WRAP_SYSTEM_CONNECTION_ERROR : ClientResources.DEACTIVATION_ERROR_MESSAGE_WRAP_SYSTEM_CONNECTION_ERROR, strErrorToWrap);
		}

		internal static sErrorMessage SEMGetErrorMessages(string strError, string strDialogTitle)
		{
			sErrorMessage seMsg = new sErrorMessage();
			try
			{
				ServerErrorMessagesParser objSEMParser = new ServerErrorMessagesParser();
				objSEMParser.Load(strError);

				// A missing icon or an empty title or description from the server falls back to
				// the client defaults.
				if ((seMsg.m_imgIcon = objSEMParser.ImgIcon) == null)
				{
					seMsg.m_imgIcon = ClientResources.Exclam;
				}
				seMsg.m_strDialogTitle = strDialogTitle;

				if ((seMsg.m_strTitle = objSEMParser.StrTitle) == "")
				{
					seMsg.m_strTitle = ClientResources.ERROR_DEFAULT_TITLE;
				}

				switch (objSEMParser.StrManualButton)
				{
					case "true":
						seMsg.m_fShowManualButton = true;
						break;

					case "false":
						// It's false by default, but set it explicitly here.
						seMsg.m_fShowManualButton = false;
						break;

					// Any value other than exactly "false", including null or different casing,
					// shows the manual button.
					default:
						seMsg.m_fShowManualButton = true;
						break;
				}

				if ((seMsg.m_strDescription = objSEMParser.StrRTFDescription) == "")
				{
					seMsg.m_strDescription = ClientResources.ERROR_PAGE_DEFAULT_ERROR_DESCRIPTION;
				}

				seMsg.m_strHelp = objSEMParser.StrHelpText;
			}
			catch (Exception)
			{
				// Since we weren't able to parse the xml into something useful,
				// then we have no information for the erroring server other than
				// the  message which could be an object and messy, but should still
				// be better than any other message than what was originally there!
				// We should not inform the user of the potential error as it isn't
				// definitely the server that is broken.
				seMsg.m_imgIcon = ClientResources.Exclam;
				seMsg.m_strTitle = ClientResources.ERROR_DEFAULT_TITLE;
				seMsg.m_strDialogTitle = strDialogTitle;
				seMsg.m_fShowManualButton = true;
				// If parsing fails, the raw error text is shown as the description and the manual
				// button is shown.
				seMsg.m_strDescription = strError;
				seMsg.m_strHelp = "";
			}
			return seMsg;
		}
	}
}
