/*
 * Reasons an ad failed to load, from no fill to other failures.
 */
namespace Rebar.Sauron {
	public enum AdLoadFailureType {
		NotFilled,
		AdditionalFail,
		MiscFail,
	}
}
