/*
 * Callback that chooses how to resolve a conflict between a local and a remote record.
 */
namespace Rebar.Saving {
	public delegate ConflictResolution ConflictHandler(string localRecord, string remoteRecord, string conflictKey);
}
