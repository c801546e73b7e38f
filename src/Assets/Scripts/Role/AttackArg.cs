/*
 * Carries the damage values of one attack: harm, armor, four elements, magic and armor
 * penetration. Each of these setters clamps negative values to 0.
 */
namespace Sydavo.Role
{
    public class AttackArg
    {
        private double _harm;    //伤害
        private double _armor;   //护甲
        private double _fire;    //火元素
        private double _cold;    //冰元素
        private double _light;   //光元素
        private double _poison;  //毒元素
        private double _magic;   //法伤
        /// <summary>
        /// Four entries, each starting at 1, matching the count of the four element fields. Writes
        /// to it are not clamped.
        /// </summary>
        public int[] elementsweak = { 1, 1, 1, 1 };
        private double _armorDefense; //护甲穿透
        public double harm { get { return _harm; } set { _harm = value < 0 ? 0 : value; } }
        public double armor { get { return _armor; } set { _armor = value < 0 ? 0 : value; } }
        public double fire { get { return _fire; } set { _fire = value < 0 ? 0 : value; } }
        public double cold { get { return _cold; } set { _cold = value < 0 ? 0 : value; } }
        public double light { get { return _light; } set { _light = value < 0 ? 0 : value; } }
        public double poison { get { return _poison; } set { _poison = value < 0 ? 0 : value; } }
        public double magic { get { return _magic; } set { _magic = value < 0 ? 0 : value; } }
        /// <summary>
        /// Unlike the double values, palsy has no clamp and can be negative.
        /// </summary>
        public float palsy { get; set; }
        public bool isCritical;  //是否暴击
        public bool isBossSkill; //是否Boss技能
        public double armorDefense { get { return _armorDefense; } set { _armorDefense = value < 0 ? 0 : value; } }
    }
}
