/*
 * Exposes the licensing client's localised texts and images as static read-only properties over a
 * single ResourceManager bound to the ClientResources resources embedded in this assembly. The
 * manager is built on the first read of any property and then reused. Every property passes the
 * shared Culture value to its lookup, so one assignment to Culture redirects all later reads. Each
 * property fetches its value anew on every read and returns texts exactly as stored. Any
 * placeholders such as {SERIAL_NUMBER} stay in them until a wizard page's DataInserts fills them
 * in.
 */
namespace ZalriLio.Licensing.Client {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal partial class ClientResources {
        
        /// <summary>
        /// Shared by every property. It is null until ResourceManager is first read, then kept for
        /// the life of the process, since nothing here resets it.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture passed to every lookup. While it is null, ResourceManager resolves each read
        /// against the calling thread's CurrentUICulture, so different threads can get different
        /// languages; once set, all threads get this one.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ClientResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Creation is deferred, so a process that reads no resource never builds a
                // manager. There is no lock: two threads arriving together may each create one,
                // and the one assigned last is kept.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZalriLio.Licensing.Client.ClientResources", typeof(ClientResources).Assembly);
                    // Assigned only after construction returns, so if the constructor throws, the
                    // field stays null and the next read tries again.
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Every string property follows this pattern, with the key spelled the same as the
        /// property name. GetString returns null when no culture, including the neutral fallback,
        /// holds the key. A removed resource entry therefore surfaces as a null text, not an
        /// exception.
        /// </summary>
        internal static string ACTIVATION_ERROR_DEFAULT_TITLE {
            get {
                return ResourceManager.GetString("ACTIVATION_ERROR_DEFAULT_TITLE", resourceCulture);
            }
        }

        /// <summary>
        /// This activation text and its DEACTIVATION_ counterpart further down are independent
        /// entries, so a wording change in one does not reach the other.
        /// </summary>
        internal static string ACTIVATION_ERROR_MESSAGE_WRAP_SYSTEM_CONNECTION_ERROR {
            get {
                return ResourceManager.GetString("ACTIVATION_ERROR_MESSAGE_WRAP_SYSTEM_CONNECTION_ERROR", resourceCulture);
            }
        }

        /// <summary>
        /// The ACTIVATION_PAGE_ACTIVATING_ keys line up with DEACTIVATION_PAGE_DEACTIVATING_ keys
        /// of the same suffix. Each pair is stored twice, so both copies need editing to keep the
        /// two wizards consistent.
        /// </summary>
        internal static string ACTIVATION_PAGE_ACTIVATING_CONNECT {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_ACTIVATING_CONNECT", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_ACTIVATING_CONNECTING {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_ACTIVATING_CONNECTING", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_ACTIVATING_CONNECTION_FAILED_CONNECT {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_ACTIVATING_CONNECTION_FAILED_CONNECT", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_ACTIVATING_PLEASE_WAIT {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_ACTIVATING_PLEASE_WAIT", resourceCulture);
            }
        }

