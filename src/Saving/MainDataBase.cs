/*
 * Holds one save as four sections: metadata, identity, game data and merged transactions. Each
 * section is kept as an object, as UTF-8 JSON bytes, or both. Each accessor fills the missing side
 * lazily from the other and then returns the cached value, so bytes computed once are not
 * refreshed when the object changes later unless they are cleared. The serialization constructor
 * loads only bytes, and objects are built on first access. GetObjectData writes the bytes,
 * serializing any section that has only an object.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Rebar.Saving
{
	[Serializable]
	public class MainDataBase<TGameData, TMergedTransactionData> : ISerializable
		where TGameData: GameDataBase
		where TMergedTransactionData: MergedTransactionDataBase
	{
		/// <summary>Versioning data about the identity and gamedata in this save.</summary>
		Metadata metadata;
		byte[] metaBytes;

		/// <summary>Data with which to look up this save / user.</summary>
		IdentityData identityData;
		byte[] identityBytes;

		/// <summary>Data specific to overall game state, executing a variety of game-specific functions and with significant replay value.</summary>
		TGameData gameData;
		byte[] gameBytes;

		/// <summary>Record of all transactions with Sauron -- to enable merging.</summary>
		TMergedTransactionData transactionData;
		byte[] transactionBytes;
		
		/// <summary>
		/// Used by the runtime serializer. The objects stay null here and are built from the bytes
		/// on first access.
		/// </summary>
		public MainDataBase(SerializationInfo info, StreamingContext context)
		{
			metaBytes = (byte[]) info.GetValue("MetaBytes", typeof(byte[]));
			identityBytes = (byte[]) info.GetValue("IdentityBytes", typeof(byte[]));
			gameBytes = (byte[]) info.GetValue("GameBytes", typeof(byte[]));
			transactionBytes = (byte[]) info.GetValue("TransactionBytes", typeof(byte[]));
		}

		/// <summary>
		/// Starts with objects only; the bytes are produced the first time a byte accessor is
		/// called.
		/// </summary>
		public MainDataBase(IdentityData identity, Metadata meta, TGameData game, TMergedTransactionData transactions)
		{
			identityData = identity;
			metadata = meta;
			gameData = game;
			transactionData = transactions;
		}

		#region Bytes and object accessors

		public byte[] MetaBytes
		{
			get
			{
				return ObjectToBytes(metadata, ref metaBytes);
			}
		}

		public Metadata Metadata
		{
			get
			{
				return BytesToObject(metaBytes, ref metadata);
			}
		}
		
		public byte[] IdentityBytes
		{
			get
			{
				return ObjectToBytes(identityData, ref identityBytes);
			}
		}

		public IdentityData IdentityData
		{
			get
			{
				return BytesToObject(identityBytes, ref identityData);
			}
		}
		
		public byte[] GameBytes
		{
			get
			{
				return ObjectToBytes(gameData, ref gameBytes);
			}
		}

		public TGameData GameData
		{
			get
			{
				return BytesToObject(gameBytes, ref gameData);
			}
		}
		
		public byte[] TransactionBytes
		{
			get
			{
				return ObjectToBytes(transactionData, ref transactionBytes);
			}
		}

		public TMergedTransactionData TransactionData
		{
			get
			{
				return BytesToObject(transactionBytes, ref transactionData);
			}
		}

		#endregion

		// Utility
		
		protected T BytesToObject<T>(byte[] bytes, ref T obj) where T: class
		{
			// A non-null object always wins, so the bytes are decoded only when no object exists
			// yet.
			if (obj == null)
			{
				var json = System.Text.Encoding.UTF8.GetString(bytes);
				obj = ReflectionDeserializer.DeserializeFromJSON<T>(json);
			}
			return obj;
		}
		
		protected byte[] ObjectToBytes<T>(T obj, ref byte[] bytes)
		{
			// Existing bytes are likewise returned as they are, even if the object has changed
			// since.
			if (bytes == null)
			{
				string json = ReflectionSerializer.SerializeToJSON(obj);
				bytes = System.Text.Encoding.UTF8.GetBytes(json);
			}
			return bytes;
		}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("MetaBytes", MetaBytes, typeof(byte[]));
			info.AddValue("IdentityBytes", IdentityBytes, typeof(byte[]));
			info.AddValue("GameBytes", GameBytes, typeof(byte[]));
			info.AddValue("TransactionBytes", TransactionBytes, typeof(byte[]));
		}

		public virtual void DeserializeAll()
		{
			// Builds every section from its bytes now instead of on first access. Sections that
			// already have objects are left alone.
			BytesToObject<Metadata>(metaBytes, ref metadata);
			BytesToObject<IdentityData>(identityBytes, ref identityData);
			BytesToObject<TMergedTransactionData>(transactionBytes, ref transactionData);
			BytesToObject<TGameData>(gameBytes, ref gameData);
		}

		#region Validation

		public virtual void ClearBytesForMerge()
		{
			// Dropping the identity and transaction bytes makes their next byte access
			// re-serialize the current objects, so those objects must exist.
			if (identityData == null || transactionData == null)
				throw new InvalidOperationException("Clearing bytes will result in an invalid object without data or bytes for one of identity or transactions");

			identityBytes = null;
			transactionBytes = null;
		}

		public virtual void ClearDataForDiff()
		{
			// Dropping the objects leaves the bytes as the only copy, so all three must be
			// present. Metadata is not touched.
			if (identityBytes == null || gameBytes == null || transactionBytes == null)
				throw new InvalidOperationException("Clearing data will result in an invalid object without data or bytes for one of identity, game or transactions");

			identityData = null;
			gameData = null;
			transactionData = null;
		}

		/// Compare bytes for overall equality.  This always serializes, so performance is not very good.
		public virtual bool DataIdenticalExceptMetadata(MainDataBase<TGameData, TMergedTransactionData> other)
		{
			if (other == null) return false;
			// The comparison goes through the byte accessors, so any section holding only an
			// object is serialized and cached first. Metadata is excluded.
			return
				compareBytes(IdentityBytes, other.IdentityBytes) &&
				compareBytes(GameBytes, other.GameBytes) &&
				compareBytes(TransactionBytes, other.TransactionBytes);
		}

		protected bool compareBytes(byte[] b1, byte[] b2)
		{
			// Arrays of different length differ at once; otherwise the bytes are compared one by
			// one.
			if (b1.Length != b2.Length) return false;
			for (int i = 0; i < b1.Length; ++i)
				if (b1[i] != b2[i])
					return false;
			return true;
		}
		#endregion
	}
}
