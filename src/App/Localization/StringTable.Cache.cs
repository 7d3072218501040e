namespace App.Localization
{
	/// <summary>
	/// The cache and decoder behind the GetString accessors. The encoded string data is not part of
	/// this source, so nothing is decoded: each slot gets a stable token of its own, its slot number.
	/// </summary>
	internal partial class StringTable
	{
		internal static readonly string[] Cache = new string[1537];

		internal static string Decode(int index, int offset, int length)
		{
			return Cache[index] = "#" + index;
		}

		public static string CachedString1329()
		{
			return nameof(CachedString1329);
		}

		public static string CachedString1330()
		{
			return nameof(CachedString1330);
		}
	}
}
