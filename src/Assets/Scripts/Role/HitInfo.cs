/*
 * Carries one hit's attacker, turn direction and damage amounts; critical defaults to false.
 */
namespace Sydavo.Role
{
    public class HitInfo
    {
        public RoleBattle attacker;  //特效的主人
        public int dir;              //转向
        public double harm;
        public double elements;
        public double magic;
        public bool isCritical = false; // 是否为暴击
    }
}
