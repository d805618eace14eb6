/*
 * Exposes a sprite icon kept in slot 0 of the inherited serialized storage.
 */
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config {
public class ItemResources : ResourceScript {
	private const int IconIndex = 0;
	
	public Sprite Icon { get { return FetchItem<Sprite>(IconIndex); } set { StoreItem(IconIndex, value); } }
}
}
