/*
 * Callback shapes for TeamPlay requests, one per Response arity, with typed values passed beside
 * the response.
 */
namespace Rebar.Sauron.TeamPlay
{
    public delegate void TeamPlayCallback(Response response);

    public delegate void TeamPlayCallback<T>(Response<T> response, T value);

    public delegate void TeamPlayCallback<T1, T2>(Response<T1, T2> response, T1 value, T2 value2);
}
