/*
 * Four size categories for a user, with None as the default value.
 */
namespace Rebar.Sauron {

public enum UserSizeCategory {
	None,
	Small,
	Medium,
	Large,
}

}
