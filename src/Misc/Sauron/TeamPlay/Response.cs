/*
 * Carries the outcome of a TeamPlay request: its headers, error and time, plus zero, one or two
 * typed payloads in the generic subclasses. Callers either use the full constructors or fill the
 * public setters after the parameterless ones, and ResponseTime then prefers the stored time and
 * falls back to the headers.
 */
using System;

namespace Rebar.Sauron.TeamPlay
{
    public class Response
    {
        private DateTime responseTime;

        public Response()
        {
        }

        public Response(Headers headers, DateTime responseTime, Error error)
        {
            this.Headers = headers;
            this.responseTime = responseTime;
            this.Error = error;
        }

        public Error Error { get; set; }

        public Headers Headers { get; set; }

        /// <summary>
        /// A responseTime left at default(DateTime), as after a parameterless constructor, defers
        /// to Headers.ResponseTime, so Headers must be set in that case.
        /// </summary>
        public DateTime ResponseTime
        {
            get { return responseTime != default(DateTime) ? responseTime : Headers.ResponseTime; }
        }

        public string SessionControllerName { get; set; }

        public override string ToString()
        {
            return string.Format("[Response: Error={0}, ResponseTime={1}, SessionControllerName={2}]",
                Error, ResponseTime, SessionControllerName);
        }
    }

    public class Response<T> : Response
    {
        public Response()
        {
        }

        public Response(T value, Headers headers, DateTime responseTime, Error error)
            : base(headers, responseTime, error)
        {
            this.Value = value;
        }

        public T Value { get; set; }
    }

    public class Response<T1, T2> : Response
    {
        public Response()
        {
        }

        public Response(T1 value, T2 value2, Headers headers, DateTime responseTime, Error error)
            : base(headers, responseTime, error)
        {
            this.Value = value;
            this.Value2 = value2;
        }

        public T1 Value { get; set; }

        public T2 Value2 { get; set; }
    }
}
