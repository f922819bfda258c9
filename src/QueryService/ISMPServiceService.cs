/*
 * Acts as a SOAP client proxy for a remote service, built on SoapHttpClientProtocol with RPC-style
 * calls. Each of the ten remote operations appears three times: a blocking method that calls
 * Invoke and casts the first element of its result array, and a Begin/End pair that runs the same
 * call through BeginInvoke and EndInvoke. The constructor sets a default endpoint Url, which
 * callers may change before calling. Arguments are passed as string arrays, and the meaning of the
 * strings sent and returned is set by the service rather than here.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using System;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.ComponentModel;

namespace iQSAsst.QueryService {
    
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these members; the binding attribute names
    /// the SOAP binding and namespace that every method below is tied to.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ISMPServiceSoapBinding", Namespace="http://203.0.113.10/ismp/services/ISMPService")]
    public class ISMPServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Url is a public property of the base class, so a caller can direct the proxy to another
        /// endpoint after construction.
        /// </summary>
        public ISMPServiceService() {
            this.Url = "http://ismp.declaration.example/ismp/services/ISMPService";
        }
        
        /// <summary>
        /// RPC style with an empty SOAPAction: the request is written in the request namespace, and
        /// the return value is read from the reply element named in the return attribute.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://ws.ismp.telnoto.com", ResponseNamespace="http://203.0.113.10/ismp/services/ISMPService")]
        [return: System.Xml.Serialization.SoapElementAttribute("searchZcEntInfoReturn")]
        public string[] searchZcEntInfo(string[] args, string ent_code) {
            // Invoke serializes the arguments in array order, which must match the remote
            // parameter order, and blocks until the reply arrives; a SOAP fault surfaces as an
            // exception thrown from here.
            object[] results = this.Invoke("searchZcEntInfo", new object[] {
                        args,
                        ent_code});
            // results[0] holds the deserialized return value, typed by the method's declared
            // return type.
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// Starts the same call without blocking; callback runs when it completes, and asyncState
        /// comes back through the IAsyncResult.
        /// </summary>
        public System.IAsyncResult BeginsearchZcEntInfo(string[] args, string ent_code, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("searchZcEntInfo", new object[] {
                        args,
                        ent_code}, callback, asyncState);
        }
        
        /// <summary>
        /// Takes the IAsyncResult from the matching Begin call, waits if the call is still running,
        /// and rethrows any failure from the remote call.
        /// </summary>
        public string[] EndsearchZcEntInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://ws.ismp.telnoto.com", ResponseNamespace="http://203.0.113.10/ismp/services/ISMPService")]
        [return: System.Xml.Serialization.SoapElementAttribute("registerUserReturn")]
        public string registerUser(string[] args) {
            object[] results = this.Invoke("registerUser", new object[] {
                        args});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginregisterUser(string[] args, System.AsyncCallback callback, object asyncState) {
            // Same argument array as the blocking call; the single-string result is read in
            // EndregisterUser.
            return this.BeginInvoke("registerUser", new object[] {
                        args}, callback, asyncState);
        }
        
        public string EndregisterUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://ws.ismp.telnoto.com", ResponseNamespace="http://203.0.113.10/ismp/services/ISMPService")]
        [return: System.Xml.Serialization.SoapElementAttribute("changePasswordReturn")]
        public string changePassword(string[] args) {
            // Sends the whole argument array as one parameter; the result is one string.
            object[] results = this.Invoke("changePassword", new object[] {
                        args});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginchangePassword(string[] args, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("changePassword", new object[] {
                        args}, callback, asyncState);
        }
        
        public string EndchangePassword(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://ws.ismp.telnoto.com", ResponseNamespace="http://203.0.113.10/ismp/services/ISMPService")]
        [return: System.Xml.Serialization.SoapElementAttribute("verifyLogUserReturn")]
        public string[] verifyLogUser(string[] args) {
            // Returns a string array read from the verifyLogUserReturn element.
            object[] results = this.Invoke("verifyLogUser", new object[] {
                        args});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BeginverifyLogUser(string[] args, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("verifyLogUser", new object[] {
                        args}, callback, asyncState);
        }
        
        public string[] EndverifyLogUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://ws.ismp.telnoto.com", ResponseNamespace="http://203.0.113.10/ismp/services/ISMPService")]
        [return: System.Xml.Serialization.SoapElementAttribute("searchTransFileReturn")]
        public string[] searchTransFile(string[] args) {
            // Same single-array calling shape as verifyLogUser.
            object[] results = this.Invoke("searchTransFile", new object[] {
                        args});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BeginsearchTransFile(string[] args, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("searchTransFile", new object[] {
                        args}, callback, asyncState);
        }
        
        public string[] EndsearchTransFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://ws.ismp.telnoto.com", ResponseNamespace="http://203.0.113.10/ismp/services/ISMPService")]
        [return: System.Xml.Serialization.SoapElementAttribute("downTransFileReturn")]
        public string[] downTransFile(string[] args) {
            // The result array is returned as deserialized, with no further processing in the
            // proxy.
            object[] results = this.Invoke("downTransFile", new object[] {
                        args});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BegindownTransFile(string[] args, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("downTransFile", new object[] {
                        args}, callback, asyncState);
        }
        
        public string[] EnddownTransFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://ws.ismp.telnoto.com", ResponseNamespace="http://203.0.113.10/ismp/services/ISMPService")]
        [return: System.Xml.Serialization.SoapElementAttribute("accountReturn")]
        public string account(string[] @params) {
            // Returns one string read from the accountReturn element.
            object[] results = this.Invoke("account", new object[] {
                        @params});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult Beginaccount(string[] @params, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("account", new object[] {
                        @params}, callback, asyncState);
        }
        
        public string Endaccount(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://ws.ismp.telnoto.com", ResponseNamespace="http://203.0.113.10/ismp/services/ISMPService")]
        [return: System.Xml.Serialization.SoapElementAttribute("searchDownSuccessReturn")]
        public string[] searchDownSuccess(string[] @params) {
            // Same single-array calling shape as searchTransFile, with the keyword-escaped
            // parameter name.
            object[] results = this.Invoke("searchDownSuccess", new object[] {
                        @params});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BeginsearchDownSuccess(string[] @params, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("searchDownSuccess", new object[] {
                        @params}, callback, asyncState);
        }
        
        public string[] EndsearchDownSuccess(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://ws.ismp.telnoto.com", ResponseNamespace="http://203.0.113.10/ismp/services/ISMPService")]
        [return: System.Xml.Serialization.SoapElementAttribute("testcommunicateReturn")]
        public string[] testcommunicate(string[] @params) {
            // Like the other operations, this call goes to whatever endpoint Url holds at call
            // time.
            object[] results = this.Invoke("testcommunicate", new object[] {
                        @params});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult Begintestcommunicate(string[] @params, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("testcommunicate", new object[] {
                        @params}, callback, asyncState);
        }
        
        public string[] Endtestcommunicate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://ws.ismp.telnoto.com", ResponseNamespace="http://203.0.113.10/ismp/services/ISMPService")]
        [return: System.Xml.Serialization.SoapElementAttribute("receiveXmlReturn")]
        public string[] receiveXml(string[] logInfo, string[] @params) {
            object[] results = this.Invoke("receiveXml", new object[] {
                        logInfo,
                        @params});
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// The Begin form keeps the same two-array order as the blocking call.
        /// </summary>
        public System.IAsyncResult BeginreceiveXml(string[] logInfo, string[] @params, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("receiveXml", new object[] {
                        logInfo,
                        @params}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginreceiveXml; passing one from another operation's
        /// Begin call gives a result that does not belong to this operation.
        /// </summary>
        public string[] EndreceiveXml(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
    }
}
