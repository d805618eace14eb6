/*
 * Four ways to settle a save conflict: cancel, local, remote, new data.
 */
namespace Rebar.Saving {
	public enum ConflictResolutionType {
		Cancel,
		Local,
		Remote,
		NewData,
	}
}
