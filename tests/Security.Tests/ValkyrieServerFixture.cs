using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Valkyrie.WebApiProvider;
using Valkyrie.WebApiProvider.Contracts;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// The web-service stand-in hosted in the test process on 127.0.0.1 and a free port, with a provider pointed at it.
	/// </summary>
	public sealed class ValkyrieServerFixture : IDisposable
	{
		readonly WebApplication _app;

		public ValkyrieServerFixture()
		{
			_app = ValkyrieServerHost.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
			_app.Start();
			BaseUri = new Uri(_app.Urls.First().TrimEnd('/') + "/");
			Provider = new ValkyrieWebApiProvider();
			Provider.SetBaseUri(BaseUri);
		}

		public Uri BaseUri { get; }
		public ValkyrieWebApiProvider Provider { get; }

		/// <summary>Registers a new machine id and returns its API key.</summary>
		public string NewApiKey() => Provider.RegisterWithMachineId(new RegisterWithMachineIdRequest { MachineId = Guid.NewGuid().ToString() }).Key;

		public void Dispose()
		{
			_app.StopAsync().Wait();
			_app.DisposeAsync().AsTask().Wait();
		}
	}

	[CollectionDefinition(Name)]
	public class ValkyrieServerCollection : ICollectionFixture<ValkyrieServerFixture>
	{
		public const string Name = "ValkyrieServer";
	}
}
