namespace a
{
    /// <summary>
    /// Hidden strings of the program. Their encoded data is not part of this source, so each
    /// member returns a stable token of its own, its own name; nothing is decoded.
    /// </summary>
    internal static class bs
    {
        internal static string als() { return nameof(als); }
        internal static string aml() { return nameof(aml); }
        internal static string aov() { return nameof(aov); }
        internal static string bxn() { return nameof(bxn); }
        internal static string cga() { return nameof(cga); }
        internal static string cgb() { return nameof(cgb); }
        internal static string cgc() { return nameof(cgc); }
        internal static string cgd() { return nameof(cgd); }
        internal static string cge() { return nameof(cge); }
        internal static string cgf() { return nameof(cgf); }
        internal static string cgg() { return nameof(cgg); }
        internal static string cgh() { return nameof(cgh); }
        internal static string cgi() { return nameof(cgi); }
        internal static string cgj() { return nameof(cgj); }
        internal static string cgk() { return nameof(cgk); }
        internal static string ciq() { return nameof(ciq); }
        internal static string cir() { return nameof(cir); }
        internal static string cqa() { return nameof(cqa); }
        internal static string cqb() { return nameof(cqb); }
        internal static string cqc() { return nameof(cqc); }
    }
}
