/*
 * Serves one shared clan with ID 1, made in the constructor, for every object ID; no lookup is
 * keyed, and retain and release keep nothing.
 */
using Rebar.Sauron.TeamPlay;
using System;

public class AldedexClanFactory : IClanFactory {
	private Clan DefaultClan;

	public AldedexClanFactory(TeamPlaySession session) {
		this.DefaultClan = new Clan(session, 1, "Default");
	}

	public void Get(ulong objectID, DateTime timeRequirement, object hint, TeamPlayCallback<Clan> callback) {
		if (callback != null) {
			// The first callback argument is passed as null, and the request's time and hint are
			// ignored.
			callback(null, this.DefaultClan);
		}
	}

	public Clan GetCached(ulong objectID) {
		return this.DefaultClan;
	}

	public Clan GetCachedOrCreateNew(ulong objectID) {
		return this.DefaultClan;
	}

	public void Retain(ulong objectID, Clan clan) {
	}

	public bool Release(ulong objectID) {
		// Always false, since no clan is ever held per object.
		return false;
	}
}
