// Stand-in for Unity's device and settings classes (Screen, SystemInfo, QualitySettings, Caching): plain values that the code reads and sets.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 by 720 and 96 dpi in this stub, whereas Unity reports the real screen or
		/// window.
		/// </summary>
		public static int width { get; } = 1280;
		public static int height { get; } = 720;
		public static float dpi { get; } = 96f;

		public static Resolution currentResolution
		{
			get { return new Resolution { width = width, height = height }; }
		}
	}

	public static class SystemInfo
	{
		private static string uniqueIdentifier;

		public static string deviceModel
		{
			get { return "PC"; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		/// <summary>
		/// A random GUID kept in a file under persistentDataPath and made anew when that file is
		/// missing or empty; Unity derives the identifier from the device instead.
		/// </summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (uniqueIdentifier == null) {
					string path = Path.Combine(Application.persistentDataPath, "deviceUniqueIdentifier");
					if (File.Exists(path)) {
						uniqueIdentifier = File.ReadAllText(path).Trim();
					}
					if (string.IsNullOrEmpty(uniqueIdentifier)) {
						uniqueIdentifier = Guid.NewGuid().ToString("N");
						Directory.CreateDirectory(Path.GetDirectoryName(path));
						File.WriteAllText(path, uniqueIdentifier);
					}
				}
				return uniqueIdentifier;
			}
		}
	}

	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2
	}

	public enum ShadowProjection
	{
		CloseFit = 0,
		StableFit = 1
	}

	public enum BlendWeights
	{
		OneBone = 1,
		TwoBones = 2,
		FourBones = 4
	}

	public static class QualitySettings
	{
		private static int level = 0;

		public static string[] names { get; } = new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic", "Custom" };

		public static int pixelLightCount { get; set; } = 1;
		public static int masterTextureLimit { get; set; }
		public static AnisotropicFiltering anisotropicFiltering { get; set; }
		public static int antiAliasing { get; set; }
		public static bool realtimeReflectionProbes { get; set; }
		public static bool billboardsFaceCameraPosition { get; set; }
		public static ShadowProjection shadowProjection { get; set; }
		public static float shadowDistance { get; set; } = 40f;
		public static int shadowCascades { get; set; }
		public static float shadowCascade2Split { get; set; } = 1f / 3f;
		public static Vector3 shadowCascade4Split { get; set; } = new Vector3(0.0667f, 0.2f, 0.467f);
		public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;
		public static int vSyncCount { get; set; } = 1;
		public static float lodBias { get; set; } = 1f;
		public static int maximumLODLevel { get; set; }
		public static int particleRaycastBudget { get; set; } = 256;

		public static int GetQualityLevel()
		{
			return level;
		}

		/// <summary>
		/// Only stores the index and ignores applyExpensiveChanges; none of the settings above
		/// change, whereas Unity switches them all to the chosen level's values.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = index;
		}
	}

	public struct Hash128
	{
		private readonly uint u32_0, u32_1, u32_2, u32_3;

		public bool isValid
		{
			get { return u32_0 != 0 || u32_1 != 0 || u32_2 != 0 || u32_3 != 0; }
		}

		public override string ToString()
		{
			return string.Format("{0:x8}{1:x8}{2:x8}{3:x8}", u32_0, u32_1, u32_2, u32_3);
		}
	}

	public static class Caching
	{
		static readonly HashSet<string> cachedVersions = new HashSet<string>();

		internal static void Remember(string url, int version)
		{
			lock (cachedVersions) {
				cachedVersions.Add(url + "#" + version);
			}
		}

		public static long maximumAvailableDiskSpace { get; } = 4L * 1024 * 1024 * 1024;
		public static long spaceOccupied { get; set; }

		public static long spaceFree
		{
			get { return maximumAvailableDiskSpace - spaceOccupied; }
		}

		public static bool CleanCache()
		{
			lock (cachedVersions) {
				cachedVersions.Clear();
			}
			spaceOccupied = 0;
			return true;
		}

		public static bool IsVersionCached(string url, int version)
		{
			lock (cachedVersions) {
				return cachedVersions.Contains(url + "#" + version);
			}
		}

		/// <summary>
		/// Always false in this stub, as is MarkAsUsed; Unity looks the hash up in its bundle
		/// cache.
		/// </summary>
		public static bool IsVersionCached(string url, Hash128 hash)
		{
			return false;
		}

		public static bool MarkAsUsed(string url, Hash128 hash)
		{
			return false;
		}
	}
}
