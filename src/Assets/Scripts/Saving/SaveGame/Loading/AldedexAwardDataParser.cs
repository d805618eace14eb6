/*
 * Extends award parsing for this game in two places. A static constructor wraps the existing
 * AwardEntry deserializer so that dictionaries with an "AldedexType" key become this game's entry
 * types. All other dictionaries still go to the earlier deserializer. After the base parse,
 * ConstructFromDictionary adds reputation, tournament points, basic-currency percent and
 * durability entries read from short keys.
 */
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

public class AldedexAwardDataParser : AwardDataParser
{
	static AldedexAwardDataParser()
	{
		// Captured before it is replaced, so that entries without the game's type key still reach
		// the earlier deserializer.
		var rebarDeserializer = ReflectionSerialization.GetDeserializer<AwardEntry>();
		ReflectionSerialization.SetDeserializer<AwardEntry>(obj =>
			{
				Dictionary<string, object> dict = (Dictionary<string, object>)obj;
				if (dict.ContainsKey("AldedexType"))
				{
					// A missing key or an unreadable value falls back to Raputation.
					AldedexAwardType type = dict.GetValueType<AldedexAwardType>("AldedexType", AldedexAwardType.Raputation);
					object entry = null;
					switch(type)
					{
						case AldedexAwardType.Durability: entry = new AwardEntryDurability(); break;
						case AldedexAwardType.Raputation: entry = new AwardEntryRaputation(); break;
						case AldedexAwardType.TournamentPoints: entry = new AwardEntryTournamentPoints(); break;
					}
					ReflectionSerialization.Deserialize(entry, new ReflectionDeserializer(dict));
					return entry;
				}
				else if (rebarDeserializer != null)
				{
					return rebarDeserializer(obj);
				}
				return null;
			}
		);
	}

	public override AwardData ConstructFromDictionary(Dictionary<string, object> awardsObj)
	{
		AwardData data = base.ConstructFromDictionary(awardsObj);
		// A missing key reads as 0, and the extension methods add nothing for non-positive
		// amounts.
		data.AddRaputation(awardsObj.GetValueType<int>("rap", 0));
		data.AddTournamentPoints(awardsObj.GetValueType<int>("pts", 0));
		data.AddBasicCurrencyPercent(awardsObj.GetValueType<int>("bpc", 0));
		if (awardsObj.ContainsKey("dur"))
		{
			// Elements may be dictionaries with "id" and "amt", or plain id strings that each
			// count as one.
			List<object> durObjs = awardsObj.GetList<string>("dur", ',');
			foreach (object obj in durObjs)
			{
				string id;
				int amt;
				if (obj is Dictionary<string, object>)
				{
					var dict = (Dictionary<string, object>)obj;
					id = dict.Get("id", string.Empty);
					amt = dict.GetValueType<int>("amt", 1);
				}
				else if (obj is string)
				{
					id = obj.ToString();
					amt = 1;
				}
				else
				{
					// Elements of any other kind are skipped without adding an entry.
					continue;
				}

				data.AddDurability(id, amt);
			}
		}
		return data;
	}
}
