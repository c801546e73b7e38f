/*
 * Runs one role on the level grid. A hero walks, fights and changes equipment on EventKit
 * messages; a monster or boss is fought. roleType comes from RoleID, and Start and OnDestroy both
 * check it, so the hero's subscriptions are added and removed as a matching pair. A battle begins
 * in OnTrigger, which starts RoleBattle on both sides. Each attack animation's completion callback
 * applies the hit, and Die ends the battle and broadcasts its outcome. Walking is a coroutine that
 * steps Level one cell at a time while a move direction is held.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Sydavo.Game;
using torveNia;
using UnityEngine;

namespace Sydavo.Role
{
    public class RoleController : BaseObject
    {
        /// <summary>
        /// Seconds the sprite takes to slide from one cell to the next in Walk.
        /// </summary>
        const float StepTime = 0.25f;

        public int RoleID;
        public LevelGenerator Level;
        public RoleBattle roleBattle;
        public SkeletonAnimation sa;
        public bool m_attacking = false;
        //各部位("weapon","head","shield")穿戴的装备id,代替换装的渲染
        public readonly Dictionary<string, int> Equipped = new Dictionary<string, int>();

        bool dead = false;
        bool walking = false;
        /// <summary>
        /// Last direction from the move message: 1 faces right, 2 faces left, any other non-zero
        /// value keeps the facing, and 0 ends Walk before its next step.
        /// </summary>
        int moveDir = 0;

        //原本由预制体设置;这里英雄没有id,boss的id为Boss表的key(90001-90005)
        public RoleType roleType
        {
            // For example, 0 gives Hero, 90003 gives Boss, and 1005 gives Monster; 90000 itself is
            // a Monster, since the test is strictly greater.
            get { return RoleID == 0 ? RoleType.Hero : (RoleID > 90000 ? RoleType.Boss : RoleType.Monster); }
        }

        void Start()
        {
            // Needs a child named m that holds a SkeletonAnimation; sa must be set before SetIdle
            // below, or the call fails.
            sa = transform.Find("m").GetComponent<SkeletonAnimation>();
            roleBattle = GetComponent<RoleBattle>();
            if (roleType == RoleType.Hero)
            {
                EventKit.Subscribe<int>("move", OnMove);
                EventKit.Subscribe<int>("change weapon", OnChangeWeapon);
                EventKit.Subscribe<int>("change head", OnChangeHead);
                EventKit.Subscribe<int>("change shield", OnChangeShield);
                EventKit.Subscribe("Hero_Revive", OnRevive);
                EventKit.Subscribe("Hero_Escape", OnEscape);
            }
            SetIdle("idle_1");
        }

        void OnDestroy()
        {
            if (roleType == RoleType.Hero)
            {
                EventKit.Unsubscribe<int>("move", OnMove);
                EventKit.Unsubscribe<int>("change weapon", OnChangeWeapon);
                EventKit.Unsubscribe<int>("change head", OnChangeHead);
                EventKit.Unsubscribe<int>("change shield", OnChangeShield);
                EventKit.Unsubscribe("Hero_Revive", OnRevive);
                EventKit.Unsubscribe("Hero_Escape", OnEscape);
            }
        }

        public override int Init(int r, int c)
        {
            int id = base.Init(r, c);
            // Sets the sorting order from the row as soon as the role is placed on the grid.
            RefreshOrder(0);
            return id;
        }

        //英雄走到怪物或boss上 开始战斗
        public override bool OnTrigger(RoleController _rc)
        {
            if (dead)
            {
                return false;
            }
            // m_attacking is set before the battle starts, so a running Walk stops at its next
            // check. The method returns false on both paths.
            _rc.m_attacking = true;
            m_attacking = true;
            // Each side faces the other by the difference in x: if _rc stands left of this role,
            // its dx is positive and it faces right. Equal x leaves both facings as they were.
            _rc.Face(transform.localPosition.x - _rc.transform.localPosition.x);
            Face(_rc.transform.localPosition.x - transform.localPosition.x);
            _rc.roleBattle.StartBattle(this);
            roleBattle.StartBattle(_rc);
            EventKit.Broadcast("Begin_Fighting", this);
            return false;
        }

        //攻击动画播完后 若战斗仍在进行 被攻击方受击
        public void PlayAttack(string name)
        {
            RoleBattle rb = roleBattle;
            if (!string.IsNullOrEmpty(rb.attackSoundName))
            {
                SoundManager.Play("Sfx/Battle/" + rb.attackSoundName);
            }
            // The callback uses rb as it was when the attack began. The hit lands only if the
            // battle is still on and a target is set, so an attack that finishes after Die or an
            // escape hits nothing. OnEndAttack always runs, and idle resumes only for a living
            // role.
            sa.state.SetAnimation(0, name, false).Complete += (state, trackIndex, loopCount) =>
            {
                if (rb.isStartBattle && rb.target != null)
                {
                    rb.target.roleBattle.OnRoleHited();
                }
                rb.OnEndAttack();
                if (!dead)
                {
                    SetIdle("idle_1");
                }
            };
        }

        public void SetIdle(string name)
        {
            sa.state.SetAnimation(0, name, true);
        }

        public bool IsDead()
        {
            return dead;
        }

        //由RoleBattle.OnDie在致命一击中调用,双方都保留target
        public void Die()
        {
            // A second call would broadcast the outcome twice.
            if (dead)
            {
                return;
            }
            dead = true;
            RoleController other = roleBattle.target;
            if (other != null)
            {
                other.m_attacking = false;
                // Clearing the other side's isStartBattle makes its pending attack callback skip
                // the hit.
                other.roleBattle.isStartBattle = false;
            }
            m_attacking = false;
            if (roleType == RoleType.Hero)
            {
                // When the hero dies, the surviving enemy's battle is reported with flag 1, and
                // the hero object stays in the scene so that OnRevive can reuse it.
                if (other != null && !other.IsDead())
                {
                    EventKit.Broadcast("Battle_End", other.roleBattle, 1, other.sa.skeleton.FlipX ? 1 : 0);
                }
                EventKit.Broadcast("Hero_Die");
                return;
            }
            // A monster or boss reports its own battle with flag 0, then its kill by RoleID, and
            // then removes itself.
            EventKit.Broadcast("Battle_End", roleBattle, 0, sa.skeleton.FlipX ? 1 : 0);
            EventKit.Broadcast(roleType == RoleType.Boss ? "Kill_One_Boss" : "Kill_One_Monster", RoleID);
            Delete();
        }

        public bool IsRoleWalking()
        {
            return walking;
        }

        public void OnClick()
        {
            EventKit.Broadcast("View_Monster_Info", RoleID.ToString());
        }

        public void RefreshOrder(int add)
        {
            // A hero with a Level uses the level's row, and other roles use X. Row 3 with add 0
            // gives 3*10+100 = 130, so lower rows draw over higher ones.
            int row = roleType == RoleType.Hero && Level != null ? Level.Pos.row : X;
            transform.Find("m").GetComponent<Renderer>().sortingOrder = row * 10 + 100 + add;
        }

        void Face(float dx)
        {
            // A zero dx keeps the current facing.
            if (dx != 0)
            {
                sa.skeleton.FlipX = dx < 0;
            }
        }

        //逃跑卷轴:战斗结束 不分胜负(Battle_End的flag为1时重置敌人)
        void OnEscape()
        {
            // The enemy is read before this side's battle is stopped, and it is stopped too.
            RoleController enemy = roleBattle.target;
            roleBattle.StopBattle();
            if (enemy != null)
            {
                enemy.roleBattle.StopBattle();
                EventKit.Broadcast("Battle_End", enemy.roleBattle, 1, enemy.sa.skeleton.FlipX ? 1 : 0);
            }
        }

        void OnRevive()
        {
            // dead must be false again, or Walk would not loop and attack callbacks would not
            // return to idle.
            dead = false;
            RoleData rd = GameData.Instance().Data;
            rd.ChangeLife(rd.Life);
            rd.ChangeMana(rd.Mana);
            SetIdle("idle_1");
        }

        void OnMove(int dir)
        {
            moveDir = dir;
            // A walk starts only when none is running. The running Walk reads moveDir at each
            // step, so a new direction takes effect on the next cell.
            if (dir != 0 && !walking)
            {
                StartCoroutine(Walk());
            }
        }

        //按住方向时一直走,直到Level.Step走不了
        IEnumerator Walk()
        {
            walking = true;
            // The conditions are checked only between cells, so a slide that has begun always
            // finishes, even if a battle starts during it.
            while (moveDir != 0 && !m_attacking && !dead && Level != null)
            {
                int dir = moveDir;
                Face(dir == 1 ? 1 : (dir == 2 ? -1 : 0));
                // A false from Level.Step ends the walk, with the role left where its last step
                // put it.
                if (!Level.Step(dir))
                {
                    break;
                }
                Vector3 from = transform.localPosition;
                // Centre of the new cell: column 2, row 3 gives (2.5, -3.5).
                Vector3 to = new Vector3(0.5f + Level.Pos.column, -0.5f - Level.Pos.row, 0);
                float t = 0;
                while (t < StepTime)
                {
                    yield return null;
                    t += Time.deltaTime;
                    // k is held at 1 once the time is up, so the role lands exactly on to. With
                    // frames of 0.1 s, k goes 0.4, 0.8, 1.
                    float k = t < StepTime ? t / StepTime : 1f;
                    transform.localPosition = new Vector3(from.x + (to.x - from.x) * k, from.y + (to.y - from.y) * k, 0);
                }
            }
            // Cleared here so that the next move message can start a new Walk.
            walking = false;
        }

        void OnChangeWeapon(int id)
        {
            // Each slot keeps only the last id it was given.
            Equipped["weapon"] = id;
        }

        void OnChangeHead(int id)
        {
            Equipped["head"] = id;
        }

        void OnChangeShield(int id)
        {
            Equipped["shield"] = id;
        }
    }
}
