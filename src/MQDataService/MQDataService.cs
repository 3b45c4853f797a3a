/*
 * SOAP client for the data-exchange service. Each of its four operations sends one BinaryData
 * package to Url as a document/literal wrapped call. It casts the first value Invoke hands back to
 * BaseResult, or to BinaryData for Get. BinaryData carries the package and the sending terminal's
 * details both ways, with Body travelling as Base64 text, and BaseResult brings back State,
 * Message and a string Data. The *CompletedEventArgs classes follow the event-based asynchronous
 * pattern: each keeps the raw results array and hands out element 0 only after rethrowing any
 * stored error or cancellation.
 */
#pragma warning disable 1591

namespace MQDataService {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;


    /// <summary>
    /// 数据交换服务 MQDataService.asmx 的 SOAP 客户端代理
    /// </summary>
    [WebServiceBinding(Name = "MQDataServiceSoap", Namespace = "http://tempuri.org/")]
    public partial class MQDataService : SoapHttpClientProtocol {

        /// <summary>
        /// The endpoint is fixed per instance; every call below posts to this address, so a proxy
        /// built with another url talks to another server.
        /// </summary>
        public MQDataService(string url) {
            this.Url = url;
        }

        /// <summary>
        /// The SOAPAction, the request and response namespaces and the Wrapped style must match the
        /// service's description exactly. The request body becomes an Init element in that
        /// namespace, holding one element named after the parameter, data.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/Init", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BaseResult Init(BinaryData data) {
            // Invoke returns the response's out values with the return value first; a SOAP fault
            // surfaces as a SoapException and a transport failure as a WebException, never as a
            // BaseResult.
            return (BaseResult)this.Invoke("Init", new object[] { data })[0];
        }

        /// <summary>
        /// Get is the one operation answered with a BinaryData instead of a BaseResult; the cast
        /// yields null when the response holds no result element.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/Get", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BinaryData Get(BinaryData data) {
            return (BinaryData)this.Invoke("Get", new object[] { data })[0];
        }

        /// <summary>
        /// Same shape as Init: one package in, a BaseResult out, with only the SOAPAction and
        /// element names differing.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/Send", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BaseResult Send(BinaryData data) {
            return (BaseResult)this.Invoke("Send", new object[] { data })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/Remove", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BaseResult Remove(BinaryData data) {
            return (BaseResult)this.Invoke("Remove", new object[] { data })[0];
        }
    }

    /// <summary>
    /// 交换的数据包与终端信息
    /// </summary>
    [XmlType(Namespace = "http://tempuri.org/")]
    public partial class BinaryData {
        public string Id { get; set; }
        public string Mode { get; set; }
        public string DataBase { get; set; }
        public string Branch { get; set; }
        public string BranchID { get; set; }
        public string AllowKey { get; set; }
        public string ValidCode { get; set; }
        public string MAC { get; set; }
        public string Extension { get; set; }
        public string ClientName { get; set; }
        public string From { get; set; }
        public string Version { get; set; }
        public string DataProcess { get; set; }
        public string MessageId { get; set; }
        /// <summary>
        /// Length is an int, so an absent element deserializes to 0, not null.
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// Body is written and read as Base64 text inside its element.
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] Body { get; set; }
    }

    /// <summary>
    /// 服务返回结果
    /// </summary>
    [XmlType(Namespace = "http://tempuri.org/")]
    public partial class BaseResult {
        public string State { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Data is a plain string here, so any structured content comes back as text for the caller
        /// to parse.
        /// </summary>
        public string Data { get; set; }
    }

    public partial class ChangePWDCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// Holds the raw results array the asynchronous call produced; nothing reads it until
        /// Result is requested.
        /// </summary>
        private object[] results;
        /// <summary>
        /// exception, cancelled and userState go to AsyncCompletedEventArgs, which keeps them for
        /// RaiseExceptionIfNecessary.
        /// </summary>
        internal ChangePWDCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Result throws a TargetInvocationException wrapping the stored error, or an
        /// InvalidOperationException when cancelled, before casting results[0]; check Error and
        /// Cancelled first to avoid the throw.
        /// </summary>
        public BaseResult Result { get { this.RaiseExceptionIfNecessary(); return (BaseResult)this.results[0]; } }
    }

    public partial class DownLoadCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal DownLoadCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public BaseResult Result { get { this.RaiseExceptionIfNecessary(); return (BaseResult)this.results[0]; } }
    }

    public partial class ExistsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal ExistsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public BaseResult Result { get { this.RaiseExceptionIfNecessary(); return (BaseResult)this.results[0]; } }
    }

    public partial class GetCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Unlike the other argument classes, the result here is cast to BinaryData, matching the
        /// Get operation's return type.
        /// </summary>
        public BinaryData Result { get { this.RaiseExceptionIfNecessary(); return (BinaryData)this.results[0]; } }
    }

    public partial class GetSystemTimeCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetSystemTimeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public BaseResult Result { get { this.RaiseExceptionIfNecessary(); return (BaseResult)this.results[0]; } }
    }

    public partial class InitCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal InitCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public BaseResult Result { get { this.RaiseExceptionIfNecessary(); return (BaseResult)this.results[0]; } }
    }

    public partial class RegisterClientCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal RegisterClientCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public BaseResult Result { get { this.RaiseExceptionIfNecessary(); return (BaseResult)this.results[0]; } }
    }

    public partial class RemoveCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal RemoveCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public BaseResult Result { get { this.RaiseExceptionIfNecessary(); return (BaseResult)this.results[0]; } }
    }

    public partial class RemoveInitCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal RemoveInitCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public BaseResult Result { get { this.RaiseExceptionIfNecessary(); return (BaseResult)this.results[0]; } }
    }

    public partial class SendCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal SendCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public BaseResult Result { get { this.RaiseExceptionIfNecessary(); return (BaseResult)this.results[0]; } }
    }

    public partial class VersionCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal VersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public BaseResult Result { get { this.RaiseExceptionIfNecessary(); return (BaseResult)this.results[0]; } }
    }
}

#pragma warning restore 1591
