/*
 * Runs the example ServiceClient against a SoapService listening on the configured ServiceUrl.
 * xUnit creates a new instance per test, so each test gets a fresh service with no login and a
 * zero count, and Dispose closes its listener afterwards. The client is LoginProxy's transparent
 * proxy, so a call refused for want of a login goes through Authenticate first.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using LanbeLio.Example;
using LanbeLio.Stubs;
using Xunit;

namespace LanbeLio.Tests
{
	/// <summary>The example's client, through its login proxy, against a new stand-in service for each test.</summary>
	public class SoapClientTests : IDisposable
	{
		private static readonly string Url = ServiceClient.ServiceUrl;
		private SoapService _service = new SoapService(Url);
		private ServiceClient _client = (ServiceClient)new LoginProxy(typeof(ServiceClient)).GetTransparentProxy();

		public void Dispose()
		{
			this._service.Dispose();
		}

		[Fact]
		public void RequestGoesOutCompressedAndTheAnswerComesBack()
		{
			Assert.Equal("hello", this._client.Echo("hello"));
			// The service saw "gzip" and decompressed the body before answering, so the request
			// went out compressed.
			Assert.Equal("gzip", this._service.LastContentEncoding);
		}

		[Fact]
		public void FirstCallLogsInOnceAndIsMadeAgain()
		{
			Assert.Equal("one", this._client.Echo("one"));
			// The service faults Echo until Login succeeds; a correct echo with one login means
			// the proxy logged in and repeated the call, and the second call needs no new login.
			Assert.Equal(1, this._service.Logins);
			Assert.Equal("two", this._client.Echo("two"));
			Assert.Equal(1, this._service.Logins);
		}

		[Fact]
		public void OtherFaultsPassThroughAndOnlyMarshalByRefObjectsAreProxied()
		{
			// An empty user name draws a soap:Client fault, which reaches the caller unchanged,
			// and Logins stays 0.
			var fault = Assert.ThrowsAny<SoapException>(() => this._client.Login(""));
			Assert.Equal(SoapException.ClientFaultCode, fault.Code);
			Assert.Equal(0, this._service.Logins);

			Assert.Throws<ArgumentException>(() => new LoginProxy(typeof(string)));
		}

		[Fact]
		public void TraceLogHoldsRequestAndResponse()
		{
			// The trace log sits under LocalApplicationData in a LanbeLio folder.
			var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"LanbeLio\");
			var log = Path.Combine(folder, "soaplog.txt");
			// The log may hold earlier runs, so only what this call appends, from the old length
			// on, is checked.
			var start = File.Exists(log) ? new FileInfo(log).Length : 0;

			new ServiceClient().Login("tracer");

			string added;
			using (var file = File.OpenRead(log))
			{
				file.Position = start;
				added = new StreamReader(file).ReadToEnd();
			}
			// Both entries share this header: an "at" line, then Url and Action lines, with \r?
			// accepting either line ending.
			var header = @"at [^\n]+\nUrl: " + Regex.Escape(Url) + @"\r?\nAction: urn:LanbeLio.Service/Login\r?\n";
			// Singleline lets . cross lines, and [^-]*$ requires no further hyphen after the
			// response, so no later entry follows.
			Assert.Matches(new Regex(
				"^-----SoapRequest " + header + ".*<userName>tracer</userName>.*"
				+ "-----SoapResponse " + header + @"Content-encoding: \r?\nContent-type: text/xml[^\n]*\nException: \(none\)\r?\n.*<LoginResponse [^-]*$",
				RegexOptions.Singleline), added);

			// Calls traced at the same time on different threads, each with its own extension, all go through.
			ServicePointManager.FindServicePoint(new Uri(Url)).ConnectionLimit = 8;
			// Sixteen logins over up to eight connections; the test passes if none throws.
			Parallel.For(0, 16, i => new ServiceClient().Login("tracer"));
		}
	}
}
