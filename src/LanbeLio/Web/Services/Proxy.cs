/*
 * Provides three pieces for SOAP web-service clients. CompressedWebRequest wraps another
 * WebRequest, marks it gzip-encoded, and returns one GZipStream over the inner request stream,
 * forwarding everything else. EnsureLoginProxy is a remoting proxy that creates the target
 * MarshalByRefObject and runs each call on it; on an AuthenticationException fault it calls the
 * subclass's Authenticate and retries once. TraceExtension is a SoapExtension that, when enabled,
 * swaps in a memory buffer and appends each outgoing and incoming message, with a header, to a log
 * file, using a static lock.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Web.Services.Protocols;
using System.Xml;
using LanbeLio.Web.Services;
using LanbeLio.Utilities;
using System.Runtime.Remoting;

namespace LanbeLio.Web.Services
{
	public class CompressedWebRequest : WebRequest
	{
		private WebRequest _webRequest;
		private Stream _requestStream = null;

		public CompressedWebRequest(WebRequest internalRequest)
		{
			this._webRequest = internalRequest;

			// The header is set at construction so the server reads every request body as gzip;
			// the response is passed through undecompressed.
			this._webRequest.Headers["Content-Encoding"] = "gzip";
		}

		#region "Overrides"

		public override Stream GetRequestStream()
		{
			return InternalRequestStream(_webRequest.GetRequestStream());
		}

		/// <summary>
		/// This only forwards the call; the compressing wrapper is applied when EndGetRequestStream
		/// returns the stream.
		/// </summary>
		public override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
		{
			return _webRequest.BeginGetRequestStream(callback, state);
		}

		public override Stream EndGetRequestStream(IAsyncResult asyncResult)
		{
			return InternalRequestStream(_webRequest.EndGetRequestStream(asyncResult));
		}

		public override WebResponse GetResponse()
		{
			return _webRequest.GetResponse();
		}

		public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
		{
			return _webRequest.BeginGetResponse(callback, state);
		}

		public override WebResponse EndGetResponse(IAsyncResult asyncResult)
		{
			return _webRequest.EndGetResponse(asyncResult);
		}

		private Stream InternalRequestStream(Stream requestStream)
		{
			// The GZipStream is created once and cached, so later calls return the same compressor
			// even if another inner stream is passed. The caller must close it so the gzip data is
			// finished and flushed.
			if (_requestStream == null)
				this._requestStream = new GZipStream(requestStream, CompressionMode.Compress);

			return this._requestStream;
		}
		#endregion

		#region "property overrides"

		public override string Method
		{
			get { return this._webRequest.Method; }
			set { this._webRequest.Method = value; }
		}

		public override Uri RequestUri
		{
			get { return this._webRequest.RequestUri; }
		}

		public override WebHeaderCollection Headers
		{
			get { return this._webRequest.Headers; }
			set { this._webRequest.Headers = value; }
		}

		public override long ContentLength
		{
			get { return this._webRequest.ContentLength; }
			set { this._webRequest.ContentLength = value; }
		}

		public override string ContentType
		{
			get { return this._webRequest.ContentType; }
			set { this._webRequest.ContentType = value; }
		}

		public override System.Net.ICredentials Credentials
		{
			get { return this._webRequest.Credentials; }
			set { this._webRequest.Credentials = value; }
		}

		public override bool PreAuthenticate
		{
			get { return this._webRequest.PreAuthenticate; }
			set { this._webRequest.PreAuthenticate = value; }
		}
		#endregion
	}

	public abstract class EnsureLoginProxy : RealProxy
	{
		public EnsureLoginProxy(Type classToProxy) : base(classToProxy)
		{
			// Only MarshalByRefObject types can be proxied this way, and any other type fails here
			// before an instance is created.
			if (!classToProxy.IsMarshalByRef)
			{
				throw new ArgumentException("The class to proxy must be a MarshalByRefObject.");
			}
			// Create an instance of the MarshalByRefObject.
			MarshalByRefObject serverObject = (MarshalByRefObject)Activator.CreateInstance(classToProxy);

			// Associate the proxy with the new instance.
			AttachServer(serverObject);
		}

		/// <summary>
		/// The same call message is executed a second time after Authenticate. A second
		/// authentication fault, or any other exception, goes back to the caller unchanged.
		/// </summary>
		public override IMessage Invoke(IMessage msg)
		{
			var methodResult = _Invoke(msg);

			// Catch not authorized exception
			var soapEx = methodResult.Exception as SoapException;
			// A fault matches only if its code is the name AuthenticationException with an empty
			// namespace, as built in _authEx.
			if (soapEx != null && soapEx.Code == _authEx)
			{
				Authenticate();

				// Re-invoke the method
				methodResult = _Invoke(msg);
			}
			return methodResult;
		}

		private IMethodReturnMessage _Invoke(IMessage msg)
		{
			// Runs the call on the server object attached in the constructor and returns its
			// result message, which carries any thrown exception instead of raising it.
			return RemotingServices.ExecuteMessage(GetUnwrappedServer(), (IMethodCallMessage)msg);
		}
		private static XmlQualifiedName _authEx = new XmlQualifiedName("AuthenticationException");
		/// <summary>
		/// Subclasses supply the login step, which runs just before the single retry.
		/// </summary>
		protected abstract void Authenticate();
	}

	/// <summary>
	/// This class traces SOAP requests and responses.
	/// </summary>
	public class TraceExtension : SoapExtension
	{
		private Stream _oldStream;
		private Stream _newStream;
		private string _filename;
		private bool _enabled;
		private static object _lock = new object();

		protected string FileName
		{
			get
			{
				return this._filename;
			}
		}

		/// <summary>
		/// Subclasses override this to turn tracing off. It is read once per message in
		/// ChainStream, and that result then governs ProcessMessage.
		/// </summary>
		protected virtual bool IsEnabled()
		{
			return true;
		}
		/// <summary>
		/// When enabled, the framework writes to or reads from the returned MemoryStream while
		/// _oldStream keeps the real stream. WriteOutput and WriteInput copy data between the two.
		/// </summary>
		public override Stream ChainStream(Stream stream)
		{
			this._enabled = this.IsEnabled();
			if(this._enabled)
			{
				this._oldStream = stream;
				this._newStream = new MemoryStream();
				return this._newStream;
			}
			else
			{
				return stream;
			}
		}

		public override Object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
		{
			return GetInitializer(methodInfo.DeclaringType);
		}

		/// <summary>
		/// The log path is the initializer the framework passes to Initialize, so every instance
		/// logs to the same file.
		/// </summary>
		public override Object GetInitializer(Type wsType)
		{
			return GetDefaultFile();
		}
		
		internal static string GetDefaultFile()
		{
			var tmpDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			// The path resolves to LanbeLio\soaplog.txt inside the user's local application data
			// folder.
			tmpDir = Path.Combine(tmpDir, @"LanbeLio\");			
			return Path.Combine(tmpDir, "soaplog.txt");
		}

		public override void Initialize(Object initializer)
		{
			this._filename = (string) initializer;
		}

		public override void  ProcessMessage(SoapMessage message)
		{
			if(!this._enabled)
				return;

			// A single static lock shared by all instances keeps entries from concurrent messages
			// from interleaving in the shared file.
			lock(_lock)
			{
				switch (message.Stage) 
				{
					case SoapMessageStage.BeforeSerialize:
						break;
					// At AfterSerialize the outgoing body is complete in the buffer. At
					// BeforeDeserialize the incoming body is still on the real stream and must be
					// copied before the framework reads it.
					case SoapMessageStage.AfterSerialize:
						WriteOutput(message);
						break;
					case SoapMessageStage.BeforeDeserialize:
						WriteInput(message);
						break;
					case SoapMessageStage.AfterDeserialize:
						break;
				}
			}
		}

		/// <summary>
		/// Logs the serialized buffer and then copies it into the real stream; without that second
		/// copy nothing would be sent. Position is reset to 0 before each copy.
		/// </summary>
		private void WriteOutput(SoapMessage message)
		{
			this._newStream.Position = 0;
			
			using (var fs = this.OpenLog())
			using (var w = new StreamWriter(fs))
			{
				// An outgoing message is a request on a client and a response on a server.
				var direction = message is SoapClientMessage ? "SoapRequest" : "SoapResponse";
				this.WriteHeader(message, w, direction);
				w.Flush();
				this._newStream.CopyTo(fs);
			}

			this._newStream.Position = 0;
			this._newStream.CopyTo(this._oldStream);
		}

		private FileStream OpenLog()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FileName));

			// Append mode keeps earlier entries, and OpenLog creates the directory first because
			// the folder may not exist yet.
			return new FileStream(this._filename, FileMode.Append, FileAccess.Write);
		}

		private void WriteInput(SoapMessage message)
		{
			// Drains the incoming stream into the buffer, which is rewound after logging so
			// deserialization reads it from the start.
			this._oldStream.CopyTo(this._newStream);

			using(var fs = this.OpenLog())
			using(var w = new StreamWriter(fs))
			{
				var direction = message is SoapClientMessage ? "SoapResponse" : "SoapRequest";
				this.WriteHeader(message, w, direction);
				this._newStream.Position = 0;
				this._newStream.CopyTo(fs);
			}

			this._newStream.Position = 0;
		}

		private void WriteHeader(SoapMessage message, StreamWriter w, string title)
		{
			// Each entry starts with a dashed line that names the direction and gives the local
			// time.
			w.WriteLine("-----" + title + " at " + DateTime.Now);
			WriteMessageProperties(message, w);
			w.Flush();
		}

		private void WriteMessageProperties(SoapMessage message, StreamWriter w)
		{
			w.WriteLine(
				"Url: {0}\r\nAction: {1}",
				message.Url, message.Action);

			// Encoding, content type and exception are written only at BeforeDeserialize, so
			// outgoing entries from WriteOutput carry just the URL and action.
			if((message.Stage & SoapMessageStage.BeforeDeserialize) > 0)
			{
				Exception e = message.Exception;
				string exceptionDescription = e == null ? "(none)" : e.ToString();
				w.WriteLine(
					"Content-encoding: {0}\r\nContent-type: {1}" +
					"\r\nException: {2}",
					message.ContentEncoding, message.ContentType,
					exceptionDescription);
			}
		}
	}
}
