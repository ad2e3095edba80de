/*
 * Continues the partial ClientResources with more message and name lookups. These getters share
 * the ResourceManager and resourceCulture declared with the rest of the class, and each reads the
 * entry keyed by its own name every time it is called.
 */
using System.Resources;

namespace ZalriLio.Licensing.Client
{
    internal partial class ClientResources
    {
		/// <summary>
		/// Both partial files compile into one class, so a property name used in either file cannot
		/// be declared again here.
		/// </summary>
		internal static string MessageNoSerialNumber
		{
			get
			{
				return ResourceManager.GetString("MessageNoSerialNumber", resourceCulture);
			}
		}

		internal static string MessageEnterSerialNumber
		{
			get
			{
				return ResourceManager.GetString("MessageEnterSerialNumber", resourceCulture);
			}
		}

		internal static string MessageEnterSerialNumberLink
		{
			get
			{
				return ResourceManager.GetString("MessageEnterSerialNumberLink", resourceCulture);
			}
		}

		internal static string MessageEnterSerialNumberProductSelector
		{
			get
			{
				return ResourceManager.GetString("MessageEnterSerialNumberProductSelector", resourceCulture);
			}
		}

		/// <summary>
		/// The four deactivation entries, two texts and two captions, are separate keys, and each
		/// falls back on its own when a culture lacks it.
		/// </summary>
		internal static string LicenceDeactivationSucceeded
		{
			get
			{
				return ResourceManager.GetString("LicenceDeactivationSucceeded", resourceCulture);
			}
		}

		internal static string LicenceDeactivationSucceededCaption
		{
			get
			{
				return ResourceManager.GetString("LicenceDeactivationSucceededCaption", resourceCulture);
			}
		}

		internal static string LicenceDeactivationFailed
		{
			get
			{
				return ResourceManager.GetString("LicenceDeactivationFailed", resourceCulture);
			}
		}

		internal static string LicenceDeactivationFailedCaption
		{
			get
			{
				return ResourceManager.GetString("LicenceDeactivationFailedCaption", resourceCulture);
			}
		}

		internal static string TrialLeftCaption
		{
			get
			{
				return ResourceManager.GetString("TrialLeftCaption", resourceCulture);
			}
		}

		internal static string TrialLeftMsg
		{
			get
			{
				return ResourceManager.GetString("TrialLeftMsg", resourceCulture);
			}
		}

		/// <summary>
		/// Distinct from MessageActivateActivationRefused in the other part of the class, because
		/// the 2 is part of the key.
		/// </summary>
		internal static string MessageActivateActivationRefused2
		{
			get
			{
				return ResourceManager.GetString("MessageActivateActivationRefused2", resourceCulture);
			}
		}

		internal static string SqlDoc
		{
			get
			{
				return ResourceManager.GetString("SqlDoc", resourceCulture);
			}
		}

		internal static string SqlDependencyTracker
		{
			get
			{
				return ResourceManager.GetString("SqlDependencyTracker", resourceCulture);
			}
		}

		internal static string SqlComparisonSDK
		{
			get
			{
				return ResourceManager.GetString("SqlComparisonSDK", resourceCulture);
			}
		}

		/// <summary>
		/// The ID entries come back as strings like every other entry, so a caller needing another
		/// type must convert the text itself.
		/// </summary>
		internal static string SqlDocID
		{
			get
			{
				return ResourceManager.GetString("SqlDocID", resourceCulture);
			}
		}

		internal static string SqlDependencyTrackerID
		{
			get
			{
				return ResourceManager.GetString("SqlDependencyTrackerID", resourceCulture);
			}
		}

		internal static string SqlToolkitID
		{
			get
			{
				return ResourceManager.GetString("SqlToolkitID", resourceCulture);
			}
		}

		/// <summary>
		/// Like the rest, this getter holds no state: reading it twice does two lookups, which may
		/// give different texts if resourceCulture changed between them.
		/// </summary>
		internal static string UnexpectedResponseMessage
		{
			get
			{
				return ResourceManager.GetString("UnexpectedResponseMessage", resourceCulture);
			}
		}

		internal static string MessageActivationLastResortNeedCall
		{
			get
			{
				return ResourceManager.GetString("MessageActivationLastResortNeedCall", resourceCulture);
			}
		}

		internal static string MessageActivateActivationServerDown
		{
			get
			{
				return ResourceManager.GetString("MessageActivateActivationServerDown", resourceCulture);
			}
		}

		internal static string NoInternetCall
		{
			get
			{
				return ResourceManager.GetString("NoInternetCall", resourceCulture);
			}
		}

		internal static string CheckInternetConnected
		{
			get
			{
				return ResourceManager.GetString("CheckInternetConnected", resourceCulture);
			}
		}

		internal static string MessageActivateActivationServerUnknown
		{
			get
			{
				return ResourceManager.GetString("MessageActivateActivationServerUnknown", resourceCulture);
			}
		}

		/// <summary>
		/// A key absent from every culture, including the neutral resources, yields null here
		/// rather than an error.
		/// </summary>
		internal static string IndividualProducts
		{
			get
			{
				return ResourceManager.GetString("IndividualProducts", resourceCulture);
			}
		}
    }
}
