/*
 * Touched pickup: counts a buff for any nonzero Flag, reports Flag and the fixed value 100,
 * announces a purse for Flag 1, then requests its own removal.
 */
using UnityEngine;

namespace Sydavo.Role
{
    public class Drop : BaseObject
    {
        private double Value = 100;

        private void Awake()
        {
            tr = this.transform;
        }

        public override int Init(int r, int c)
        {
            // Higher rows draw in front: row 2 sorts at 120, above row 1 at 110.
            GetComponent<SpriteRenderer>().sortingOrder = r * 10 + 100;

            return base.Init(r, c);
        }

        public override bool OnTrigger(RoleController _rc)
        {
            if (Flag !=0)
            {
            GameData.Instance().IncreaseBuffCount();
            }
            EventKit.Broadcast("Drop_Item_Pick", Flag, Value);
            if (Flag == 1)
            {
                EventKit.Broadcast("Pick_One_Purse");               
            }
            Delete();
            return true;
        }
    }
}
