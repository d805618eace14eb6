/*
 * Holds an ErrorType and optional detail text. It is built either from a server payload, which is
 * parsed into type and detail, or directly from a type plus detail text or an exception. ToString
 * prints the type alone or "Type: Detail".
 */
using System;

namespace Rebar.Sauron.TeamPlay
{
    public enum ErrorType
    {
        NoError,
        BadRequest,
        BadResponse,
        ServerError,
        NetworkError,
        DatabaseUnavailable,
        TeamPlayUnavailable,
        Disabled,
        TournamentsNotFound,
        PlayerNotFound,
        PlayerAlreadyExists,
        PlayerAlreadyInTournament,
    }

    public class Error
    {
        /// <summary>
        /// Reads an error object from the server: the error type's name or number, optionally
        /// followed by ": " and a detail message.
        /// </summary>
        public Error(string serverPayload)
        {
            // A null payload is treated as empty. Parsing then fails, giving ServerError with an
            // empty detail.
            string payload = serverPayload ?? string.Empty;
            int separator = payload.IndexOf(':');
            // The payload splits at the first colon, and the type part is trimmed and matched
            // case-insensitively, so "playerNotFound : x" gives PlayerNotFound with detail "x".
            string typeName = (separator < 0 ? payload : payload.Substring(0, separator)).Trim();
            ErrorType type;
            // TryParse accepts any integer text, so IsDefined is needed. "42" parses but is not a
            // member, so it falls to ServerError with the whole payload as detail.
            if (Enum.TryParse(typeName, true, out type) && Enum.IsDefined(typeof(ErrorType), type))
            {
                this.Type = type;
                this.Detail = separator < 0 ? null : payload.Substring(separator + 1).Trim();
            }
            else
            {
                this.Type = ErrorType.ServerError;
                this.Detail = payload;
            }
        }

        public Error(ErrorType type) : this(type, (string)null)
        {
        }

        public Error(ErrorType type, string detail)
        {
            this.Type = type;
            this.Detail = detail;
        }

        /// <summary>
        /// The exception's full ToString text, stack trace included, becomes the detail.
        /// </summary>
        public Error(ErrorType type, Exception exception) : this(type, exception == null ? null : exception.ToString())
        {
        }

        public ErrorType Type { get; private set; }

        public string Detail { get; private set; }

        public override string ToString()
        {
            // Both null and empty detail print only the type name.
            return string.IsNullOrEmpty(Detail) ? Type.ToString() : Type + ": " + Detail;
        }
    }
}
