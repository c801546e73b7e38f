/*
 * Grid-placed map object: Init stores row and column and derives Id, Delete announces that Id on
 * "del object", OnDel destroys the GameObject, and subclasses define contact in OnTrigger.
 */
using Karcero.Engine.Models;
using UnityEngine;

namespace Sydavo.Role
{
    public abstract class BaseObject : BaseMono
    {
        protected Transform tr;
        public TerrainType Mode;
        public int Id { set; get; }
        public int X { set; get; }
        public int Y { set; get; }

        public int Flag = 1;

        private void Awake()
        {
            tr = transform;
        }

        public virtual int Init(int r,int c)
        {
            X = r;
            Y = c;
            // Row 3, column 42 gives Id 30042; columns at or above 10000 would collide with the
            // next row.
            Id = r * 10000 + c;
            return Id;
        }

        public virtual int InitMini(int r, int c)
        {
            return Init(r, c);
        }

        public virtual void OnDel()
        {
            Destroy(gameObject);
        }

        public void Delete()
        {
            EventKit.Broadcast("del object", Id);
        }

        /// <summary>
        /// 开启触发器
        /// </summary>
        /// <returns>true 删除对象，否则，不删除</returns>
        public abstract bool OnTrigger(RoleController _rc);
    }
}
