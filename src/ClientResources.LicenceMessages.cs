/*
 * Exposes localized message texts as static read-only properties. Every getter asks the shared
 * ResourceManager for the entry whose key is the property's own name, in resourceCulture, on each
 * read with no caching. ResourceManager falls back from a specific culture to its parent and then
 * to the neutral resources, and returns null when no level holds the key.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace ZalriLio.Licensing.Client
{
    /// <summary>   
    ///   A strongly-typed resource class, for looking up localized strings, etc.  
    ///   You will probably not be calling these from the code you are writing to 
	///	  interface to a client product.
    /// </summary>   
    internal partial class ClientResources
    {
		/// <summary>
		/// The key string, not the property name, decides the lookup. ResourceManager is
		/// case-sensitive by default, so a key spelt "invalidSerialNumber" would come back null.
		/// </summary>
		internal static string InvalidSerialNumber
        {
            get
            {
				// When resourceCulture is null, ResourceManager uses the current thread's UI
				// culture, so the language can change between two reads of the same property.
				return ResourceManager.GetString("InvalidSerialNumber", resourceCulture);
            }
        }

		/// <summary>
		/// Paired with InvalidSerialNumber by name only. Each is looked up on its own, so one may
		/// come from a translation while the other falls back to the neutral text.
		/// </summary>
		internal static string InvalidSerialNumberMsg
		{
			get
			{
				return ResourceManager.GetString("InvalidSerialNumberMsg", resourceCulture);
			}
		}

		internal static string LicenceActivationCaption
		{
			get
			{
				return ResourceManager.GetString("LicenceActivationCaption", resourceCulture);
			}
		}

		/// <summary>
		/// Callers get null rather than an exception when the entry is absent. String concatenation
		/// turns that null into nothing, so a missing entry shows up as missing text.
		/// </summary>
		internal static string NoNetworkMsg
		{
			get
			{
				return ResourceManager.GetString("NoNetworkMsg", resourceCulture);
			}
		}

		/// <summary>
		/// There is no setter, so callers cannot override an entry; a different text needs a change
		/// in the resource file or in a satellite for that culture.
		/// </summary>
		internal static string Licenced
		{
			get
			{
				return ResourceManager.GetString("Licenced", resourceCulture);
			}
		}

		internal static string EvaluationDaysRemaining
		{
			get
			{
				return ResourceManager.GetString("EvaluationDaysRemaining", resourceCulture);
			}
		}

		internal static string RemainingActivations
		{
			get
			{
				return ResourceManager.GetString("RemainingActivations", resourceCulture);
			}
		}

		internal static string OfflineOnly
		{
			get
			{
				return ResourceManager.GetString("OfflineOnly", resourceCulture);
			}
		}

		internal static string Unlimited
		{
			get
			{
				return ResourceManager.GetString("Unlimited", resourceCulture);
			}
		}

		internal static string ValidNoInternet
		{
			get
			{
				return ResourceManager.GetString("ValidNoInternet", resourceCulture);
			}
		}

		internal static string ConnectToInternetMsg
		{
			get
			{
				return ResourceManager.GetString("ConnectToInternetMsg", resourceCulture);
			}
		}

		internal static string UnableToConnect
		{
			get
			{
				return ResourceManager.GetString("UnableToConnect", resourceCulture);
			}
		}

		internal static string EvaluationExpired
		{
			get
			{
				return ResourceManager.GetString("EvaluationExpired", resourceCulture);
			}
		}

		internal static string NoValidLicence
		{
			get
			{
				return ResourceManager.GetString("NoValidLicence", resourceCulture);
			}
		}

		internal static string WrongLicenceType
		{
			get
			{
				return ResourceManager.GetString("WrongLicenceType", resourceCulture);
			}
		}

		internal static string NoCommonApplicationDataDirectory
		{
			get
			{
				return ResourceManager.GetString("NoCommonApplicationDataDirectory", resourceCulture);
			}
		}

		internal static string NoCommonApplicationDataDirectoryMsg
		{
			get
			{
				return ResourceManager.GetString("NoCommonApplicationDataDirectoryMsg", resourceCulture);
			}
		}

		internal static string SerialNumberMismatch
		{
			get
			{
				return ResourceManager.GetString("SerialNumberMismatch", resourceCulture);
			}
		}

		internal static string SerialNumberMismatchMsg
		{
			get
			{
				return ResourceManager.GetString("SerialNumberMismatchMsg", resourceCulture);
			}
		}

		/// <summary>
		/// RunQuery4Weeks... and RunQueryWeek4... further down are distinct keys, so swapping one
		/// name for the other reads a different entry.
		/// </summary>
		internal static string RunQuery4WeeksFunctionalityNotAvailableCaption
		{
			get
			{
				return ResourceManager.GetString("RunQuery4WeeksFunctionalityNotAvailableCaption", resourceCulture);
			}
		}

		internal static string RunQuery4WeeksFunctionalityNotAvailableMsg
		{
			get
			{
				return ResourceManager.GetString("RunQuery4WeeksFunctionalityNotAvailableMsg", resourceCulture);
			}
		}

		internal static string SQHintsFunctionalityNotAvailableCaption
		{
			get
			{
				return ResourceManager.GetString("SQHintsFunctionalityNotAvailableCaption", resourceCulture);
			}
		}

		internal static string SQHintsFunctionalityNotAvailableMsg
		{
			get
			{
				return ResourceManager.GetString("SQHintsFunctionalityNotAvailableMsg", resourceCulture);
			}
		}

		internal static string RunQueryWeek4FunctionalityNotAvailableCaption
		{
			get
			{
				return ResourceManager.GetString("RunQueryWeek4FunctionalityNotAvailableCaption", resourceCulture);
			}
		}

		internal static string RunQueryWeek4FunctionalityNotAvailableMsg
		{
			get
			{
				return ResourceManager.GetString("RunQueryWeek4FunctionalityNotAvailableMsg", resourceCulture);
			}
		}

		internal static string RunAnalysisNoActiveConnectionCaption
		{
			get
			{
				return ResourceManager.GetString("RunAnalysisNoActiveConnectionCaption", resourceCulture);
			}
		}

		internal static string RunAnalysisNoActiveConnectionMsg
		{
			get
			{
				return ResourceManager.GetString("RunAnalysisNoActiveConnectionMsg", resourceCulture);
			}
		}

		/// <summary>
		/// Caption and Msg entries form pairs by naming only; nothing in these getters ties one to
		/// the other.
		/// </summary>
		internal static string CannotConnectToServerCaption
		{
			get
			{
				return ResourceManager.GetString("CannotConnectToServerCaption", resourceCulture);
			}
		}

		internal static string CannotConnectToServerMsgFmt
		{
			get
			{
				return ResourceManager.GetString("CannotConnectToServerMsgFmt", resourceCulture);
			}
		}

		internal static string CannotConnectToDatabaseMsg
		{
			get
			{
				return ResourceManager.GetString("CannotConnectToDatabaseMsg", resourceCulture);
			}
		}

		internal static string CannotConnectToDatabaseCaption
		{
			get
			{
				return ResourceManager.GetString("CannotConnectToDatabaseCaption", resourceCulture);
			}
		}

		internal static string DatabaseNameIsNotSetCaption
		{
			get
			{
				return ResourceManager.GetString("DatabaseNameIsNotSetCaption", resourceCulture);
			}
		}

		internal static string DatabaseNameIsNotSetMsgFmt
		{
			get
			{
				return ResourceManager.GetString("DatabaseNameIsNotSetMsgFmt", resourceCulture);
			}
		}

		internal static string DatabaseCompatibilityLevelNotSupportedCaption
		{
			get
			{
				return ResourceManager.GetString("DatabaseCompatibilityLevelNotSupportedCaption", resourceCulture);
			}
		}

		/// <summary>
		/// The XXX suffix is part of the key, so the resource entry must carry it too.
		/// </summary>
		internal static string DatabaseCompatibilityLevelNotSupportedMsgXXX
		{
			get
			{
				return ResourceManager.GetString("DatabaseCompatibilityLevelNotSupportedMsgXXX", resourceCulture);
			}
		}

		internal static string MessageActivateActivationRefused
		{
			get
			{
				return ResourceManager.GetString("MessageActivateActivationRefused", resourceCulture);
			}
		}

		internal static string MessageActivateConnectionError
		{
			get
			{
				return ResourceManager.GetString("MessageActivateConnectionError", resourceCulture);
			}
		}

		/// <summary>
		/// The numbered variants and their Link and Email companions are each separate keys, so
		/// editing one entry's text leaves the others unchanged.
		/// </summary>
		internal static string MessageActivateConnectionError2
		{
			get
			{
				return ResourceManager.GetString("MessageActivateConnectionError2", resourceCulture);
			}
		}

		internal static string MessageActivateConnectionError2Link
		{
			get
			{
				return ResourceManager.GetString("MessageActivateConnectionError2Link", resourceCulture);
			}
		}

		internal static string MessageActivateConnectionError3
		{
			get
			{
				return ResourceManager.GetString("MessageActivateConnectionError3", resourceCulture);
			}
		}

		internal static string MessageActivateConnectionError3Link
		{
			get
			{
				return ResourceManager.GetString("MessageActivateConnectionError3Link", resourceCulture);
			}
		}

		internal static string MessageActivateConnectionError4
		{
			get
			{
				return ResourceManager.GetString("MessageActivateConnectionError4", resourceCulture);
			}
		}

		/// <summary>
		/// Declared after MessageActivateConnectionError4, but declaration order has no effect on
		/// lookup.
		/// </summary>
		internal static string MessageActivateConnectionError3Email
		{
			get
			{
				return ResourceManager.GetString("MessageActivateConnectionError3Email", resourceCulture);
			}
		}

		internal static string MessageActivationSucceeded
		{
			get
			{
				return ResourceManager.GetString("MessageActivationSucceeded", resourceCulture);
			}
		}

		/// <summary>
		/// MessageActivationLastResort, its Returned form and its Link are three keys read
		/// independently, so a culture may translate some and fall back on the rest.
		/// </summary>
		internal static string MessageActivationLastResort
		{
			get
			{
				return ResourceManager.GetString("MessageActivationLastResort", resourceCulture);
			}
		}

		internal static string MessageActivationLastResortReturned
		{
			get
			{
				return ResourceManager.GetString("MessageActivationLastResortReturned", resourceCulture);
			}
		}

		internal static string MessageActivationLastResortLink
		{
			get
			{
				return ResourceManager.GetString("MessageActivationLastResortLink", resourceCulture);
			}
		}

		/// <summary>
		/// This is a different key from MessageActivationSucceeded above, so changing the text of
		/// one does not change the other.
		/// </summary>
		internal static string ActivationSucceeded
		{
			get
			{
				return ResourceManager.GetString("ActivationSucceeded", resourceCulture);
			}
		}

		internal static string MessageDeactivationError
		{
			get
			{
				// Added entries follow the same shape: a get-only static property returning
				// GetString of a key that exists in the resource file.
				return ResourceManager.GetString("MessageDeactivationError", resourceCulture);
			}
		}

    }
}
