/*
 * Currency kinds that the currency analytics events take as their first argument.
 */
namespace Rebar.Saving {
	public enum CurrencyType {
		Basic,
		Premium,
	}
}
