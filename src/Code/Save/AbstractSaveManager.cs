/*
 * Defines the base contract for a save manager. The shared instance sits in a protected static
 * field and is read through AbstractInstance, but nothing here assigns it, so a subclass has to.
 * Subclasses also supply the current save, the backing, saving with optional sync, and loading of
 * recovery data.
 */
using System;
using Rebar.Config;
using Rebar.Util;
using Rebar.Analytics;

namespace Rebar.Saving {
	public abstract class AbstractSaveManager {
		protected static AbstractSaveManager abstractInstance;
		public static AbstractSaveManager AbstractInstance {
			get {return abstractInstance;}
		}

		public abstract ISaveGameBase CurrentSaveGameBase { get; }

		public enum SaveResult {
			Success,
			Error,
			NotRequired,
		}

		public enum SyncResult {
			Success,
			Conflict,
			Failed,
			Error,
		}

		public abstract SaveResult SaveData(bool synchronize, bool force = false, bool wait = false, Action<SyncResult> syncListener = null);
		public abstract SaveBacking Backing { get; protected set; }
		public abstract Error LoadRecoveryData(string data, bool forSupport);

		protected AbstractSaveManager() {
		}
	}
}
