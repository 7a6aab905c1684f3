namespace Data.Utility
{
    /// <summary>The result a service hands its controller: an HTTP status code, a message and data.</summary>
    public class ResponseType
    {
        /// <summary>
        /// Left unset, StatusCode is 0; Message and Data may be null.
        /// </summary>
        public int StatusCode { get; set; }
        public string? Message { get; set; }
        public object? Data { get; set; }
    }
}
