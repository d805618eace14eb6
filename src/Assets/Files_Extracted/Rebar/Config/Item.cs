/*
 * Describes a configured game item built from a key/value dictionary, and loads its assets by name
 * through a prefab loader. LoadResource keeps one ResourceInfo per resource name. It queues
 * callbacks while a load is pending, so several requests share a single PrefabLoader call, and
 * runs them once the result is stored. Every LoadIcon overload goes through the callback form,
 * which takes the Sprite from an ItemResources component on the loaded prefab. GetResource and
 * Icon only read the cached value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Config {

public class Item {
	public readonly string ID;
	public string Name;
	public readonly string IconResource;
	public string Description;
	public readonly int SortOrder;
	public readonly int NumericID;

	private Dictionary<string, ResourceInfo> resources;

	/// <summary>
	/// The ID comes from "id", falling back to GetDefaultID, and must be non-empty or construction
	/// throws. NumericID falls back to the sort order, so an item at sort order 7 with no
	/// "numericID" key gets 7.
	/// </summary>
	protected Item(Dictionary<string, object> dict, int sortOrder) {
		ID = dict.Get("id", GetDefaultID(dict));
		if (string.IsNullOrEmpty(ID)) {
			throw new System.ArgumentException("ID is missing");
		}
		Name = dict.Get("name", (string)null);
		IconResource = dict.Get("icon", (string)null);
		Description = dict.Get("description", "description not provided");
		SortOrder = sortOrder;
		NumericID = dict.Get<int>("numericID", SortOrder);
	}

	/// <summary>
	/// Returns null here, so unless a subclass overrides it, every item needs an explicit "id"
	/// entry.
	/// </summary>
	protected virtual string GetDefaultID(Dictionary<string, object> dict) {
		return null;
	}

	#region Icon

	/// <summary>
	/// Returns null until LoadIcon has finished, because this only reads the cache and never starts
	/// a load.
	/// </summary>
	public Sprite Icon { get { return GetResource<Sprite>(IconResource); } }

	public void LoadIcon(System.Action<Sprite> callback = null) {
		// Logs and returns null when the prefab lacks ItemResources or an icon, so callers still
		// get their callback, but with a null sprite.
		LoadResource<Sprite>(IconResource, (GameObject loadedObject) => {
			ItemResources resources = loadedObject.GetComponent<ItemResources>();
			if (resources == null || resources.Icon == null) {
				Debug.LogError("Item " + Name + " (" + ID + ") is missing its icon resource.");
				return null;
			}
			return resources.Icon;
		}, (Sprite result) => {
			if (callback != null) {
				callback(result);
			}
		});
	}

	public void LoadIcon(SpriteRenderer target, bool activate = false) {
		LoadIcon((Sprite sprite) => {
			// The target may have been destroyed before the asynchronous load completes, hence
			// Unity's overloaded bool check.
			if (target) {
				target.sprite = sprite;
				if (activate) {
					target.gameObject.SetActive(true);
				}
			}
		});
	}

	public void LoadIcon(UnityEngine.UI.Image target, bool activate = false) {
		LoadIcon((Sprite sprite) => {
			if (target) {
				target.sprite = sprite;
				if (activate) {
					target.gameObject.SetActive(true);
				}
			}
		});
	}

	public void LoadOverrideIcon(UnityEngine.UI.Image target) {
		LoadIcon((Sprite sprite) => {
			if (target) {
				target.overrideSprite = sprite;
			}
		});
	}

	public void LoadIcon(UnityEngine.UI.RawImage target, bool activate = false) {
		LoadIcon((Sprite sprite) => {
			if (target) {
				// RawImage takes a texture, so this uses the sprite's texture, or null when no
				// sprite was loaded.
				target.texture = sprite ? sprite.texture : null;
				if (activate) {
					target.gameObject.SetActive(true);
				}
			}
		});
	}

	public void UnloadIcon() {
		UnloadResource(IconResource);
	}

	#endregion

	/// <summary>
	/// Repeated calls for one name before the load finishes each add a callback but start only one
	/// load; a cached resource fires the callbacks immediately.
	/// </summary>
	protected void LoadResource<T>(string resourceName, Func<GameObject, T> resourceExtractor = null, System.Action<T> callback = null) where T : UnityEngine.Object {
		if (resources == null) {
			resources = new Dictionary<string, ResourceInfo>();
		}
		ResourceInfo info = resources.Get(resourceName, (ResourceInfo)null);
		if (info == null) {
			info = new ResourceInfo();
			resources[resourceName] = info;
		}
		if (callback != null) {
			info.Callback += (obj) => { callback(obj as T); };
		}

		if (info.LoadedResource != null) {
			info.Finish<T>();
		} else if (!info.Loading) {
			info.Loading = true;
			PrefabLoader.Load(resourceName, delegate(GameObject loadedObject) {
				// A null prefab, or an unload that cleared Loading meanwhile, still runs the
				// queued callbacks but caches nothing.
				if (loadedObject == null || !info.Loading) {
					info.Finish<T>();
					return;
				}
				if (resourceExtractor == null) {
					info.LoadedResource = loadedObject;
				} else {
					info.LoadedResource = resourceExtractor(loadedObject);
				}
				info.Finish<T>();
			});
		}
	}

	protected T GetResource<T>(string resourceName) where T : UnityEngine.Object {
		if (resources == null) {
			return null;
		}
		ResourceInfo info = resources.Get(resourceName, (ResourceInfo)null);
		if (info == null) {
			return null;
		}
		return info.LoadedResource as T;
	}

	protected void UnloadResource(string resourceName) {
		if (resources == null) {
			return;
		}
		ResourceInfo info = resources.Get(resourceName, (ResourceInfo)null);
		if (info != null) {
			info.Loading = false;
			info.LoadedResource = null;
			Resources.UnloadAsset(info.LoadedResource);
		}
	}

	public override string ToString() {
		return Name;
	}

	private class ResourceInfo {
		public UnityEngine.Object LoadedResource = null;
		public System.Action<object> Callback = null;
		public bool Loading = false;

		/// <summary>
		/// Callbacks are cleared after running, so each queued callback runs once per Finish.
		/// </summary>
		public void Finish<T>() where T : UnityEngine.Object {
			Loading = false;
			if (Callback != null) {
				Callback(LoadedResource);
			}
			Callback = null;
		}
	}
}
}
