// Stand-in for the SimpleJSON library: the callers only name its namespace.
namespace SimpleJSON {
}
