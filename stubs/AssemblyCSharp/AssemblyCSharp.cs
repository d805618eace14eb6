// Stand-in for Unity's Assembly-CSharp: the ad adapters look up the ad SDKs as "Type, Assembly-CSharp", which here is the game's own assembly.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static class AssemblyCSharp {
#pragma warning disable CA2255
	[ModuleInitializer]
#pragma warning restore CA2255
	internal static void Register() {
		AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
			new AssemblyName(args.Name).Name == "Assembly-CSharp" ? typeof(AssemblyCSharp).Assembly : null;
	}
}
