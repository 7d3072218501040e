namespace PririNor.MultiLanguage
{
    /// <summary>
    /// Message strings named after their encoded text. The text is not part of this source, so
    /// each member returns a stable token of its own, its own name; nothing is decoded.
    /// </summary>
    internal static class str
    {
        internal static string u4e0du652fu6301u7684u6570u636eu7c7bu578b => nameof(u4e0du652fu6301u7684u6570u636eu7c7bu578b);
        internal static string u6b64u5bc4u5b58u5668u4ec5u652fu6301u8bfbu53d6u64cdu4f5c => nameof(u6b64u5bc4u5b58u5668u4ec5u652fu6301u8bfbu53d6u64cdu4f5c);
    }
}
