namespace Galvira.Util
{
    /// <summary>
    /// Handler for HTTP client trace events.
    /// </summary>
    public delegate void HttpClientTraceEventHandler(object aSender, HttpClientTraceEventArgs aEventArgs);
}
