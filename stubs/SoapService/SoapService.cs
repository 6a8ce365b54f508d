// Stand-in for the LanbeLio web service, which cannot be had here. It answers SOAP 1.1
// document/literal posts on a localhost prefix with two operations, Login and Echo, so that
// the SOAP client helpers of the LanbeLio assembly can be run against it.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace LanbeLio.Stubs
{
	public class SoapService : IDisposable
	{
		public const string Namespace = "urn:LanbeLio.Service";
		private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		private HttpListener _listener = new HttpListener();
		private bool _loggedIn;

		public SoapService(string prefix)
		{
			this._listener.Prefixes.Add(prefix);
			this._listener.Start();
			new Thread(this.Serve) { IsBackground = true }.Start();
		}

		/// <summary>The Content-Encoding of the last request received.</summary>
		public string LastContentEncoding { get; private set; }

		/// <summary>How many times Login succeeded.</summary>
		public int Logins { get; private set; }

		public void Dispose()
		{
			this._listener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = this._listener.GetContext();
				}
				catch (Exception)
				{
					// the listener was closed
					return;
				}
				this.Answer(context);
			}
		}

		private void Answer(HttpListenerContext context)
		{
			this.LastContentEncoding = context.Request.Headers["Content-Encoding"];
			Stream body = context.Request.InputStream;
			if (this.LastContentEncoding == "gzip")
				body = new GZipStream(body, CompressionMode.Decompress);

			var document = new XmlDocument();
			try
			{
				document.Load(body);
			}
			catch (Exception)
			{
				this.Reply(context, Fault("soap:Client", "The request could not be read."));
				return;
			}
			var operation = (XmlElement)document.SelectSingleNode("/*[local-name()='Envelope']/*[local-name()='Body']/*");
			var argument = operation == null ? null : operation.FirstChild;
			var name = operation == null || operation.NamespaceURI != Namespace ? null : operation.LocalName;
			this.Reply(context, this.Call(name, argument == null ? "" : argument.InnerText));
		}

		private string Call(string operation, string value)
		{
			if (operation == "Login")
			{
				if (value.Length == 0)
					return Fault("soap:Client", "A user name is required.");
				this._loggedIn = true;
				this.Logins++;
				return "<LoginResponse xmlns=\"" + Namespace + "\" />";
			}
			if (operation == "Echo")
			{
				if (!this._loggedIn)
					return Fault("AuthenticationException", "Please log in first.");
				return "<EchoResponse xmlns=\"" + Namespace + "\"><EchoResult>" + SecurityElement.Escape(value) + "</EchoResult></EchoResponse>";
			}
			return Fault("soap:Client", "Unknown operation.");
		}

		private static string Fault(string code, string message)
		{
			return "<soap:Fault><faultcode>" + code + "</faultcode><faultstring>" + message + "</faultstring></soap:Fault>";
		}

		private void Reply(HttpListenerContext context, string body)
		{
			var bytes = Encoding.UTF8.GetBytes(
				"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNamespace + "\"><soap:Body>"
				+ body + "</soap:Body></soap:Envelope>");
			var response = context.Response;
			response.StatusCode = body.StartsWith("<soap:Fault>") ? 500 : 200;
			response.ContentType = "text/xml; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}
	}
}
