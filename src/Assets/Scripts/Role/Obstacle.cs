/*
 * Obstacle with an optional Spine child "m": Init sorts that child by row, and contact with Flag 2
 * plays a one-shot shake before looping idle again.
 */
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

namespace Sydavo.Role
{
    public class Obstacle : BaseObject
    {
        private SkeletonAnimation sa;
        
        private void Awake()
        {
            tr = this.transform;

            // The child is optional, so sa stays null and ShakeTree does nothing for obstacles
            // without it.
            Transform m = tr.Find("m");
            if (m != null)
            {
                sa = m.GetComponent<SkeletonAnimation>();
            }
        }

        public override int Init(int r, int c)
        {
            Transform m = this.transform.Find("m");
            if (m != null)
            {
                m.GetComponent<Renderer>().sortingOrder = (r * 10) + 100;
            }
            return base.Init(r, c);
        }

        public override bool OnTrigger(RoleController _rc)
        {
            if (Flag == 2)
            {
                ShakeTree();
            }
            return false;
        }

        public void ShakeTree()
        {
            if (sa != null)
            {
                // Track 0 plays idle_2 once; its Complete handler restores the looping idle_1.
                sa.state.SetAnimation(0, "idle_2", false).Complete += (state, trackIndex, loopCount) =>
                {
                    sa.state.SetAnimation(0, "idle_1", true);
                };
            }
           
        }
    }
}
