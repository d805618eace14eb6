/*
 * Holds a single save game reference passed along when collecting differences.
 */
using Rebar.Util;

namespace Rebar.Saving
{
	public class CollectDifferencesContext
	{
		public ISaveGameBase SaveGame;
		public CollectDifferencesContext()
		{
		}
		
	}
}
