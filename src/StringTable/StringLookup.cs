namespace StringTable
{
    /// <summary>
    /// The code's hidden string table. Its texts are not part of this source, so every id looks up
    /// an empty string.
    /// </summary>
    internal static class StringLookup
    {
        public static string GetString(int id)
        {
            return string.Empty;
        }

        public static string VKEB1Js655(int id)
        {
            return string.Empty;
        }
    }
}
