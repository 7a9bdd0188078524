namespace Galvira.Util
{
    /// <summary>
    /// OAuth authorization process state.
    /// </summary>
    public enum OAuthState
    {
        /// <summary>
        /// The states follow the flow in order: temporary credentials are requested, then the
        /// token, until the session is Authorized.
        /// </summary>
        Null = 0,
        RequestingTemporaryCredentials,
        TemporaryCredentials,
        RequestingToken,
        Authorized,
        Disposed,
    }

    /// <summary>
    /// OAuth signature method.
    /// </summary>
    public enum OAuthSignatureMethod
    {
        /// <summary>
        /// Explicit values keep each method's number fixed if members are reordered.
        /// </summary>
        PlainText = 0,
        HMacSha1 = 1,
        RsaSha1 = 2,
    }
}
