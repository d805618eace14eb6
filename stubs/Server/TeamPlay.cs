// Stands in for the game's servers: /teamPlay/<api>, answered by the game's own TestTeamPlayServer (src/Solrofen_TI_Dev), loaded from the game's built assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace AldedexServer {

public sealed class TeamPlayBridge {
	private readonly string assemblyPath;
	private readonly object serverLock = new object();
	private object server;
	private MethodInfo prepareResponse;

	public TeamPlayBridge(string assemblyPath) {
		this.assemblyPath = assemblyPath;
	}

	// Hands the request to TestTeamPlayServer.PrepareResponse(url, body, headers) and returns its TestResponse's Bytes, or its Error.
	public byte[] Answer(string url, byte[] body, Dictionary<string, string> headers, out string error) {
		lock (serverLock) {
			if (server == null) {
				try {
					error = Load();
				} catch (Exception ex) {
					server = null;
					error = "Could not start TestTeamPlayServer: " + ex.Message;
				}
				if (error != null) {
					return null;
				}
			}
			object response;
			try {
				response = prepareResponse.Invoke(server, new object[] { url, body, headers });
			} catch (TargetInvocationException ex) {
				error = "TestTeamPlayServer failed: " + ex.InnerException;
				return null;
			}
			Type type = response.GetType();
			error = (string)type.GetProperty("Error").GetValue(response);
			return (byte[])type.GetProperty("Bytes").GetValue(response);
		}
	}

	private string Load() {
		if (assemblyPath == null || !File.Exists(assemblyPath)) {
			return "The game's assembly is not built (looked for " + assemblyPath + "); team play is answered by its TestTeamPlayServer";
		}
		AssemblyDependencyResolver resolver = new AssemblyDependencyResolver(assemblyPath);
		AssemblyLoadContext context = new AssemblyLoadContext("Aldedex");
		context.Resolving += (ctx, name) => {
			string path = resolver.ResolveAssemblyToPath(name);
			return path == null ? null : ctx.LoadFromAssemblyPath(path);
		};
		Assembly game = context.LoadFromAssemblyPath(assemblyPath);
		Type serverType = game.GetType("TestTeamPlayServer");
		if (serverType == null) {
			return "The game's assembly has no TestTeamPlayServer yet";
		}
		prepareResponse = serverType.GetMethod("PrepareResponse", new Type[] { typeof(string), typeof(byte[]), typeof(Dictionary<string, string>) });
		if (prepareResponse == null) {
			return "TestTeamPlayServer has no PrepareResponse(string, byte[], Dictionary<string, string>)";
		}
		server = Activator.CreateInstance(serverType);
		return null;
	}
}

}