        /// <summary>
        /// Trial extension has its own pair of texts, separate from the ordinary connect keys
        /// above.
        /// </summary>
        internal static string ACTIVATION_PAGE_ACTIVATING_TRIAL_EXTENDING {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_ACTIVATING_TRIAL_EXTENDING", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_ACTIVATING_TRIAL_EXTENSION {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_ACTIVATING_TRIAL_EXTENSION", resourceCulture);
            }
        }

        /// <summary>
        /// Singular and plural forms are separate keys, and the caller chooses between them. The
        /// deactivation success page uses this rule: exactly one product reads the SINGULAR key,
        /// while zero, two or more read the PLURAL key. So 1 picks SINGULAR and 3 picks PLURAL.
        /// </summary>
        internal static string ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_PLURAL {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_PLURAL", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_SINGULAR {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_SINGULAR", resourceCulture);
            }
        }

        /// <summary>
        /// The TRIAL pair follows the same singular and plural split and is kept apart from the
        /// non-trial pair, so the two outcomes have separate wording.
        /// </summary>
        internal static string ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_TRIAL_PLURAL {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_TRIAL_PLURAL", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_TRIAL_SINGULAR {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_TRIAL_SINGULAR", resourceCulture);
            }
        }

        /// <summary>
        /// Returned raw. If the stored title holds placeholders, the page showing it must pass it
        /// through DataInserts, as the deactivation title is.
        /// </summary>
        internal static string ACTIVATION_PAGE_ACTIVATION_SUCCESS_TITLE {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_ACTIVATION_SUCCESS_TITLE", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_INTRO_DESCRIPTION {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_INTRO_DESCRIPTION", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_INTRO_HEADER {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_INTRO_HEADER", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_INTRO_NOTE {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_INTRO_NOTE", resourceCulture);
            }
        }

        /// <summary>
        /// The ZALRILIO_SERIAL_NO_LINK text is returned as stored; any link handling happens in the
        /// control that displays it.
        /// </summary>
        internal static string ACTIVATION_PAGE_INTRO_ZALRILIO_SERIAL_NO_LINK {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_INTRO_ZALRILIO_SERIAL_NO_LINK", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_INTRO_SERIAL_NUMBER {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_INTRO_SERIAL_NUMBER", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_INTRO_TICK_TOOLTIP {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_INTRO_TICK_TOOLTIP", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_MANUAL_ACTIVATION_IN_SAVED_FILE_INSTRUCTIONS {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_MANUAL_ACTIVATION_IN_SAVED_FILE_INSTRUCTIONS", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_MANUAL_ACTIVATION_PAGE_CLOSING_WARNING_TITLE {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_MANUAL_ACTIVATION_PAGE_CLOSING_WARNING_TITLE", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_MANUAL_ACTIVATION_STAGE_1_INSTRUCTIONS {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_MANUAL_ACTIVATION_STAGE_1_INSTRUCTIONS", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_MANUAL_ACTIVATION_STAGE_2_INSTRUCTIONS {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_MANUAL_ACTIVATION_STAGE_2_INSTRUCTIONS", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_MANUAL_ACTIVATION_TITLE {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_MANUAL_ACTIVATION_TITLE", resourceCulture);
            }
        }

        internal static string ACTIVATION_PAGE_MANUAL_ACTIVATION_WARN_USER {
            get {
                return ResourceManager.GetString("ACTIVATION_PAGE_MANUAL_ACTIVATION_WARN_USER", resourceCulture);
            }
        }

        internal static string ACTIVATION_PROBLEM {
            get {
                return ResourceManager.GetString("ACTIVATION_PROBLEM", resourceCulture);
            }
        }

        internal static string ACTIVATION_WIZARD_TITLE {
            get {
                return ResourceManager.GetString("ACTIVATION_WIZARD_TITLE", resourceCulture);
            }
        }

        internal static string ACTIVATIONREQUEST_SAVE_FILE_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("ACTIVATIONREQUEST_SAVE_FILE_DIALOG_TITLE", resourceCulture);
            }
        }

        /// <summary>
        /// BUTTON_TEXT_ captions are read fresh on each access, so a Culture change shows up on the
        /// next read. A caption already copied into a control's Text keeps the old language until
        /// it is assigned again.
        /// </summary>
        internal static string BUTTON_TEXT_ACTIVATE {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_ACTIVATE", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_ACTIVATE_MANUALLY {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_ACTIVATE_MANUALLY", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_CANCEL {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_CANCEL", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_CLOSE {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_CLOSE", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_DEACTIVATE {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_DEACTIVATE", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_EXIT_ACTIVATION {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_EXIT_ACTIVATION", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_FINISH {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_FINISH", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_LOAD_FROM_FILE {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_LOAD_FROM_FILE", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_NEXT {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_NEXT", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_OK {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_OK", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_PREVIOUS {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_PREVIOUS", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_RETRY {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_RETRY", resourceCulture);
            }
        }

        internal static string BUTTON_TEXT_SAVE_TO_FILE {
            get {
                return ResourceManager.GetString("BUTTON_TEXT_SAVE_TO_FILE", resourceCulture);
            }
        }

        /// <summary>
        /// Message text and title are separate keys, here and for the CANT_SAVE_FILE pair. Showing
        /// both takes two lookups, and each can return null on its own.
        /// </summary>
        internal static string CANT_READ_FILE {
            get {
                return ResourceManager.GetString("CANT_READ_FILE", resourceCulture);
            }
        }

        internal static string CANT_READ_FILE_TITLE {
            get {
                return ResourceManager.GetString("CANT_READ_FILE_TITLE", resourceCulture);
            }
        }

        internal static string CANT_SAVE_FILE {
            get {
                return ResourceManager.GetString("CANT_SAVE_FILE", resourceCulture);
            }
        }

        internal static string CANT_SAVE_FILE_TITLE {
            get {
                return ResourceManager.GetString("CANT_SAVE_FILE_TITLE", resourceCulture);
            }
        }

        internal static string DEACTIVATION_ERROR_DEFAULT_TITLE {
            get {
                return ResourceManager.GetString("DEACTIVATION_ERROR_DEFAULT_TITLE", resourceCulture);
            }
        }

        /// <summary>
        /// Like its activation counterpart, this key is read only through its own property; the two
        /// texts share nothing at runtime.
        /// </summary>
        internal static string DEACTIVATION_ERROR_MESSAGE_WRAP_SYSTEM_CONNECTION_ERROR {
            get {
                return ResourceManager.GetString("DEACTIVATION_ERROR_MESSAGE_WRAP_SYSTEM_CONNECTION_ERROR", resourceCulture);
            }
        }

        internal static string DEACTIVATION_PAGE_DEACTIVATING_CONNECT {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_DEACTIVATING_CONNECT", resourceCulture);
            }
        }

        internal static string DEACTIVATION_PAGE_DEACTIVATING_CONNECTING {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_DEACTIVATING_CONNECTING", resourceCulture);
            }
        }

        internal static string DEACTIVATION_PAGE_DEACTIVATING_CONNECTION_FAILED_CONNECT {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_DEACTIVATING_CONNECTION_FAILED_CONNECT", resourceCulture);
            }
        }

        internal static string DEACTIVATION_PAGE_DEACTIVATING_PLEASE_WAIT {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_DEACTIVATING_PLEASE_WAIT", resourceCulture);
            }
        }

        internal static string DEACTIVATION_PAGE_INTRO_DESCRIPTION {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_INTRO_DESCRIPTION", resourceCulture);
            }
        }

        internal static string DEACTIVATION_PAGE_INTRO_HEADER {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_INTRO_HEADER", resourceCulture);
            }
        }

        internal static string DEACTIVATION_PAGE_INTRO_NO_PRODUCTS_TO_DEACTIVATE {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_INTRO_NO_PRODUCTS_TO_DEACTIVATE", resourceCulture);
            }
        }

        internal static string DEACTIVATION_PAGE_INTRO_PRODUCTS_DEACTIVATED {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_INTRO_PRODUCTS_DEACTIVATED", resourceCulture);
            }
        }

        internal static string DEACTIVATION_PAGE_INTRO_PRODUCTS_SERIAL_NUMBER {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_INTRO_PRODUCTS_SERIAL_NUMBER", resourceCulture);
            }
        }

        /// <summary>
        /// The deactivation success page reads this through DataInserts.HandleRTLLabel, with the
        /// {SERIAL_NUMBER} insert added. Any placeholder in the stored text is replaced there, not
        /// here.
        /// </summary>
        internal static string DEACTIVATION_PAGE_SUCCESS_LICENSES_REMAINING {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_SUCCESS_LICENSES_REMAINING", resourceCulture);
            }
        }

        /// <summary>
        /// Chosen when the deactivated key's product list has any count other than one, zero
        /// included; the SINGULAR entry below covers exactly one product.
        /// </summary>
        internal static string DEACTIVATION_PAGE_SUCCESS_SERIAL_NUMBER_DEACTIVATED_PLURAL {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_SUCCESS_SERIAL_NUMBER_DEACTIVATED_PLURAL", resourceCulture);
            }
        }

        internal static string DEACTIVATION_PAGE_SUCCESS_SERIAL_NUMBER_DEACTIVATED_SINGULAR {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_SUCCESS_SERIAL_NUMBER_DEACTIVATED_SINGULAR", resourceCulture);
            }
        }

        /// <summary>
        /// The success page passes this title through the wizard's shared DataInserts before
        /// showing it, so it may hold placeholders those inserts recognise. This property returns
        /// them unreplaced.
        /// </summary>
        internal static string DEACTIVATION_PAGE_SUCCESS_TITLE {
            get {
                return ResourceManager.GetString("DEACTIVATION_PAGE_SUCCESS_TITLE", resourceCulture);
            }
        }

        internal static string DEACTIVATION_WIZARD_TITLE {
            get {
                return ResourceManager.GetString("DEACTIVATION_WIZARD_TITLE", resourceCulture);
            }
        }

        internal static string DUPLICATE_SERIAL_NUMBER {
            get {
                return ResourceManager.GetString("DUPLICATE_SERIAL_NUMBER", resourceCulture);
            }
        }

        /// <summary>
        /// Mixed-case keys such as ErrCred, ErrPassword and ErrUser are matched by exact spelling,
        /// because ResourceManager compares names case-sensitively unless IgnoreCase is set.
        /// Renaming a property does not rename its resource entry.
        /// </summary>
        internal static string ErrCred {
            get {
                return ResourceManager.GetString("ErrCred", resourceCulture);
            }
        }

        internal static string ERROR_DEFAULT_TITLE {
            get {
                return ResourceManager.GetString("ERROR_DEFAULT_TITLE", resourceCulture);
            }
        }

        internal static string ERROR_PAGE_DEFAULT_ERROR_DESCRIPTION {
            get {
                return ResourceManager.GetString("ERROR_PAGE_DEFAULT_ERROR_DESCRIPTION", resourceCulture);
            }
        }

        internal static string ErrPassword {
            get {
                return ResourceManager.GetString("ErrPassword", resourceCulture);
            }
        }

        internal static string ErrUser {
            get {
                return ResourceManager.GetString("ErrUser", resourceCulture);
            }
        }

        internal static string EventConnectProblem {
            get {
                return ResourceManager.GetString("EventConnectProblem", resourceCulture);
            }
        }

        /// <summary>
        /// Image properties use GetObject and a cast instead of GetString. A missing entry gives
        /// null, which the cast passes through. An entry stored as another type throws
        /// InvalidCastException at this cast. Exclam, LoadButtonImage, SaveButtonImage and the
        /// twelve Spinner frames all follow this pattern.
        /// </summary>
        internal static System.Drawing.Bitmap Exclam {
            get {
                object obj = ResourceManager.GetObject("Exclam", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string EXTENSION_FAILED {
            get {
                return ResourceManager.GetString("EXTENSION_FAILED", resourceCulture);
            }
        }

        /// <summary>
        /// Each FileInstall message key has a matching Desc key. The pairs are stored separately,
        /// so either half can be missing or reworded on its own.
        /// </summary>
        internal static string FileInstallAccessException {
            get {
                return ResourceManager.GetString("FileInstallAccessException", resourceCulture);
            }
        }

        internal static string FileInstallAccessExceptionDesc {
            get {
                return ResourceManager.GetString("FileInstallAccessExceptionDesc", resourceCulture);
            }
        }

        internal static string FileInstallException {
            get {
                return ResourceManager.GetString("FileInstallException", resourceCulture);
            }
        }

        internal static string FileInstallExceptionDesc {
            get {
                return ResourceManager.GetString("FileInstallExceptionDesc", resourceCulture);
            }
        }

        internal static string FileInstallFibreModeException {
            get {
                return ResourceManager.GetString("FileInstallFibreModeException", resourceCulture);
            }
        }

        internal static string FileInstallFibreModeExceptionDesc {
            get {
                return ResourceManager.GetString("FileInstallFibreModeExceptionDesc", resourceCulture);
            }
        }

        internal static string FileInstallFileCreationException {
            get {
                return ResourceManager.GetString("FileInstallFileCreationException", resourceCulture);
            }
        }

        internal static string FileInstallFileCreationExceptionDesc {
            get {
                return ResourceManager.GetString("FileInstallFileCreationExceptionDesc", resourceCulture);
            }
        }

        internal static string Html2Rtf {
            get {
                return ResourceManager.GetString("Html2Rtf", resourceCulture);
            }
        }

        internal static string HTTPProxyAuthFailed {
            get {
                return ResourceManager.GetString("HTTPProxyAuthFailed", resourceCulture);
            }
        }

        internal static string HTTPProxyAuthNeeded {
            get {
                return ResourceManager.GetString("HTTPProxyAuthNeeded", resourceCulture);
            }
        }

        internal static string HTTProxy {
            get {
                return ResourceManager.GetString("HTTProxy", resourceCulture);
            }
        }

        internal static string INVALID_RESPONSE {
            get {
                return ResourceManager.GetString("INVALID_RESPONSE", resourceCulture);
            }
        }

        /// <summary>
        /// INVALID_SERIAL_NUMBER and INVALID_SERIAL_NUMBR are two distinct keys. Each property
        /// reads only the entry spelled exactly like its name, so editing the text of one leaves
        /// the other as it was.
        /// </summary>
        internal static string INVALID_SERIAL_NUMBER {
            get {
                return ResourceManager.GetString("INVALID_SERIAL_NUMBER", resourceCulture);
            }
        }

        internal static string INVALID_SERIAL_NUMBR {
            get {
                return ResourceManager.GetString("INVALID_SERIAL_NUMBR", resourceCulture);
            }
        }

        internal static string LICENSING_REGISTRY_CORRUPTED_DETAIL {
            get {
                return ResourceManager.GetString("LICENSING_REGISTRY_CORRUPTED_DETAIL", resourceCulture);
            }
        }

        internal static string LICENSING_REGISTRY_CORRUPTED_TITLE {
            get {
                return ResourceManager.GetString("LICENSING_REGISTRY_CORRUPTED_TITLE", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap LoadButtonImage {
            get {
                object obj = ResourceManager.GetObject("LoadButtonImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string MessageCancel {
            get {
                return ResourceManager.GetString("MessageCancel", resourceCulture);
            }
        }

        internal static string MessageUnableToConnect {
            get {
                return ResourceManager.GetString("MessageUnableToConnect", resourceCulture);
            }
        }

        internal static string MISSING_RESPONSE {
            get {
                return ResourceManager.GetString("MISSING_RESPONSE", resourceCulture);
            }
        }

        internal static string MULTIPLE_INSTANCES_ERROR {
            get {
                return ResourceManager.GetString("MULTIPLE_INSTANCES_ERROR", resourceCulture);
            }
        }

        /// <summary>
        /// Resource strings keep their leading and trailing whitespace, so any spaces stored around
        /// this separator, or around SEPARATOR below, come back unchanged.
        /// </summary>
        internal static string PENULTIMATE_ITEM_SEPARATOR {
            get {
                return ResourceManager.GetString("PENULTIMATE_ITEM_SEPARATOR", resourceCulture);
            }
        }

        internal static string PLEASE_CHECK {
            get {
                return ResourceManager.GetString("PLEASE_CHECK", resourceCulture);
            }
        }

        internal static string PLEASE_ENTER_VALID_SERIAL_NUMBER {
            get {
                return ResourceManager.GetString("PLEASE_ENTER_VALID_SERIAL_NUMBER", resourceCulture);
            }
        }

        internal static string PLEASE_PASTE_RESPONSE {
            get {
                return ResourceManager.GetString("PLEASE_PASTE_RESPONSE", resourceCulture);
            }
        }

        internal static string PROBLEM_ENCOUNTERED {
            get {
                return ResourceManager.GetString("PROBLEM_ENCOUNTERED", resourceCulture);
            }
        }

        internal static string PRODUCT_ACTIVATION {
            get {
                return ResourceManager.GetString("PRODUCT_ACTIVATION", resourceCulture);
            }
        }

        /// <summary>
        /// An ordinary string entry like the rest, with its key spelled in capitals exactly as the
        /// property name.
        /// </summary>
        internal static string ZALRILIO {
            get {
                return ResourceManager.GetString("ZALRILIO", resourceCulture);
            }
        }

        /// <summary>
        /// Each RESPONSE_ entry is only a text. Which response condition leads to which message is
        /// decided by the code that reads them.
        /// </summary>
        internal static string RESPONSE_MISMATCH {
            get {
                return ResourceManager.GetString("RESPONSE_MISMATCH", resourceCulture);
            }
        }

        internal static string RESPONSE_NO_SIGNATURE {
            get {
                return ResourceManager.GetString("RESPONSE_NO_SIGNATURE", resourceCulture);
            }
        }

        internal static string RESPONSE_SOAP_ERROR {
            get {
                return ResourceManager.GetString("RESPONSE_SOAP_ERROR", resourceCulture);
            }
        }

        internal static string RESPONSE_WRONG_FORMAT {
            get {
                return ResourceManager.GetString("RESPONSE_WRONG_FORMAT", resourceCulture);
            }
        }

        internal static string RESPONSE_WRONG_PC {
            get {
                return ResourceManager.GetString("RESPONSE_WRONG_PC", resourceCulture);
            }
        }

        internal static string RESPONSE_WRONG_SESSION {
            get {
                return ResourceManager.GetString("RESPONSE_WRONG_SESSION", resourceCulture);
            }
        }

        internal static string RESPONSE_WRONG_SIGNATURE {
            get {
                return ResourceManager.GetString("RESPONSE_WRONG_SIGNATURE", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap SaveButtonImage {
            get {
                object obj = ResourceManager.GetObject("SaveButtonImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string SEPARATOR {
            get {
                return ResourceManager.GetString("SEPARATOR", resourceCulture);
            }
        }

        /// <summary>
        /// Twelve spinner frames, Spinner0 to Spinner11, are declared in text order of their names,
        /// so Spinner10 and Spinner11 come before Spinner2. Code stepping through the frames has to
        /// follow the numeric suffix: frame 2 follows Spinner1, and Spinner11 is the last.
        /// </summary>
        internal static System.Drawing.Bitmap Spinner0 {
            get {
                object obj = ResourceManager.GetObject("Spinner0", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Spinner1 {
            get {
                object obj = ResourceManager.GetObject("Spinner1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Spinner10 {
            get {
                object obj = ResourceManager.GetObject("Spinner10", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Spinner11 {
            get {
                object obj = ResourceManager.GetObject("Spinner11", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Spinner2 {
            get {
                object obj = ResourceManager.GetObject("Spinner2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Spinner3 {
            get {
                object obj = ResourceManager.GetObject("Spinner3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Spinner4 {
            get {
                object obj = ResourceManager.GetObject("Spinner4", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Spinner5 {
            get {
                object obj = ResourceManager.GetObject("Spinner5", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Spinner6 {
            get {
                object obj = ResourceManager.GetObject("Spinner6", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Spinner7 {
            get {
                object obj = ResourceManager.GetObject("Spinner7", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Spinner8 {
            get {
                object obj = ResourceManager.GetObject("Spinner8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Spinner9 {
            get {
                object obj = ResourceManager.GetObject("Spinner9", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// TRIAL_NOT_EXTENDED and EXTENSION_FAILED are separate keys, so each message can be
        /// localised independently.
        /// </summary>
        internal static string TRIAL_NOT_EXTENDED {
            get {
                return ResourceManager.GetString("TRIAL_NOT_EXTENDED", resourceCulture);
            }
        }

        internal static string UnableToCreate {
            get {
                return ResourceManager.GetString("UnableToCreate", resourceCulture);
            }
        }

        /// <summary>
        /// Final entry. A resource added to the embedded file is reachable only through
        /// ResourceManager.GetString with its key until a property like these is added.
        /// </summary>
        internal static string UNEXPECTED_ERROR {
            get {
                return ResourceManager.GetString("UNEXPECTED_ERROR", resourceCulture);
            }
        }
    }
}
