// Stand-in for the code's own hidden-string decoder, which is not in this repository. The strings
// it hides are not decoded here: Decode gives null for every id, so CultureHelper's non-US time
// formats stay unset while everything else in nastavJazykID works.
namespace CommonCore
{
    internal static class StringDecoder
    {
        public static string Decode(int id)
        {
            return null;
        }
    }
}
