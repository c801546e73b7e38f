// The framework's constants: the clock and the id ranges of items and equipment.
using System;

namespace torveNia
{
    public static class AppConst
    {
        /// <summary>Seconds since 1970 (UTC).</summary>
        public static double GetNowTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
        }

        /// <summary>Items (potions, scrolls, materials) have the small ids, 1 to 1000.</summary>
        public static bool IsItem(int id)
        {
            return id > 0 && id <= 1000;
        }

        /// <summary>Equipment has the ids above 1000.</summary>
        public static bool IsEquip(int id)
        {
            return id > 1000;
        }
    }
}
