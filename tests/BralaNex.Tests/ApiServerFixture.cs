using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BralaNex.Tests
{
	/// <summary>
	/// Starts the API stand-in on a free loopback port with an empty data folder.
	/// </summary>
	public sealed class ApiServerFixture : IDisposable
	{
		private readonly Process _server;
		private readonly string _dataDir = Path.Combine(Path.GetTempPath(), $"bralanex-api-{Guid.NewGuid():N}");

		public string Url { get; }

		public ApiServerFixture()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
			listener.Stop();

			string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
			_server = Process.Start(new ProcessStartInfo("dotnet",
				$"\"{Path.Combine(root, "stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll")}\" --urls {Url} --data \"{_dataDir}\"")
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			_server.OutputDataReceived += (s, e) => { };
			_server.BeginOutputReadLine();

			using var client = new HttpClient();
			for (int i = 0; i < 100; i++)
			{
				try
				{
					if (client.GetAsync(Url + "/api/v1/health").Result.IsSuccessStatusCode)
						return;
				}
				catch (AggregateException) { }
				Thread.Sleep(200);
			}
			throw new InvalidOperationException("The API stand-in did not start.");
		}

		public void Dispose()
		{
			_server.Kill();
			_server.WaitForExit();
			Directory.Delete(_dataDir, true);
		}
	}
}
