using System;
using System.Configuration;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using LanbeLio.Stubs;
using LanbeLio.Web.Services;

namespace LanbeLio.Example
{
	/// <summary>A client of the LanbeLio web service, sending its requests gzip-compressed.</summary>
	[WebServiceBinding(Namespace = SoapService.Namespace)]
	public class ServiceClient : SoapHttpClientProtocol
	{
		/// <summary>The service's address, from the ServiceUrl setting.</summary>
		public static readonly string ServiceUrl;

		static ServiceClient()
		{
			// Read before the first client is made: under Mono, outside the default AppDomain (as in a test runner),
			// the first SoapHttpClientProtocol puts System.Web's configuration in place, and it has no appSettings.
			ServiceUrl = ConfigurationManager.AppSettings["ServiceUrl"];
		}

		public ServiceClient()
		{
			// The static constructor ran before the base constructor, so the setting was already
			// read, as the comment there requires.
			this.Url = ServiceUrl;
		}

		protected override WebRequest GetWebRequest(Uri uri)
		{
			// Every request, sync or async, goes out gzip-compressed with a Content-Encoding
			// header.
			return new CompressedWebRequest(base.GetWebRequest(uri));
		}

		[SoapDocumentMethod(SoapService.Namespace + "/Login")]
		public void Login(string userName)
		{
			this.Invoke("Login", new object[] { userName });
		}

		[SoapDocumentMethod(SoapService.Namespace + "/Echo")]
		public string Echo(string text)
		{
			return (string)this.Invoke("Echo", new object[] { text })[0];
		}
	}

	/// <summary>Logs the client in whenever the service asks for it.</summary>
	public class LoginProxy : EnsureLoginProxy
	{
		public LoginProxy(Type clientType) : base(clientType)
		{
		}

		protected override void Authenticate()
		{
			Console.WriteLine("Logging in as " + Environment.UserName);
			((ServiceClient)this.GetUnwrappedServer()).Login(Environment.UserName);
		}
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			using (new SoapService(ServiceClient.ServiceUrl))
			{
				var client = (ServiceClient)new LoginProxy(typeof(ServiceClient)).GetTransparentProxy();
				foreach (var text in args)
				{
					Console.WriteLine(client.Echo(text));
				}
			}
		}
	}
}
