/*
 * Runs the server program as a child dotnet process for the tests, one per test run through the
 * lazily created Shared instance. The constructor finds the repository root, the build
 * configuration and a free loopback port. It passes the URL and a temp data folder through
 * environment variables and blocks until the server prints a line containing "listening on".
 * AddBundle writes files into that data folder, and Stop, hooked to process exit, kills the
 * process tree and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// The server stand-in (stubs/Server, built through the project reference), started once per test run on a free loopback port with its own data folder, stopped when the run ends.
public sealed class ServerStandIn
{
	/// <summary>
	/// Lazy's default mode runs the factory once even when several threads read Shared at the same
	/// time.
	/// </summary>
	static readonly Lazy<ServerStandIn> shared = new Lazy<ServerStandIn>(() => new ServerStandIn());

	readonly Process process;
	readonly ManualResetEventSlim listening = new ManualResetEventSlim();

	public static ServerStandIn Shared
	{
		get { return shared.Value; }
	}

	public string Url { get; private set; }
	public string DataFolder { get; private set; }

	ServerStandIn()
	{
		string root = RepositoryRoot();
		string dll = Path.Combine(root, "stubs", "Server", "bin", Configuration(), "net10.0", "AldedexServer.dll");
		Url = "http://127.0.0.1:" + FreePort();
		DataFolder = Path.Combine(Path.GetTempPath(), "aldedex-server-test-" + Guid.NewGuid().ToString("N"));
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = root, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
		start.ArgumentList.Add(dll);
		start.Environment["ALDEDEX_SERVER"] = Url;
		start.Environment["ALDEDEX_SERVER_DATA"] = DataFolder;
		start.Environment["ALDEDEX_SERVER_EXPIRED"] = "";
		start.Environment["ALDEDEX_SERVER_PARENT"] = Environment.ProcessId.ToString();
		process = Process.Start(start);
		// Output is read asynchronously; the first line containing "listening on" releases the
		// wait below.
		process.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.Contains("listening on")) listening.Set(); };
		// Standard error is read and discarded so that its pipe doesn't fill.
		process.ErrorDataReceived += (sender, e) => { };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => Stop();
		// If 30 seconds pass without that line, the process is stopped and the start fails with
		// the DLL path in the message.
		if (!listening.Wait(TimeSpan.FromSeconds(30))) {
			Stop();
			throw new TimeoutException("The server stand-in did not start: " + dll);
		}
	}

	// A loopback address where nothing listens: the server as a client sees it when it is down.
	public static string UnreachableUrl()
	{
		return "http://127.0.0.1:" + FreePort();
	}

	public void AddBundle(string bucket, string contentName, byte[] bytes)
	{
		string file = Path.Combine(DataFolder, "bundles", bucket, contentName);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, bytes);
	}

	void Stop()
	{
		if (!process.HasExited) {
			// Kill(true) ends the whole process tree, and the wait is capped at 10 seconds.
			process.Kill(true);
			process.WaitForExit(10000);
		}
		// A folder that is still in use or already gone is not an error;
		// DirectoryNotFoundException is an IOException too.
		try { Directory.Delete(DataFolder, true); } catch (IOException) { }
	}

	static int FreePort()
	{
		// Binding port 0 lets the OS pick a free port, which is read back and released.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	static string Configuration()
	{
		// For a base directory like .../tests/bin/Debug/net10.0/, trimming the trailing separator
		// and taking the parent folder's name gives Debug.
		return Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
	}

	static string RepositoryRoot()
	{
		// Walks up from the test binaries until a folder holds src/Aldedex.csproj.
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
			if (File.Exists(Path.Combine(dir.FullName, "src", "Aldedex.csproj"))) {
				return dir.FullName;
			}
		}
		throw new DirectoryNotFoundException("No repository root above " + AppContext.BaseDirectory);
	}
}
