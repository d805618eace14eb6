using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Starts the server stand-in (stubs/Server, built through the project reference) on a free loopback port, with its own data folder; Dispose stops it.
public sealed class ServerStandIn : IDisposable
{
	readonly Process process;
	readonly ManualResetEventSlim listening = new ManualResetEventSlim();
	bool disposed;

	public string Url { get; private set; }
	public string DataFolder { get; private set; }

	public ServerStandIn(string expired = null)
	{
		string root = RepositoryRoot();
		string dll = Path.Combine(root, "stubs", "Server", "bin", Configuration(), "net10.0", "AldedexServer.dll");
		int port;
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Url = "http://127.0.0.1:" + port;
		DataFolder = Path.Combine(Path.GetTempPath(), "aldedex-server-test-" + Guid.NewGuid().ToString("N"));
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = root, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
		start.ArgumentList.Add(dll);
		start.Environment["ALDEDEX_SERVER"] = Url;
		start.Environment["ALDEDEX_SERVER_DATA"] = DataFolder;
		start.Environment["ALDEDEX_SERVER_EXPIRED"] = expired ?? "";
		process = Process.Start(start);
		process.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.Contains("listening on")) listening.Set(); };
		process.ErrorDataReceived += (sender, e) => { };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		if (!listening.Wait(TimeSpan.FromSeconds(30))) {
			Dispose();
			throw new TimeoutException("The server stand-in did not start: " + dll);
		}
	}

	public void AddBundle(string bucket, string contentName, byte[] bytes)
	{
		string file = Path.Combine(DataFolder, "bundles", bucket, contentName);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, bytes);
	}

	public void Dispose()
	{
		if (disposed) {
			return;
		}
		disposed = true;
		if (!process.HasExited) {
			process.Kill(true);
			process.WaitForExit(10000);
		}
		process.Dispose();
		try { Directory.Delete(DataFolder, true); } catch (IOException) { }
	}

	static string Configuration()
	{
		return Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
	}

	static string RepositoryRoot()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
			if (File.Exists(Path.Combine(dir.FullName, "src", "Aldedex.csproj"))) {
				return dir.FullName;
			}
		}
		throw new DirectoryNotFoundException("No repository root above " + AppContext.BaseDirectory);
	}
}
