/*
 * Reads a team-play player's stored profile values (experience, tournament counts, caught fish,
 * sponsors, character look) through extension methods, turning raw numbers into game objects and
 * display text. Level, title and rank are all derived from the stored experience value through
 * RaputationCalculator. The avatar methods chain two Facebook Graph requests and report the
 * outcome through a callback, with the UI overload placing the texture on an Image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Rebar;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;

public static class AldedexPlayer {
	public static int GetExperience(this Rebar.Sauron.TeamPlay.Player player) {
		return player.ProfileData.Get("xp", 0);
	}
	
	public static int GetLevel(this Rebar.Sauron.TeamPlay.Player player) {
		return RaputationCalculator.LevelForRaputation(player.GetExperience());
	}
	
	/// <summary>
	/// Level 0 gets the bare title; any other level appends the rank after a dash, giving "title -
	/// rank".
	/// </summary>
	public static string GetTitle(this Rebar.Sauron.TeamPlay.Player player) {
		var level = player.GetLevel();
		if (level == 0) {
			return RaputationCalculator.TitleForLevel(level);
		} else {
			return $"{RaputationCalculator.TitleForLevel(level)} - {RaputationCalculator.RankForLevel(level)}";
		}
	}
	
	public static int GetTournamentsEntered(this Rebar.Sauron.TeamPlay.Player player) {
		return player.ProfileData.Get("entered", 0);
	}
	
	public static int GetTournamentsPlaced(this Rebar.Sauron.TeamPlay.Player player) {
		return player.ProfileData.Get("placed", 0);
	}
	
	public static int GetTournamentsWon(this Rebar.Sauron.TeamPlay.Player player) {
		return player.ProfileData.Get("won", 0);
	}
	
	public static int GetTournamentPoints(this Rebar.Sauron.TeamPlay.Player player) {
		return player.ProfileData.Get("points", 0);
	}
	
	/// <summary>
	/// Entries that are not dictionaries, or whose id is not found in TackleBox's fish table, are
	/// skipped, so the list can be shorter than the stored one; it is empty when ProfileData is
	/// null.
	/// </summary>
	public static List<FishEntry> GetFish(this Rebar.Sauron.TeamPlay.Player player) {
		var result = new List<FishEntry>();
		if (player.ProfileData != null) {
			var fishList = player.ProfileData.GetList("fish");
			foreach (var fishData in fishList) {
				var fishDictionary = fishData as Dictionary<string, object>;
				if (fishDictionary != null) {
					var fishID = fishDictionary.Get<string>("id", null);
					var fish = TackleBox.Instance.Fish.Get(fishID);
					if (fish != null) {
						// A missing level falls back to Medium and a missing scale to 0.
						var level = fishDictionary.Get("level", (int)FishSize.Level.Medium);
						var scale = fishDictionary.Get("scale", 0.0f);
						result.Add(new FishEntry(fish, new FishSize((FishSize.Level)level, scale)));
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The stored value is a bit mask over all sponsorships ordered by SortOrder: the item at
	/// sorted position i is kept when bit i is set, so with positions 0 and 2 set only the first
	/// and third sponsorships come back.
	/// </summary>
	public static IEnumerable<Sponsorship> GetSponsors(this Rebar.Sauron.TeamPlay.Player player) {
		var sponsors = player.ProfileData.Get("sponsors", 0UL);
		return TackleBox.Instance.Inventory.GetItems<Sponsorship>().OrderBy((Sponsorship e) => e.SortOrder).Where((sponsor, index) => sponsors.IsBitSet(index));
	}
	
	public static PlayerData.PlayerCharacterType GetCharacter(this Rebar.Sauron.TeamPlay.Player player) {
		return (PlayerData.PlayerCharacterType)player.ProfileData.Get("character", 0);
	}
	
	public static PlayerData.PlayerSkinColor GetSkin(this Rebar.Sauron.TeamPlay.Player player) {
		return (PlayerData.PlayerSkinColor)player.ProfileData.Get("skin", 0);
	}
	
	/// <summary>
	/// The callback gets null when social images are off, on either request's error, on an
	/// unreadable reply, or when the picture is only a silhouette.
	/// </summary>
	public static void FetchFacebookAvatar(this Rebar.Sauron.TeamPlay.Player player, Rect rect, Action<Texture2D> callback) {
		if (!player.DisplaySocialImage) {
			callback(null);
			return;
		}
		string id;
		// The local player is addressed as "me" in the Graph path; other players need their stored
		// Facebook ID.
		if (player is LocalPlayer) {
			id = "me";
		} else {
			id = player.GetSocialNetworkID(SocialNetwork.Facebook);
		}
		
		// The first request asks only whether the picture is a silhouette; redirect=false makes
		// the reply data rather than the image itself.
		FB.API("/" + id + "/picture?redirect=false&fields=is_silhouette", HttpMethod.GET, delegate(IGraphResult statusResponse) {
			if (!string.IsNullOrEmpty(statusResponse.Error)) {
				Debug.LogWarning("Unable to request profile picture state: " + statusResponse.Error);
				callback(null);
				return;
			}
			
			IDictionary<string, object> resultDictionary = statusResponse.ResultDictionary;
			if (resultDictionary == null) {
				Debug.Log("Facebook returned unreadable text: " + statusResponse.RawResult);
				callback(null);
			} else {
				// A missing "data" entry becomes an empty dictionary, so is_silhouette reads as
				// false and the picture is still requested.
				var data = resultDictionary.Get<IDictionary<string, object>, string, object>("data", null) ?? new Dictionary<string, object>();
				var isSilhouette = data.Get("is_silhouette", false);
				if (!isSilhouette) {
					// The size is truncated to whole pixels, so a 63.8 by 63.8 rect asks for 63 by
					// 63.
					FB.API("/" + id + "/picture?width=" + (int)rect.width + "&height=" + (int)rect.height, HttpMethod.GET, delegate(IGraphResult imageResponse) {
						if (!string.IsNullOrEmpty(imageResponse.Error)) {
							Debug.LogWarning("Unable to request profile picture: " + imageResponse.Error);
						} else if (imageResponse.Texture == null) {
							Debug.Log("Facebook returned invalid picture: " + imageResponse.RawResult);
						} else {
							callback(imageResponse.Texture);
							return;
						}
						
						// Only the local player falls back to GameServices.LoadPlayerAvatar, which
						// gets the same callback, after the Facebook picture fails.
						if (player is LocalPlayer) {
							GameServices.LoadPlayerAvatar(callback);
						} else {
							callback(null);
						}
					});
				} else {
					callback(null);
				}
			}
		});
	}
	
	/// <summary>
	/// The pixel-adjusted rect makes the request match the image's on-screen size.
	/// </summary>
	public static void FetchFacebookAvatar(this Rebar.Sauron.TeamPlay.Player player, UnityEngine.UI.Image image, Action<bool> resultCallback = null) {
		player.FetchFacebookAvatar(image.GetPixelAdjustedRect(), (Texture2D tex) => {
			// The image check uses Unity's object test, so a destroyed Image is left alone while
			// resultCallback still reports whether a texture arrived.
			if (tex != null && image) {
				image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			}
			if (resultCallback != null) {
				resultCallback(tex != null);
			}
		});
	}
}
