/*
 * Builds and parses Y-axis key strings of the form YAxisLeft{n} or YAxisRight{n}, and treats keys
 * starting with "BinaryAxis" separately. GetAxisKey clamps indexes below 1 up to 1.
 * GetAxisIndexFromKey reverses it, returning 0 for binary keys and 1 for null, empty or unparsable
 * keys.
 */
namespace ChartKit
{
    public static class YAxisHelper
    {
        private const string BinaryAxisKeyName = "BinaryAxis";

        public static string GetAxisKey(bool isLeft, int index)
        {
            // GetAxisKey(false, 0) therefore returns "YAxisRight1".
            if (index < 1) index = 1;
            return isLeft ? $"YAxisLeft{index}" : $"YAxisRight{index}";
        }
        public static string GetAxisTitle(bool isLeft, int index)
        {
            // Unlike GetAxisKey this does not clamp, so index 0 yields "Left0".
            return isLeft ? $"Left{index}" : $"Right{index}";
        }

    
        public static string GetDisplayTitleFromKey(string key)
        {
            if (string.IsNullOrEmpty(key) || key.StartsWith(BinaryAxisKeyName))
                return "";
            string numericPart = "";
            if (key.StartsWith("YAxisLeft"))
                numericPart = key.Substring("YAxisLeft".Length);
            else if (key.StartsWith("YAxisRight"))
                numericPart = key.Substring("YAxisRight".Length);

        // With an unrecognized prefix numericPart stays empty, so TryParse fails and the fixed
        // fallback text is returned. "YAxisLeft3" formats as "Osa 3".
        if (int.TryParse(numericPart, out int axisIndex))
                return $"Osa {axisIndex}";

            return "Nepřiřazeno";
        }

      

        public static int GetAxisIndexFromKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return 1; 
            // SeriesModel maps this 0 back to 1 before building keys.
            if (key.StartsWith(BinaryAxisKeyName)) return 0; 

            string numericPart = "";
            if (key.StartsWith("YAxisLeft"))
                numericPart = key.Substring("YAxisLeft".Length);
            else if (key.StartsWith("YAxisRight"))
                numericPart = key.Substring("YAxisRight".Length);

            if (int.TryParse(numericPart, out int index))
                return index;

            // "YAxisLeftX" returns 1 here, while "YAxisLeft-2" parses and returns -2 unchanged.
            return 1; 
        }
    }
}
