using System;

namespace torveNia
{
    public static class AppConst
    {
        //1970年起的秒数(UTC)
        public static double GetNowTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
        }

        //物品 包括药水、卷轴、材料
        public static bool IsItem(int id)
        {
            return id > 0 && id <= 1000;
        }

        public static bool IsEquip(int id)
        {
            return id > 1000;
        }
    }
}
