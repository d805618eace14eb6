// Stands in for the game's servers (Sauron session, inbox, house ads, content tokens and bundles, game-data transfer, config download, team play, Cognito identities and sync) on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace AldedexServer {

public sealed class Settings {
	public string Url = Environment.GetEnvironmentVariable("ALDEDEX_SERVER") ?? "http://127.0.0.1:8642";
	public string DataFolder = Environment.GetEnvironmentVariable("ALDEDEX_SERVER_DATA") ?? Path.Combine(Path.GetTempPath(), "aldedex-server");
	public string EncryptionKey = SharedSettings.EncryptionKey;
	public string Expired = NullIfEmpty(Environment.GetEnvironmentVariable("ALDEDEX_SERVER_EXPIRED"));
	public string RepositoryRoot = FindRepositoryRoot();
	public string GameAssembly = Environment.GetEnvironmentVariable("ALDEDEX_GAME_ASSEMBLY");

	public Settings() {
		if (GameAssembly == null && RepositoryRoot != null) {
			GameAssembly = Path.Combine(RepositoryRoot, "src", "bin", "Debug", "net10.0", "Aldedex.dll");
		}
	}

	private static string NullIfEmpty(string value) {
		return string.IsNullOrEmpty(value) ? null : value;
	}

	private static string FindRepositoryRoot() {
		foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory }) {
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
				if (File.Exists(Path.Combine(dir.FullName, "src", "Aldedex.csproj"))) {
					return dir.FullName;
				}
			}
		}
		return null;
	}
}

public static class Program {
	public static void Main(string[] args) {
		Settings settings = new Settings();
		ExitWithParent();
		ServerState state = ServerState.Load(settings.DataFolder);
		JsonObject serverFile = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server.json"))).AsObject();
		Configurations configurations = new Configurations(settings.DataFolder, settings.RepositoryRoot == null ? null : Path.Combine(settings.RepositoryRoot, "src", "Resources"));
		SauronService sauron = new SauronService(state, serverFile, configurations, settings);
		ContentService content = new ContentService(Path.Combine(settings.DataFolder, "bundles"));
		TeamPlayBridge teamPlay = new TeamPlayBridge(settings.GameAssembly);
		CognitoService cognito = new CognitoService(settings.DataFolder);

		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(args);
		builder.Logging.ClearProviders();
		WebApplication app = builder.Build();
		app.Urls.Add(settings.Url);
		app.Run(context => Handle(context, sauron, content, configurations, teamPlay, cognito));
		app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Aldedex server stand-in listening on " + settings.Url + " (state in " + settings.DataFolder + ")"));
		app.Run();
	}

	// A test run that starts the stand-in names itself in ALDEDEX_SERVER_PARENT, so the stand-in never outlives it.
	private static void ExitWithParent() {
		int parentID;
		if (int.TryParse(Environment.GetEnvironmentVariable("ALDEDEX_SERVER_PARENT"), out parentID)) {
			try {
				Process parent = Process.GetProcessById(parentID);
				parent.EnableRaisingEvents = true;
				parent.Exited += (sender, e) => Environment.Exit(0);
			} catch (ArgumentException) {
				Environment.Exit(0);
			}
		}
	}

	private static async Task Handle(HttpContext context, SauronService sauron, ContentService content, Configurations configurations, TeamPlayBridge teamPlay, CognitoService cognito) {
		HttpRequest request = context.Request;
		string path = request.Path.Value ?? "/";
		byte[] body = await ReadBody(request);
		string summary;
		int status = 200;
		byte[] reply;
		string contentType = "application/octet-stream";

		if (request.Method == "POST" && path == "/sessionControl") {
			reply = sauron.SessionControl(body, out summary);
		} else if (request.Method == "POST" && path == "/inbox") {
			reply = Text(sauron.Inbox(body, out summary), out contentType);
		} else if (request.Method == "POST" && path == "/ad") {
			reply = Text(sauron.Ads(body, out summary), out contentType);
		} else if (request.Method == "POST" && path == "/uploadGameData") {
			reply = Text(sauron.UploadGameData(body, out summary), out contentType);
		} else if (request.Method == "POST" && path == "/downloadGameData") {
			reply = sauron.DownloadGameData(body, out summary);
		} else if (request.Method == "POST" && path == "/content") {
			reply = Text(content.Token(await ReadForm(request, body), out summary), out contentType);
		} else if (request.Method == "GET" && path.StartsWith("/bundles/")) {
			reply = content.Bundle(path.Substring("/bundles/".Length));
			summary = reply == null ? "no such bundle" : reply.Length + " bytes";
		} else if (path.StartsWith("/configuration/")) {
			string file = path.Substring("/configuration/".Length).Replace('+', ' ');
			reply = configurations.Download(file);
			summary = reply == null ? "no such configuration file" : reply.Length + " bytes";
		} else if (path.StartsWith("/cognito/")) {
			reply = Text(cognito.Answer(request.Method, path.Substring("/cognito/".Length), body, out status, out summary), out contentType);
		} else if (request.Method == "POST" && path.StartsWith("/teamPlay/")) {
			reply = teamPlay.Answer(TeamPlayURL(request, path), body, Headers(request), out string error);
			if (!string.IsNullOrEmpty(error)) {
				status = StatusCodes.Status503ServiceUnavailable;
				reply = Text(error, out contentType);
				contentType = "text/plain; charset=utf-8";
				summary = error;
			} else {
				summary = (reply?.Length ?? 0) + " bytes";
			}
		} else {
			reply = null;
			summary = "nothing here";
		}

		if (reply == null) {
			status = StatusCodes.Status404NotFound;
			reply = Encoding.UTF8.GetBytes("Not found: " + request.Method + " " + path);
			contentType = "text/plain; charset=utf-8";
		}
		Console.WriteLine(request.Method + " " + path + " -> " + status + " " + summary);
		context.Response.StatusCode = status;
		context.Response.ContentType = contentType;
		context.Response.ContentLength = reply.Length;
		await context.Response.Body.WriteAsync(reply);
	}

	private static byte[] Text(string text, out string contentType) {
		contentType = "application/json; charset=utf-8";
		return Encoding.UTF8.GetBytes(text);
	}

	private static async Task<byte[]> ReadBody(HttpRequest request) {
		if (request.HasFormContentType && request.ContentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)) {
			return new byte[0];
		}
		using (MemoryStream body = new MemoryStream()) {
			await request.Body.CopyToAsync(body);
			return body.ToArray();
		}
	}

	private static async Task<IDictionary<string, string>> ReadForm(HttpRequest request, byte[] body) {
		Dictionary<string, string> form = new Dictionary<string, string>();
		if (request.HasFormContentType && request.ContentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)) {
			foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> field in await request.ReadFormAsync()) {
				form[field.Key] = field.Value.ToString();
			}
		} else {
			foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> field in QueryHelpers.ParseQuery(Encoding.UTF8.GetString(body))) {
				form[field.Key] = field.Value.ToString();
			}
		}
		return form;
	}

	private static string TeamPlayURL(HttpRequest request, string path) {
		string host = request.Host.Host;
		if (!host.EndsWith(".teamplay.valdarel.com")) {
			host = "aldedex.teamplay.valdarel.com";
		}
		return "https://" + host + path;
	}

	private static Dictionary<string, string> Headers(HttpRequest request) {
		Dictionary<string, string> headers = new Dictionary<string, string>();
		foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> header in request.Headers) {
			headers[header.Key] = header.Value.ToString();
		}
		return headers;
	}
}

}
