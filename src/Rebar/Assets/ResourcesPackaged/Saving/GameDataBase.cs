namespace Rebar.Saving
{
	/// <summary>
	/// This is the base class for all game-specific save data.
	/// It represents the contents of a player's profile save file.
	/// 
	/// Note that all fields within must be understood by the ReflectionSerializable module
	/// before Serialization is attempted.
	/// </summary>
	public class GameDataBase : ReflectionSerializable
	{
		public ExpirableData Expirables;
		public InventoryData Inventory;
		public CurrencyData Currency;

		public GameDataBase() : base()
		{
			Expirables = new ExpirableData ();
			Currency = new CurrencyData ();
			Inventory = new InventoryData ();
		}
	}
}
