namespace XapDeploymentTool.Utilities.UpgradeService {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://tempuri.org/")]
    public partial class GetCurrentVersionRequestBody {
    }
    
    /// <remarks/>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCurrentVersion", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3038")]
    public partial class GetCurrentVersionRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GetCurrentVersionRequestBody Body;
        
        /// <remarks/>
        public GetCurrentVersionRequest() {
        }
        
        /// <remarks/>
        public GetCurrentVersionRequest(GetCurrentVersionRequestBody Body) {
            this.Body = Body;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://tempuri.org/")]
    public partial class GetCurrentVersionResponseBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string GetCurrentVersionResult;
        
        /// <remarks/>
        public GetCurrentVersionResponseBody() {
        }
        
        /// <remarks/>
        public GetCurrentVersionResponseBody(string GetCurrentVersionResult) {
            this.GetCurrentVersionResult = GetCurrentVersionResult;
        }
    }
    
    /// <remarks/>
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3038")]
    public partial class GetCurrentVersionResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionResponseBody Body;
        
        /// <remarks/>
        public GetCurrentVersionResponse() {
        }
        
        /// <remarks/>
        public GetCurrentVersionResponse(XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionResponseBody Body) {
            this.Body = Body;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://tempuri.org/")]
    public partial class GetUpgradeWebPageURLRequestBody {
    }
    
    /// <remarks/>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUpgradeWebPageURL", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3038")]
    public partial class GetUpgradeWebPageURLRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GetUpgradeWebPageURLRequestBody Body;
        
        /// <remarks/>
        public GetUpgradeWebPageURLRequest() {
        }
        
        /// <remarks/>
        public GetUpgradeWebPageURLRequest(GetUpgradeWebPageURLRequestBody Body) {
            this.Body = Body;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://tempuri.org/")]
    public partial class GetUpgradeWebPageURLResponseBody {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string GetUpgradeWebPageURLResult;
        
        /// <remarks/>
        public GetUpgradeWebPageURLResponseBody() {
        }
        
        /// <remarks/>
        public GetUpgradeWebPageURLResponseBody(string GetUpgradeWebPageURLResult) {
            this.GetUpgradeWebPageURLResult = GetUpgradeWebPageURLResult;
        }
    }
    
    /// <remarks/>
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3038")]
    public partial class GetUpgradeWebPageURLResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLResponseBody Body;
        
        /// <remarks/>
        public GetUpgradeWebPageURLResponse() {
        }
        
        /// <remarks/>
        public GetUpgradeWebPageURLResponse(XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLResponseBody Body) {
            this.Body = Body;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class GetCurrentVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <remarks/>
        public GetCurrentVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class GetUpgradeWebPageURLCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <remarks/>
        public GetUpgradeWebPageURLCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal partial class UpgradeServiceSoapClient : System.ServiceModel.ClientBase<UpgradeServiceSoap>, UpgradeServiceSoap {
        
        private System.ServiceModel.ClientBase<UpgradeServiceSoap>.BeginOperationDelegate onBeginGetCurrentVersionDelegate;
        
        private System.ServiceModel.ClientBase<UpgradeServiceSoap>.EndOperationDelegate onEndGetCurrentVersionDelegate;
        
        private System.Threading.SendOrPostCallback onGetCurrentVersionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<UpgradeServiceSoap>.BeginOperationDelegate onBeginGetUpgradeWebPageURLDelegate;
        
        private System.ServiceModel.ClientBase<UpgradeServiceSoap>.EndOperationDelegate onEndGetUpgradeWebPageURLDelegate;
        
        private System.Threading.SendOrPostCallback onGetUpgradeWebPageURLCompletedDelegate;
        
        /// <remarks/>
        public UpgradeServiceSoapClient() {
        }
        
        /// <remarks/>
        public UpgradeServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public UpgradeServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public UpgradeServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public UpgradeServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <remarks/>
        public event System.EventHandler<GetCurrentVersionCompletedEventArgs> GetCurrentVersionCompleted;
        
        /// <remarks/>
        public event System.EventHandler<GetUpgradeWebPageURLCompletedEventArgs> GetUpgradeWebPageURLCompleted;
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionResponse XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap.GetCurrentVersion(XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionRequest request) {
            return base.Channel.GetCurrentVersion(request);
        }
        
        /// <remarks/>
        public string GetCurrentVersion() {
            XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionRequest inValue = new XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionRequest();
            inValue.Body = new XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionRequestBody();
            XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionResponse retVal = ((XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap)(this)).GetCurrentVersion(inValue);
            return retVal.Body.GetCurrentVersionResult;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap.BeginGetCurrentVersion(XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCurrentVersion(request, callback, asyncState);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCurrentVersion(System.AsyncCallback callback, object asyncState) {
            XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionRequest inValue = new XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionRequest();
            inValue.Body = new XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionRequestBody();
            return ((XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap)(this)).BeginGetCurrentVersion(inValue, callback, asyncState);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionResponse XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap.EndGetCurrentVersion(System.IAsyncResult result) {
            return base.Channel.EndGetCurrentVersion(result);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetCurrentVersion(System.IAsyncResult result) {
            XapDeploymentTool.Utilities.UpgradeService.GetCurrentVersionResponse retVal = ((XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap)(this)).EndGetCurrentVersion(result);
            return retVal.Body.GetCurrentVersionResult;
        }
        
        private System.IAsyncResult OnBeginGetCurrentVersion(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetCurrentVersion(callback, asyncState);
        }
        
        private object[] OnEndGetCurrentVersion(System.IAsyncResult result) {
            string retVal = this.EndGetCurrentVersion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCurrentVersionCompleted(object state) {
            if ((this.GetCurrentVersionCompleted != null)) {
                System.ServiceModel.ClientBase<UpgradeServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<UpgradeServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetCurrentVersionCompleted(this, new GetCurrentVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetCurrentVersionAsync() {
            this.GetCurrentVersionAsync(null);
        }
        
        /// <remarks/>
        public void GetCurrentVersionAsync(object userState) {
            if ((this.onBeginGetCurrentVersionDelegate == null)) {
                this.onBeginGetCurrentVersionDelegate = new System.ServiceModel.ClientBase<UpgradeServiceSoap>.BeginOperationDelegate(this.OnBeginGetCurrentVersion);
            }
            if ((this.onEndGetCurrentVersionDelegate == null)) {
                this.onEndGetCurrentVersionDelegate = new System.ServiceModel.ClientBase<UpgradeServiceSoap>.EndOperationDelegate(this.OnEndGetCurrentVersion);
            }
            if ((this.onGetCurrentVersionCompletedDelegate == null)) {
                this.onGetCurrentVersionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCurrentVersionCompleted);
            }
            base.InvokeAsync(this.onBeginGetCurrentVersionDelegate, null, this.onEndGetCurrentVersionDelegate, this.onGetCurrentVersionCompletedDelegate, userState);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLResponse XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap.GetUpgradeWebPageURL(XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLRequest request) {
            return base.Channel.GetUpgradeWebPageURL(request);
        }
        
        /// <remarks/>
        public string GetUpgradeWebPageURL() {
            XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLRequest inValue = new XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLRequest();
            inValue.Body = new XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLRequestBody();
            XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLResponse retVal = ((XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap)(this)).GetUpgradeWebPageURL(inValue);
            return retVal.Body.GetUpgradeWebPageURLResult;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap.BeginGetUpgradeWebPageURL(XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpgradeWebPageURL(request, callback, asyncState);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUpgradeWebPageURL(System.AsyncCallback callback, object asyncState) {
            XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLRequest inValue = new XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLRequest();
            inValue.Body = new XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLRequestBody();
            return ((XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap)(this)).BeginGetUpgradeWebPageURL(inValue, callback, asyncState);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLResponse XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap.EndGetUpgradeWebPageURL(System.IAsyncResult result) {
            return base.Channel.EndGetUpgradeWebPageURL(result);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetUpgradeWebPageURL(System.IAsyncResult result) {
            XapDeploymentTool.Utilities.UpgradeService.GetUpgradeWebPageURLResponse retVal = ((XapDeploymentTool.Utilities.UpgradeService.UpgradeServiceSoap)(this)).EndGetUpgradeWebPageURL(result);
            return retVal.Body.GetUpgradeWebPageURLResult;
        }
        
        private System.IAsyncResult OnBeginGetUpgradeWebPageURL(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetUpgradeWebPageURL(callback, asyncState);
        }
        
        private object[] OnEndGetUpgradeWebPageURL(System.IAsyncResult result) {
            string retVal = this.EndGetUpgradeWebPageURL(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUpgradeWebPageURLCompleted(object state) {
            if ((this.GetUpgradeWebPageURLCompleted != null)) {
                System.ServiceModel.ClientBase<UpgradeServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<UpgradeServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUpgradeWebPageURLCompleted(this, new GetUpgradeWebPageURLCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetUpgradeWebPageURLAsync() {
            this.GetUpgradeWebPageURLAsync(null);
        }
        
        /// <remarks/>
        public void GetUpgradeWebPageURLAsync(object userState) {
            if ((this.onBeginGetUpgradeWebPageURLDelegate == null)) {
                this.onBeginGetUpgradeWebPageURLDelegate = new System.ServiceModel.ClientBase<UpgradeServiceSoap>.BeginOperationDelegate(this.OnBeginGetUpgradeWebPageURL);
            }
            if ((this.onEndGetUpgradeWebPageURLDelegate == null)) {
                this.onEndGetUpgradeWebPageURLDelegate = new System.ServiceModel.ClientBase<UpgradeServiceSoap>.EndOperationDelegate(this.OnEndGetUpgradeWebPageURL);
            }
            if ((this.onGetUpgradeWebPageURLCompletedDelegate == null)) {
                this.onGetUpgradeWebPageURLCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUpgradeWebPageURLCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpgradeWebPageURLDelegate, null, this.onEndGetUpgradeWebPageURLDelegate, this.onGetUpgradeWebPageURLCompletedDelegate, userState);
        }
    }
}
