using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The tests share the process-wide settings (AppConfig) and open windows, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BralaNex.Tests
{
	/// <summary>
	/// Starts the API stand-in on a free loopback port with its data in a temporary folder, and
	/// stops it when the tests that share it are done.
	/// </summary>
	public class ApiServerFixture : IDisposable
	{
		private readonly Process _server;
		private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "bralanex-api-" + Guid.NewGuid().ToString("N"));

		public string Url { get; }

		public ApiServerFixture()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Url = $"http://127.0.0.1:{port}";

			var root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "BralaNex.slnx")))
				root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
			var dll = Path.Combine(root, "stubs", "ApiServer", "bin", "Debug", "net10.0", "ApiServer.dll");

			_server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --data \"{_dataDir}\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			});
			_server.OutputDataReceived += (s, e) => { };
			_server.ErrorDataReceived += (s, e) => { };
			_server.BeginOutputReadLine();
			_server.BeginErrorReadLine();

			using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
			{
				for (var tries = 0; ; tries++)
				{
					try
					{
						if (client.GetAsync(Url + "/api/v1/health").Result.IsSuccessStatusCode)
							return;
					}
					catch (Exception) when (tries < 60 && !_server.HasExited)
					{
					}
					if (tries >= 60 || _server.HasExited)
						throw new InvalidOperationException("The API stand-in did not start at " + Url);
					Thread.Sleep(500);
				}
			}
		}

		public void Dispose()
		{
			if (!_server.HasExited)
				_server.Kill();
			_server.WaitForExit(5000);
			_server.Dispose();
			if (Directory.Exists(_dataDir))
				Directory.Delete(_dataDir, true);
		}
	}
}
