/*
 * Level exit whose inner and outer sprites share one row-based sort order; touching it broadcasts
 * "ui next level" and returns false, so the gate itself stays.
 */
using System;
using UnityEngine;

namespace Sydavo.Role
{
    [System.Serializable]
    public class Gate : BaseObject
    {

        private void Awake()
        {
            tr = this.transform;
        }

        public override int Init(int r, int c)
        {
            transform.Find("inner").GetComponent<SpriteRenderer>().sortingOrder = r * 10 + 100;
            transform.Find("outer").GetComponent<SpriteRenderer>().sortingOrder = r * 10 + 100;
            return base.Init(r, c);
        }

        public override int InitMini(int r, int c)
        {
            // InitMini variant: moves both sprite children onto the UI layer, then runs the same
            // Init.
            var layer = LayerMask.NameToLayer("UI");

            transform.Find("inner").gameObject.layer = layer;
            transform.Find("outer").gameObject.layer = layer;

            return Init(r, c);
        }

        public override bool OnTrigger(RoleController _rc)
        {
            EventKit.Broadcast("ui next level");
            return false;
        }
    }
}
