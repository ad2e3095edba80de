namespace ZalriLio.Licensing.Client.localhost {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ActivationSoap", Namespace="http://licensing.example/webservices/ActivationServer")]
    internal class Activation : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ActivateLicenceOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeactivateLicenceOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        //
        // All the events for the async operation respectively
        //
        
        /// <remarks/>
        public event ActivateLicenceCompletedEventHandler ActivateLicenceCompleted;

		/// <remarks/>
        public event DeactivateLicenceCompletedEventHandler DeactivateLicenceCompleted;
        public Activation() {
            this.Url = global::ZalriLio.Licensing.Client.Properties.Settings.Default.ZalriLio_Licensing_Client_localhost_Activation;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://licensing.example/webservices/ActivationServer/ActivateLicence", RequestNamespace="http://licensing.example/webservices/ActivationServer", ResponseNamespace="http://licensing.example/webservices/ActivationServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ActivateLicence(string activationRequest, out string activationResponse, out string errorMessage) {
            object[] results = this.Invoke("ActivateLicence", new object[] {
                        activationRequest});
            activationResponse = ((string)(results[1]));
            errorMessage = ((string)(results[2]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginActivateLicence(string activationRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ActivateLicence", new object[] {
                        activationRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndActivateLicence(System.IAsyncResult asyncResult, out string activationResponse, out string errorMessage) {
            object[] results = this.EndInvoke(asyncResult);
            activationResponse = ((string)(results[1]));
            errorMessage = ((string)(results[2]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void ActivateLicenceAsync(string activationRequest) {
            this.ActivateLicenceAsync(activationRequest, null);
        }
        
        /// <remarks/>
        public void ActivateLicenceAsync(string activationRequest, object userState) {
            if ((this.ActivateLicenceOperationCompleted == null)) {
                this.ActivateLicenceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnActivateLicenceOperationCompleted);
            }
            this.InvokeAsync("ActivateLicence", new object[] {
                        activationRequest}, this.ActivateLicenceOperationCompleted, userState);
        }
        
        private void OnActivateLicenceOperationCompleted(object arg) {
            if ((this.ActivateLicenceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ActivateLicenceCompleted(this, new ActivateLicenceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://licensing.example/webservices/ActivationServer/DeactivateLicence", RequestNamespace="http://licensing.example/webservices/ActivationServer", ResponseNamespace="http://licensing.example/webservices/ActivationServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DeactivateLicence(string deactivationRequest, out string errorMessage) {
            object[] results = this.Invoke("DeactivateLicence", new object[] {
                        deactivationRequest});
            errorMessage = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeactivateLicence(string deactivationRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeactivateLicence", new object[] {
                        deactivationRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndDeactivateLicence(System.IAsyncResult asyncResult, out string errorMessage) {
            object[] results = this.EndInvoke(asyncResult);
            errorMessage = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void DeactivateLicenceAsync(string deactivationRequest) {
            this.DeactivateLicenceAsync(deactivationRequest, null);
        }
        
        /// <remarks/>
        public void DeactivateLicenceAsync(string deactivationRequest, object userState) {
            if ((this.DeactivateLicenceOperationCompleted == null)) {
                this.DeactivateLicenceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeactivateLicenceOperationCompleted);
            }
            this.InvokeAsync("DeactivateLicence", new object[] {
                        deactivationRequest}, this.DeactivateLicenceOperationCompleted, userState);
        }
        
        private void OnDeactivateLicenceOperationCompleted(object arg) {
            if ((this.DeactivateLicenceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeactivateLicenceCompleted(this, new DeactivateLicenceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    internal delegate void ActivateLicenceCompletedEventHandler(object sender, ActivateLicenceCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    internal class ActivateLicenceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal ActivateLicenceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public string activationResponse {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
        
        /// <remarks/>
        public string errorMessage {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[2]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    internal delegate void DeactivateLicenceCompletedEventHandler(object sender, DeactivateLicenceCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    internal class DeactivateLicenceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal DeactivateLicenceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public string errorMessage {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
    }
}
