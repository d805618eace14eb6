/*
 * Top-level save record that adds the player's preferences to the base's identity, metadata, game
 * data and transactions. Preferences are held either as an object or as serialized bytes. The save
 * constructor starts from the object and the deserialization constructor starts from the bytes.
 * The PreferencesBytes and PreferencesData getters convert between the two on demand through the
 * base's ObjectToBytes and BytesToObject, which receive the other field by ref.
 */
using System;
using System.Runtime.Serialization;

using Rebar.Saving;

[Serializable]
public class MainData : MainDataBase<GameData, MergedTransactionDataBase>
{
	PreferencesData preferencesData;
	byte[] preferencesBytes;

	public MainData(SaveGame game, Metadata metadata)
		: base(game.Identity, metadata, game.GameData, game.Transactions)
	{
		preferencesData = game.PreferencesData;
	}

	/// <summary>
	/// Only the bytes are read here; preferencesData stays null until a getter or DeserializeAll
	/// converts them.
	/// </summary>
	public MainData(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{
		preferencesBytes = (byte[]) info.GetValue("PreferencesBytes", typeof(byte[]));
	}

	public byte[] PreferencesBytes
	{
		get
		{
			return ObjectToBytes(preferencesData, ref preferencesBytes);
		}
	}

	public PreferencesData PreferencesData
	{
		get
		{
			return BytesToObject(preferencesBytes, ref preferencesData);
		}
	}

	public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);
		// Reads through the property, so the bytes are produced from the object when only the
		// object exists.
		info.AddValue("PreferencesBytes", PreferencesBytes, typeof(byte[]));
	}

	public override void DeserializeAll()
	{
		base.DeserializeAll();
		BytesToObject<PreferencesData>(preferencesBytes, ref preferencesData);
	}

	public override void ClearDataForDiff()
	{
		// Refuses to drop the object unless its bytes exist, since the bytes would then be the
		// only copy. On a freshly built instance, read PreferencesBytes before calling this.
		if (preferencesBytes == null)
			throw new InvalidOperationException("Clearing data will result in an invalid object without data or bytes for the preferences");

		base.ClearDataForDiff();
		preferencesData = null;
	}

	public override bool DataIdenticalExceptMetadata(MainDataBase<GameData, MergedTransactionDataBase> other)
	{
		var otherData = other as MainData;
		// Preferences are compared by their serialized bytes, and an argument that is not a
		// MainData gives false.
		return base.DataIdenticalExceptMetadata(other)
			&& otherData != null
			&& compareBytes(PreferencesBytes, otherData.PreferencesBytes);
	}
}
