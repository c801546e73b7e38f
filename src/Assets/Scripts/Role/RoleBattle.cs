/*
 * Runs the attack timing and damage math for one side of a battle. It sits on the same object as a
 * RoleController, whose roleType (hero, monster or boss) picks which branches run. StartBattle
 * sets the target and the attack clock, LateUpdate starts an attack animation each time the clock
 * comes due, and OnRoleHited works out what this role loses by asking the opposing RoleBattle for
 * an AttackArg built from stats, equipment, suits and any queued skill. Hero life, mana, power and
 * magic charges live in the shared GameData RoleData, while monster and boss health live in the
 * health property here. Per-second damage runs in coroutines tied to battleNum, and EventKit
 * messages connect skills, items, level changes and the UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

namespace Sydavo.Role
{
   /// <summary>
   /// Each side expects the other as its target: the hero's arg builder reads the monster or boss
   /// through target, and the enemy's OnRoleHited asks target for the hero's hit.
   /// </summary>
   public class RoleBattle: MonoBehaviour
    {
        /// <summary>
        /// The opposing role for the current battle. StartBattle sets it and InitBattle clears it
        /// to null, so code that runs after StopBattle cannot count on it.
        /// </summary>
        public RoleController target;

        /// <summary>
        /// Fetched in Awake; its roleType drives every type switch in this class.
        /// </summary>
        public RoleController roleCtr;

        /// <summary>
        /// Gates both LateUpdate attacks and the per-second coroutines; InitBattle and OnDie clear
        /// it.
        /// </summary>
        public bool isStartBattle = false;
        /// <summary>
        /// Seconds between attacks: the hero's Speed from RoleData, or speed from the monster or
        /// boss data. The 娜迦女士 boss can replace it partway through a battle.
        /// </summary>
        public float intervalTime = 0f;
        /// <summary>
        /// Game time at or after which LateUpdate starts the next attack. Palsy pushes it later,
        /// and queued skills or a 剑盾猛攻 block pull it to now.
        /// </summary>
        public float attackTime = 0f;
        /// <summary>
        /// Animation name chosen by the Start*Attack methods and passed to PlayAttack; OnEndAttack
        /// and InitBattle clear it together with attackSoundName.
        /// </summary>
        public string attackName;
        public string attackSoundName;

        /// <summary>
        /// Loaded in Start for monsters and bosses; the hero leaves both unset.
        /// </summary>
        public MonsterStruct monster;
        public BossStruct boss;

        /// <summary>
        /// Pending skill id from Battle_Skill_Trigger. StartHeroAttack picks its animation from it,
        /// and GetHeroAttackArg applies it and then clears it, so an empty value means a plain
        /// attack.
        /// </summary>
        public string heroSkillId = string.Empty;

        /// <summary>
        /// Attack counter for the boss patterns in GetBossAttackArg. StartBossAttack reads it with
        /// the same tests to pick the animation before GetBossAttackArg advances it.
        /// </summary>
        public int bossAttackNum = 0;
        /// <summary>
        /// Number of specials 混沌邪神 has used this battle, capped by boss.effect[3].
        /// </summary>
        public int bossRepeatNum = 0;
        //第几场战斗,旧战斗的每秒伤害协程据此退出
        private int battleNum = 0;

        /// <summary>
        /// Cleared by the 魔法吞噬者 suit bonus in GetHeroAttackArg; OnHandlePlaySkill then skips one
        /// mana cost and sets it back to true. InitBattle does not touch it, so an unspent free
        /// cast carries into the next battle.
        /// </summary>
        public bool isCostBlue = true;

        private double _health = 0.0;
        /// <summary>
        /// Current health for monsters and bosses; the hero's life is kept in RoleData instead.
        /// </summary>
        public double health
        {
            get { return _health; }
            set
            {
                _health = value;
            
                // Anything at or below 1 counts as death, not just 0: 0.7 becomes 0 and OnDie
                // runs. This happens on every such assignment, including repeated ones.
                if (_health <= 1)
                {
                    _health = 0;
                    OnDie();
                }

                // A boss cannot rise above its data health; for example, a 千面人偶 heal past full is
                // cut back to boss.health. This clamp runs after the death check.
                if (roleCtr.roleType == RoleType.Boss)
                {
                    _health = _health > boss.health? boss.health : _health;
                }
            }
        }
        /// <summary>
        /// Damage the hero takes each second in HurtPerSecondOnHero. Only 自然女神 specials raise it,
        /// and each special adds to it.
        /// </summary>
        public double bossHurtPerSec { get; set; }
        /// <summary>
        /// Maps suit id to the number of pieces worn, fetched at hero battle start.
        /// GetHeroAttackArg and OnRoleHited both read it, so StartBattle must have run before the
        /// hero attacks or is hit.
        /// </summary>
        public Dictionary<int, int> suits;

        /// <summary>
        /// True for 0.4 seconds after 剑盾猛攻 resolves. During that window hero attacks gain a bonus,
        /// and hits that are not dodged deal no damage.
        /// </summary>
        public bool isInJianDun = false;

        /// <summary>
        /// Counts hits that added bleed through skill 5; only the first three in a battle raise
        /// heroHurtPerSec.
        /// </summary>
        public int geLieNum { get; set; }

        /// <summary>
        /// Remaining shield points from 能量护盾, which absorb incoming damage before life in
        /// OnRoleHited.
        /// </summary>
        private double _powerHuDun = 0;
        public double powerHuDun {
            get { return _powerHuDun; }
            set {
                // Negatives clamp to 0. Any assignment that ends at 0 divides Power by the factor
                // 能量护盾 multiplied it by and hides the shield effect: with effect[2] of 20, Power
                // 120 returns to 100. Every assignment of 0 in this class is guarded by a shield
                // above 0.
                _powerHuDun = value < 0 ? 0 : value;

                if (_powerHuDun == 0)
                {
                    RoleData rd = GameData.Instance().Data;
                    SkillStruct skillInfo = Parser.GetSkill(((int)HeroSkillEnum.能量护盾).ToString());
                    rd.Power /= (1 + skillInfo.effect[2] / 100);
                    StopNengLiangHuDunEffect();
                }
            }
        }

        /// <summary>
        /// Bleed damage per second that the hero's coroutine deals to its target. Skill 5 builds it
        /// up and InitBattle resets it to 0.
        /// </summary>
        public double heroHurtPerSec { get; set; }

        /// <summary>
        /// Remaining charges of 魔法武器. They are stored in RoleData, so they outlive this component's
        /// battles; every hero attack spends one.
        /// </summary>
        public int magicNum
        {
            get
            {
                RoleData rd = GameData.Instance().Data;
                return rd.magicNum;
            }
            set
            {
                RoleData rd = GameData.Instance().Data;
                // Clamped at 0. Reaching 0 calls rd.Build(), and 魔法武器 also calls Build when it
                // starts from 0, so Build runs at both ends of the charge window.
                rd.magicNum = value < 0 ? 0 : value;

                if (rd.magicNum == 0)
                {
                    rd.Build();
                }
            }
        }

        /// <summary>
        /// The main camera's FollowRole, looked up lazily by IsFinishedFollow.
        /// </summary>
        private FollowRole follow;

        private void Awake()
        {
            // Done in Awake because OnEnable, which runs right after, already needs roleType.
            roleCtr = GetComponent<RoleController>();
        }

        private void OnEnable()
        {
            // Only the hero listens for these global events; monsters and bosses register no
            // handlers.
            if (roleCtr.roleType == RoleType.Hero)
            {
                EventKit.Subscribe("Hero_Dead", OnDie);
                EventKit.Subscribe<string>("Battle_Skill_Trigger", OnHandlePlaySkill);
                EventKit.Subscribe("next level", OnHandleEnterNextLevel);
                EventKit.Subscribe<int>("hero exit", OnHandleLeaveBattle);

                EventKit.Subscribe<string>("Use_Click_Props", OnHandleHeroUseOneProps);
            }
        }


        private void Start()
        {
            // Loads the monster or boss record by RoleID. StartBattle reads speed and health from
            // it, so Start must have run before a battle begins. A missing record is only logged.
            switch (roleCtr.roleType)
            {
                case RoleType.Hero:
                    break;
                case RoleType.Monster:
                    monster = Parser.GetMonster(roleCtr.RoleID.ToString());

                    if(monster ==null)
                    {
                        Debug.LogError("monster is null,id:" + roleCtr.RoleID.ToString());
                    }

                    break;
                case RoleType.Boss:
                    boss = Parser.GetBoss(roleCtr.RoleID.ToString());

                    if (boss == null)
                    {
                        Debug.LogError("Boss is null,id:" + roleCtr.RoleID.ToString());
                    }
                    break;
            }
        }

        private void OnDisable()
        {
            // Mirrors OnEnable so that a disabled hero stops receiving these events.
            if (roleCtr.roleType == RoleType.Hero)
            {
                EventKit.Unsubscribe("Hero_Dead", OnDie);
                EventKit.Unsubscribe<string>("Battle_Skill_Trigger", OnHandlePlaySkill);
                EventKit.Unsubscribe("next level", OnHandleEnterNextLevel);
                EventKit.Unsubscribe<int>("hero exit", OnHandleLeaveBattle);
                EventKit.Unsubscribe<string>("Use_Click_Props", OnHandleHeroUseOneProps);
            }
        }

        public void StartBattle(RoleController target)
        {
            // InitBattle runs before the counter is raised and before target is assigned, because
            // it nulls target and clears the previous battle's totals.
            InitBattle();
            battleNum++;

            this.target = target;
            isStartBattle = true;

            switch (roleCtr.roleType)
            {
                case RoleType.Hero:

                    // The hero's first attack comes on the next LateUpdate because attackTime is
                    // now; monsters and bosses wait one full interval first.
                    intervalTime = (float)GameData.Instance().Data.Speed;
                    attackTime = UnityEngine.Time.time;

                    // Suit counts are re-read at every battle start, so equipment changes between
                    // battles take effect.
                    suits = GameData.Instance().Data.GetSuitEquipNum();

                    // The bleed coroutine idles until heroHurtPerSec rises above 0 through skill
                    // 5.
                    StartCoroutine(HurtPerSecondOnMonsterAndBoss());

                    break;
                case RoleType.Monster:
                    intervalTime = (float)monster.speed;
                    attackTime = UnityEngine.Time.time + intervalTime;

                    // Goes through the setter, so data health at or below 1 kills the monster at
                    // once.
                    health = monster.health;

                    break;
                case RoleType.Boss:
                    intervalTime = (float)boss.speed;
                    attackTime = UnityEngine.Time.time + intervalTime;

                    // Goes through the setter; boss data health is also the ceiling that the
                    // setter clamps to.
                    health = boss.health;

                    // The boss's damage-over-time loop, fed by bossHurtPerSec.
                    StartCoroutine(HurtPerSecondOnHero());

                    break;
            }
        }

        /// <summary>
        /// Ends the fight without a death. The coroutines exit at their next check because
        /// isStartBattle becomes false.
        /// </summary>
        public void StopBattle()
        {


            roleCtr.m_attacking = false;
            InitBattle();

            
        }

        /// <summary>
        /// Resets per-battle state. It leaves magicNum, powerHuDun, isCostBlue, battleNum, monster
        /// and boss untouched; the shield and charges are ended by the level and exit events
        /// instead.
        /// </summary>
        private void InitBattle()
        {
            isStartBattle = false;

      
            suits = null;
            heroSkillId = string.Empty;
            isInJianDun = false;
            geLieNum = 0;
            heroHurtPerSec = 0;

            bossAttackNum = 0;
            bossHurtPerSec = 0;
            bossRepeatNum = 0;

            target = null;
            attackName = null;
            attackSoundName = null;
        }

        private void LateUpdate()
        {
            if (!isStartBattle)
                return;

            // When due, the next time is counted from now rather than from the missed slot, so a
            // long frame never queues catch-up attacks. Example: interval 1.5, due at 10.0, frame
            // at 10.2, next at 11.7.
            float delta = UnityEngine.Time.time - attackTime;

            if (delta >= 0)
            {
                switch (roleCtr.roleType)
                {
                    case RoleType.Hero:
                        // StartHeroAttack returns early for a missing or dead target, but the
                        // clock below still advances.
                        StartHeroAttack();
                        break;
                    case RoleType.Boss:
                        StartBossAttack();
                        break;
                    case RoleType.Monster:
                        StartMonsterAttack();
                        break;
                }

                attackTime = UnityEngine.Time.time + intervalTime;
            }
        }

        /// <summary>
        /// Builds the hero's outgoing hit for the target's OnRoleHited. It is not a pure getter: it
        /// spends a magic charge, may heal or hurt the hero, changes power, shield and mana, adds
        /// bleed, clears heroSkillId and may clear isCostBlue. Each call is one hit's worth of
        /// effects. Every percentage bonus is taken from the rolled base harm and collected in the
        /// add totals, and criticals multiply harm only at the end.
        /// </summary>
        public AttackArg GetHeroAttackArg()
        {
            AttackArg arg = new AttackArg();

            RoleData rd = GameData.Instance().Data;

            float minAttack =(float) rd.Attack[0];
            float maxAttack = (float)rd.Attack[1];

            // Float Random.Range may return either bound; the branch only orders the bounds, so
            // reversed data still rolls inside the range.
            if (minAttack < maxAttack)
            {
               arg.harm = UnityEngine.Random.Range(minAttack, maxAttack);
            }
            else
            {
                arg.harm = UnityEngine.Random.Range(maxAttack, minAttack);
            }

            arg.fire = rd.Fire;
            arg.cold = rd.Cold;
            arg.light = rd.Light;
            arg.poison = rd.Poison;

            // Weakness 1 to 4 picks one of the four element slots, in the fire, cold, light,
            // poison order that OnRoleHited uses, and sets its multiplier to 2; 0 means none. The
            // target's armor is copied in for the defense formula.
            if (target.roleType == RoleType.Monster)
            {
                MonsterStruct tMonsterInfo = target.roleBattle.monster;
                if (tMonsterInfo.weakness != 0)
                {
                    arg.elementsweak[tMonsterInfo.weakness - 1] = 2;
                }

                arg.armorDefense = tMonsterInfo.armor;
            }
            else if (target.roleType == RoleType.Boss)
            {
                BossStruct tBossInfo = target.roleBattle.boss;
                if (tBossInfo.weakness != 0)
                {
                    arg.elementsweak[tBossInfo.weakness - 1] = 2;
                }

                arg.armorDefense = tBossInfo.armor;
            }

            double addHarm = 0;
            double addFire = 0;
            double addCold = 0;
            double addLight = 0;
            double addPoison = 0;

            bool isCritical = false;
            //技能id在结算后清空,冷血按此判断是否普通攻击
            bool isSkill = !string.IsNullOrEmpty(heroSkillId);
            // Crit multiplier; only 无情突袭 changes it.
            int criticalNum = 2;
            // A roll in 0..100 at or below rd.Critical is a crit, so Critical acts as a percent:
            // 25 crits about one hit in four.
            double rate = UnityEngine.Random.Range(0f, 100f);
            if (rate <= rd.Critical)
            {
                isCritical = true;
            }

            // Each hero attack uses one magic charge; when the last is spent, the setter rebuilds
            // RoleData.
            if (magicNum > 0)
            {
                magicNum--;
            }



            // Follow-up attacks inside the 剑盾猛攻 window: effect[0] of 150 adds half the base harm.
            if (isInJianDun)
            {
                SkillStruct skillInfo = Parser.GetSkill(((int)HeroSkillEnum.剑盾猛攻).ToString());

                addHarm += (skillInfo.effect[0] / 100 - 1) * arg.harm;
            }

            // Each equipment special below looks up a record by id and, when it is worn, rolls
            // 0..99 against espeff[0] as a percent chance. This one adds the monster's data health
            // to harm, against monsters only.
            int equipID = 2931;
            EquipmentStruct equipInfo = Parser.GetEquipment(equipID.ToString());
            if (rd.IsEquipOnRole(equipID))
            {
                int num = UnityEngine.Random.Range(0, 100);
                if (num < (int)equipInfo.espeff[0] && target.roleType == RoleType.Monster)
                {
                    addHarm += target.roleBattle.monster.health;
                }
            }

            equipID = 2834;
            equipInfo = Parser.GetEquipment(equipID.ToString());
            if (rd.IsEquipOnRole(equipID))
            {
                int num = UnityEngine.Random.Range(0, 100);
                // On success it adds a flat espeff[1] cold.
                if (num < (int)equipInfo.espeff[0])
                {
                    addCold += equipInfo.espeff[1];
                }
            }

            equipID = 2729;
            equipInfo = Parser.GetEquipment(equipID.ToString());
            if (rd.IsEquipOnRole(equipID))
            {
                int num = UnityEngine.Random.Range(0, 100);
                if (num < (int)equipInfo.espeff[0])
                {
                    float time = (float)equipInfo.espeff[1];
                    // Palsy keeps the longest duration offered this hit, here espeff[1] seconds. A
                    // monster's OnRoleHited adds it to that monster's attack delay.
                    arg.palsy = time > arg.palsy ? time : arg.palsy;
                }
            }

            equipID = 2537;
            equipInfo = Parser.GetEquipment(equipID.ToString());
            // Forces a crit while current life is under espeff[0] percent of max; for example, 300
            // of 1000 life is 30, which passes a threshold of 35.
            if (rd.IsEquipOnRole(equipID) && (rd.CurLife / rd.Life)*100 < equipInfo.espeff[0])
            {
                Debug.LogError("yes");
                isCritical = true;
            }

            equipID = 2331;
            equipInfo = Parser.GetEquipment(equipID.ToString());
            if (rd.IsEquipOnRole(equipID))
            {
                int num = UnityEngine.Random.Range(0, 100);
                // On success it adds a flat 100 poison.
                if (num < (int)equipInfo.espeff[0])
                {
                    addPoison += 100;
                }
            }

            // Keys are suit ids and values are piece counts; higher counts unlock more tiers of
            // the same suit.
            if (suits.Count > 0)
            {
                foreach (int suitsKey in suits.Keys)
                {
                    int num = 0;
                    suits.TryGetValue(suitsKey, out num);

                    SuitsStruct st = Parser.GetSuit(suitsKey.ToString());

                    switch (suitsKey)
                    {
                        case 1://泰坦守护者
                            // Two pieces: each crit heals effect2[0] percent of max life; 5 of
                            // 1000 life is 50.
                            if (num >= 2)
                            {
                                if (isCritical)
                                {
                                    double life = rd.Life * st.effect2[0] / 100;
                                    rd.ChangeLife(life);
                                }
                            }
                            break;
                        case 2://太古先驱者
                            // Five pieces: a chance to add a flat effect5[1] fire.
                            if (num >= 5)
                            {
                                int ran = UnityEngine.Random.Range(0, 100);
                                if (ran < (int)st.effect5[0])
                                {
                                    addFire += st.effect5[1];
                                }
                            }
                            break;
                        case 3://魔法吞噬者
                            // Four pieces: skill hits gain effect4[0] percent of every base stat.
                            // heroSkillId is still set here because it is only cleared after the
                            // skill switch below, so this loop has to stay ahead of that block.
                            if (num >= 4)
                            {
                                if (!string.IsNullOrEmpty(heroSkillId))
                                {
                                    double num2 = st.effect4[0] / 100;
                                    addHarm += arg.harm * num2;
                                    addFire += arg.fire * num2;
                                    addCold += arg.cold * num2;
                                    addLight += arg.light * num2;
                                    addPoison += arg.poison * num2;
                                }
                            }
                            // Five pieces: a chance that the next skill costs no mana; see
                            // OnHandlePlaySkill.
                            if (num >= 5)
                            {
                                int ran = UnityEngine.Random.Range(0, 100);
                                if (ran < (int)st.effect5[0])
                                {
                                    isCostBlue = false;
                                }
                            }
                            break;
                        case 4://死亡僧侣
                            // Five pieces: a chance of palsy lasting effect5[1] seconds, merged
                            // with the equipment palsy by taking the longer one.
                            if (num >= 5)
                            {
                                int ran = UnityEngine.Random.Range(0, 100);
                                if (ran < (int)st.effect5[0])
                                {
                                    float time = (float)st.effect5[1];
                                    arg.palsy = time > arg.palsy ? time : arg.palsy;
                                }
                            }
                            break;
                        case 5://狂战士
                            if (num >= 5)
                            {
                                // Five pieces: harm rises by the missing-life percent times
                                // effect5[0] percent. At 400 of 1000 life, 60 is missing; with
                                // effect5[0] of 1, harm rises by 60 percent of base. The int cast
                                // drops fractions of a percent.
                                int addLife = (int)((rd.Life - rd.CurLife) / rd.Life * 100);
                                double addNum = addLife * st.effect5[0] / 100;
                                addHarm += arg.harm * addNum;
                            }

                            break;
                    }
                }
            }

            // Applies the queued skill once; int.Parse expects a numeric id.
            if (!string.IsNullOrEmpty(heroSkillId))
            {
                SkillStruct skillInfo = Parser.GetSkill(heroSkillId);
                int numSkillId = int.Parse(heroSkillId);

                switch ((HeroSkillEnum)numSkillId)
                {
                    case HeroSkillEnum.嗜血://吸血攻击
                        // Skill effects written as a percent of base: effect[0] of 180 adds 80
                        // percent of harm. The lifesteal heal of effect[1] plus effect[2] percent
                        // of base harm is broadcast as an event, not applied here.
                        addHarm += arg.harm * (skillInfo.effect[0] - 100) / 100;
                        double recoveryLife = skillInfo.effect[1] + arg.harm * skillInfo.effect[2] / 100;
                        EventKit.Broadcast("Hero_Recovery_Life", transform, recoveryLife);
                        break;
                    // The heal scales with Power: effect[0] of 50 plus effect[1] of 20 at Power
                    // 300 gives 110, sent through the same recovery event.
                    case HeroSkillEnum.治疗术:
                        //回血
                        double treatment = skillInfo.effect[0] + rd.Power * skillInfo.effect[1] / 100;
                        EventKit.Broadcast("Hero_Recovery_Life", transform, treatment);
                        break;
                    case HeroSkillEnum.猛击:
                        addHarm += arg.harm * (skillInfo.effect[0] - 100) / 100;

                        break;
                    case HeroSkillEnum.剑盾猛攻:
                        // Opens the window that the JianDun coroutine closes 0.4 seconds later.
                        isInJianDun = true;

                        StartCoroutine(JianDun());

                        break;
                    case HeroSkillEnum.狂暴:
                        // Costs effect[0] percent of max life at once, then adds damage the same
                        // way 猛击 does.
                        double decreaseLife = -(rd.Life) * skillInfo.effect[0] / 100;
                        rd.ChangeLife(decreaseLife);

                        addHarm += (skillInfo.effect[1] - 100) * arg.harm / 100;
                        break;
                    case HeroSkillEnum.奥数冲击:
                        // Magic damage replaces physical harm in the target's OnRoleHited whenever
                        // it is above 0; element damage still adds on top.
                        arg.magic = rd.Power * skillInfo.effect[0] / 100;
                        break;
                    case HeroSkillEnum.嗜魔:
                        arg.magic = skillInfo.effect[0] + rd.Power * skillInfo.effect[1] / 100;

                        // Also restores effect[2] plus effect[3] percent of rd.Mana, applied here
                        // and announced for the UI.
                        double recoveryMana = skillInfo.effect[2] + skillInfo.effect[3] / 100 * rd.Mana;
                        rd.ChangeMana(recoveryMana);
                        EventKit.Broadcast("Hero_Recovery_Mana", recoveryMana);
                        break;
                    case HeroSkillEnum.能量护盾:

                        // Power is boosted only while no shield is up, so a recast refreshes the
                        // shield without stacking the boost; the setter undoes the boost when the
                        // shield falls to 0.
                        if (powerHuDun == 0)
                        {
                            rd.Power *= (1 + skillInfo.effect[2] / 100);
                        }

                        // Computed after the boost, so the shield scales with the raised Power.
                        powerHuDun = skillInfo.effect[0] + rd.Power * skillInfo.effect[1] / 100;
                        break;
                    case HeroSkillEnum.无情突袭:
                        addHarm += (skillInfo.effect[0] - 100) * arg.harm / 100;
                        // The cast binds before the division, so this is integer division:
                        // effect[1] of 300 gives 3, and 250 gives 2.
                        criticalNum = (int)skillInfo.effect[1] / 100;

                        break;
                    case HeroSkillEnum.魔法武器:

                        // Refills to 8 charges. Setting a nonzero value never triggers the
                        // setter's Build, so Build is called here when the weapon starts from 0;
                        // an active weapon is only refilled.
                        if (magicNum == 0)
                        {
                            magicNum = 8;
                            rd.Build();
                        }
                        else
                        {
                            magicNum = 8;
                        }

                        break;
                }

                // Cleared so that the skill applies to this one hit only.
                heroSkillId = null;
            }


           
                // Skill 5: the first three hits of a battle each add effect[0] percent of base
                // harm to the bleed. Base 200 with effect[0] of 10 adds 20 a hit, or 60 per second
                // after three hits.
                int geliKey = 5;

                SkillStruct geliSkill;

                if (rd.IsSkillOnRole(geliKey))
                {
                    geLieNum++;
                    if (geLieNum <= 3)
                    {
                        geliSkill = Parser.GetSkill(geliKey.ToString());
                        heroHurtPerSec += arg.harm * geliSkill.effect[0] / 100;
                    }
                }
            

                // Skill 13: on a successful roll, all four element multipliers become 2,
                // overriding any single weakness.
                int mosuKey = 13;
                if (rd.IsSkillOnRole(mosuKey))
                {
                    int ran = UnityEngine.Random.Range(0, 100);
                    SkillStruct smosu = Parser.GetSkill(mosuKey.ToString());
                    if (ran < smosu.effect[0])
                    {
                        for (int i = 0; i < arg.elementsweak.Length; i++)
                        {
                            arg.elementsweak[i] = 2;
                        }

                        if(target!=null)
                        PlayMoShuShiEffect(target);
                    }
                }

                // Skill 14: raises every element by effect[2] percent by slot position, and adds
                // effect[1] percent of base harm while the target is below effect[0] percent of
                // its data health.
                int pokongKey = 14;

                if (rd.IsSkillOnRole(pokongKey))
                {
                    SkillStruct spokong = Parser.GetSkill(pokongKey.ToString());
                    for (int i = 0; i < arg.elementsweak.Length; i++)
                    {
                        switch (i + 1)
                        {
                            case 1:
                                addFire += arg.fire * spokong.effect[2] / 100;
                                break;
                            case 2:
                                addCold += arg.cold * spokong.effect[2] / 100;
                                break;
                            case 3:
                                addLight += arg.light * spokong.effect[2] / 100;
                                break;
                            case 4:
                                addPoison += arg.poison * spokong.effect[2] / 100;
                                break;
                        }
                    }

                    if (target.roleType == RoleType.Boss)
                    {
                        BossStruct tBossInfo = target.roleBattle.boss;
                        double tHealth = target.roleBattle.health;
                        if (tHealth / tBossInfo.health * 100 < spokong.effect[0])
                        {
                            addHarm += arg.harm * spokong.effect[1] / 100;
                        }
                    }
                    else if (target.roleType == RoleType.Monster)
                    {
                        MonsterStruct tMonsterInfo = target.roleBattle.monster;
                        double tHealth = target.roleBattle.health;
                        if (tHealth / tMonsterInfo.health * 100 < spokong.effect[0])
                        {
                            addHarm += arg.harm * spokong.effect[1] / 100;
                        }
                    }
                }
   
                int lengxueKey = 15;

                // Skill 15 on monsters: a chance to add effect[1] percent of the monster's current
                // health; 10 percent of 800 adds 80.
                if (rd.IsSkillOnRole(lengxueKey)&&!isSkill&& target.roleType == RoleType.Monster)
                {
                    int ran = UnityEngine.Random.Range(0, 100);
                    SkillStruct slengxue = Parser.GetSkill(lengxueKey.ToString());
                    if (ran < slengxue.effect[0])
                    {
                        double tHealth = target.roleBattle.health;
                        addHarm += tHealth *slengxue.effect[1]/100;
                        if (target != null)
                            PlayLengXueEffect(target);
                    }
                }
            

            // All bonuses join the base before the crit multiplier, so a crit multiplies skill and
            // item bonuses too but never element damage.
            arg.harm += addHarm;

            arg.isCritical = isCritical;
            if (isCritical)
            {
                arg.harm *= criticalNum;
            }

            arg.fire += addFire;
            arg.cold += addCold;
            arg.light += addLight;
            arg.poison += addPoison;

            return arg;
        }

        public AttackArg GetMonsterAttackArg()
        {
            // A monster hit on the hero: rolled harm, flat elements and the hero's armor, with no
            // special effects.
            AttackArg arg = new AttackArg();

            RoleData rd = GameData.Instance().Data;

            float minDamage = monster.attack[0];
            float maxDamage = monster.attack[1];

            if (minDamage < maxDamage)
            {
                arg.harm = UnityEngine.Random.Range(minDamage, maxDamage);
            }
            else
            {
                arg.harm = UnityEngine.Random.Range(maxDamage, minDamage);
            }

            arg.fire = monster.fire;
            arg.cold = monster.cold;
            arg.light = monster.lightning;
            arg.poison = monster.poison;

            arg.armorDefense = rd.Armor;

            return arg;
        }

        public AttackArg GetBossAttackArg()
        {
            // Like the monster version, plus a per-boss pattern driven by bossAttackNum. Every
            // call advances the counters.
            AttackArg arg = new AttackArg();

            RoleData rd = GameData.Instance().Data;

            float minDamage = boss.attack[0];
            float maxDamage = boss.attack[1];

            if (minDamage < maxDamage)
            {
                arg.harm = UnityEngine.Random.Range(minDamage, maxDamage);
            }
            else
            {
                arg.harm = UnityEngine.Random.Range(maxDamage, minDamage);
            }

            arg.fire = boss.fire;
            arg.cold = boss.cold;
            arg.light = boss.lightning;
            arg.poison = boss.poison;

            arg.armorDefense = rd.Armor;

            double addHarm = 0;
            switch ((BossType)boss.key)
            {
                case BossType.巨蟹领主:
                    int num1 = (int)boss.effect[0];
                    // Pattern shared by several bosses: the counter starts at 0 and climbs by one
                    // per attack. A special fires when it is above 0 and divisible by effect[0],
                    // then the counter resets. With effect[0] of 3 the counter goes 0, 1, 2, 3, so
                    // the fourth attack is special, and every fourth attack after that.
                    if (bossAttackNum > 0 && bossAttackNum % num1 == 0)
                    {
                        // The special deals an extra (effect[1] − 100) percent of harm, so 200
                        // doubles it.
                        addHarm += arg.harm * (boss.effect[1] - 100) / 100;
                        bossAttackNum = 0;
                    }
                    else
                    {
                        bossAttackNum++;
                    }
                    break;
                case BossType.自然女神:
                    int num2 = (int)boss.effect[0];
                    if (bossAttackNum > 0 && bossAttackNum % num2 == 0)
                    {
                        // Marks a hit that the hero's OnRoleHited skips when the target's RoleID
                        // equals this boss type. The damage comes instead through bossHurtPerSec,
                        // which grows by effect[1] with every special and lasts for the battle.
                        arg.isBossSkill = true;
                        bossHurtPerSec += boss.effect[1];
                        bossAttackNum = 0;

                        if(target!=null)
                        PlayZiRanNvShenSkillEffect(target);
                    }
                    else
                    {
                        bossAttackNum++;

                        if(target!=null)
                        PlayZiRanNvShenAttackEffect(target);
                    }


                    break;
                case BossType.娜迦女士:

                    int num3 = (int)boss.effect[0];
                    // This counter never resets. On exactly the effect[0]-th attack, intervalTime
                    // switches to effect[1] for the rest of the battle, and StartBossAttack plays
                    // faster from then on.
                    bossAttackNum++;
                    if (bossAttackNum == num3)
                    {
                        intervalTime = (float)boss.effect[1];
                    }

                    break;
                case BossType.千面人偶:
                    int num4 = (int)boss.effect[0];
                    if (bossAttackNum > 0 && bossAttackNum % num4 == 0)
                    {
                        // Special hits replace the boss's own fire with effect[1] and heal the
                        // boss by effect[2], capped by the health setter.
                        arg.fire = boss.effect[1];
                        health += boss.effect[2];
                        bossAttackNum = 0;
                    }
                    else
                    {
                        bossAttackNum++;
                    }
                    break;
                case BossType.混沌邪神:
                    int num5 = (int)boss.effect[0];
                    int num6 = (int)boss.effect[3];
                    if (bossAttackNum > 0 && bossAttackNum % num5 == 0)
                    {
                        // Specials count into bossRepeatNum, and only the first effect[3] take
                        // effect: every element becomes effect[1] and the hero's armor is cut by
                        // effect[2] percent. Later specials still reset the counter but change
                        // nothing.
                        bossRepeatNum++;
                        if (bossRepeatNum <= num6)
                        {
                            double num = boss.effect[1];
                            arg.fire = num;
                            arg.cold = num;
                            arg.light = num;
                            arg.poison = num;
                            arg.armorDefense *= (1 - boss.effect[2] / 100);
                        }

                        bossAttackNum = 0;
                    }
                    else
                    {
                        bossAttackNum++;
                    }
                    break;
            }

            arg.harm += addHarm;

            return arg;
        }

        public void StartHeroAttack()
        {
            // Picks the animation and sound for the next hero attack and starts it; the damage is
            // built later through GetHeroAttackArg. Priority: a queued skill, then the 剑盾猛攻
            // follow-up, then a plain attack.
            if (target == null || target.IsDead())
                return;

            if (!string.IsNullOrEmpty(heroSkillId))
            {
                // Integer Range excludes 70, so random / 10 + 1 runs from 1 to 7; 45 gives
                // skill_5. This is used only when the skill data has no animation name.
                int random = UnityEngine.Random.Range(0, 70);
                string skillname = "skill_" + ((random / 10) + 1);

                SkillStruct skillInfo = Parser.GetSkill(heroSkillId);

                if (string.IsNullOrEmpty(skillInfo.skillname))
                {
                    attackName = skillname;
                }
                else
                {
                    // A skill's animation field may list several names separated by '|'; only the
                    // first is played.
                    string[] skillAtts = skillInfo.skillname.Split('|');
                    attackName = skillAtts[0];
                }

                if (skillInfo.name == "剑盾猛攻")
                {
                    attackSoundName = "剑盾猛攻1";
                }
                else
                {
                    attackSoundName = skillInfo.name;
                }

                if (skillInfo.name == "治疗术")
                {
                    PlayZhiLiaoShuEffect();
                }
                else if (skillInfo.name == "剑盾猛攻")
                {
                    if(target!=null)
                    {
                        int dir = 0;
                        // dir is 1 when the target stands to the right and 2 otherwise;
                        // PlayJianDunMengGongEffect flips the effect for anything but 1.
                        if (target.transform.localPosition.x > transform.localPosition.x)
                        {
                            dir = 1;
                        }
                        else
                        {
                            dir = 2;
                        }
                        PlayJianDunMengGongEffect(dir);
                    }
                    
                }
                else if (skillInfo.name == "嗜魔")
                {
                    if (target != null)
                    PlayShiMoEffect(target);
                }
                else if (skillInfo.name == "能量护盾")
                {
                    PlayNengLiangHuDunEffect();
                }
            }
            else if (isInJianDun)
            {
                attackName = "skill_3";
                attackSoundName = "剑盾猛攻2";
            }
            else
            {
                // Plain attacks pick either of two animations with equal odds.
                int random = UnityEngine.Random.Range(0, 100);
                if (random < 50)
                {
                    attackName = "attack_1";
                    attackSoundName = "普通攻击砍";
                }
                else
                {
                    attackName = "attack_2";
                    attackSoundName = "普通攻击刺";
                }
            }

            roleCtr.PlayAttack(attackName);
        }

        public void StartMonsterAttack()
        {
            // Monsters have a single attack animation.
            attackName = "attack_1";
            roleCtr.PlayAttack(attackName);
        }

        public void StartBossAttack()
        {
            // Sound is cleared first, so a boss type without a case keeps an empty sound name.
            attackSoundName = string.Empty;
            BossType bossType = (BossType)boss.key;
            switch (bossType)
            {
                case BossType.巨蟹领主:
                case BossType.自然女神:
                case BossType.千面人偶:
                    int num1 = (int)boss.effect[0];
                    // Mirrors the special test in GetBossAttackArg, read before that call advances
                    // the counter. For these three types the special plays attack_1 and ordinary
                    // attacks play skill_1.
                    if (bossAttackNum > 0 && bossAttackNum % num1 == 0)
                    {
                        attackName = "attack_1";

                        if (bossType == BossType.巨蟹领主)
                        {
                            attackSoundName = "巨蝎领主普通攻击";
                        }
                        else if (bossType == BossType.自然女神)
                        {
                            attackSoundName = "自然女神攻击";
                        }
                        else
                        {
                            attackSoundName = "千面人偶技能";
                        }
                    }
                    else
                    {
                        attackName = "skill_1";

                        if (bossType == BossType.巨蟹领主)
                        {
                            attackSoundName = "巨蝎领主跳踩技能";
                        }
                        else if (bossType == BossType.自然女神)
                        {
                            attackSoundName = "自然女神攻击";
                        }
                        else
                        {
                            attackSoundName = "千面人偶攻击";
                        }
                    }

                    break;
                case BossType.娜迦女士:
                    attackSoundName = "娜迦女士攻击";

                    int num2 = (int)boss.effect[0];
                    if (bossAttackNum >= num2)
                    {
                        attackName = "attack_1";
                        // Once the interval change has happened, attacks play at double animation
                        // speed; before it, at normal speed.
                        roleCtr.sa.timeScale = 2;
                    }
                    else
                    {
                        attackName = "attack_1";
                        roleCtr.sa.timeScale = 1;
                    }
                    break;
                case BossType.混沌邪神:
                    int num3 = (int)boss.effect[0];
                    int num4 = (int)boss.effect[3];

                    attackSoundName = "混沌邪神攻击";
                    attackName = "attack_1";
                    // The skill animation plays only while specials still apply, matching the
                    // bossRepeatNum cap in GetBossAttackArg, which increments the count later.
                    if (bossAttackNum > 0 && bossAttackNum % num3 == 0 && bossRepeatNum < num4)
                    {
                        attackName = "skill_1";
                        attackSoundName = "混沌邪神技能";
                    }
                    break;
            }

            roleCtr.PlayAttack(attackName);
        }

        public void OnEndAttack()
        {
            // Clears the queued skill and the names chosen for the attack that just finished.
            if(!string.IsNullOrEmpty(heroSkillId))
            {
                heroSkillId = null;
            }
            attackName = null;
            attackSoundName = null;
        }

        public void OnRoleHited()
        {
            // Works out the damage this role takes from its target. The attacker's RoleBattle
            // builds the AttackArg, and this side applies its own resistances, dodge, shield and
            // health. Physical harm falls as harm / (armor / 900 + 1): 100 harm into 900 armor
            // deals 50. Each element deals attack minus resistance times its multiplier, floored
            // at 0.
            RoleData rd = GameData.Instance().Data;
            switch (roleCtr.roleType)
            {
                case RoleType.Hero:
                    AttackArg arg = null;
                    if (target.roleType == RoleType.Boss)
                    {
                        arg = target.roleBattle.GetBossAttackArg();
                    }
                    else if (target.roleType == RoleType.Monster)
                    {
                        arg = target.roleBattle.GetMonsterAttackArg();
                    }

                    // arg stays null for a target of any other type, and the hit ends after
                    // logging.
                    if (arg == null)
                    {
                        Debug.LogError("arg is null,id" + target.RoleID);
                        return;
                    }

                    bool isToBeHurted = true;

                    // 自然女神 specials do no direct damage; GetBossAttackArg feeds bossHurtPerSec
                    // instead.
                    if (arg.isBossSkill && target.RoleID == (int)BossType.自然女神)
                    {
                        isToBeHurted = false;
                    }

                    if (isToBeHurted)
                    {
                        // Dodge chance is capped at 45 percent whatever rd.Dodge holds.
                        int num1 = (int)rd.Dodge > 45 ? 45 : (int)rd.Dodge;
                        int num2 = UnityEngine.Random.Range(0, 100);
                        if (num2 < num1)
                        {
                            int equipID = 2632;
                            if (rd.IsEquipOnRole(equipID))
                            {
                                EquipmentStruct equipInfo = Parser.GetEquipment(equipID.ToString());
                                num2 = UnityEngine.Random.Range(0, 100);
                                if (num2 < equipInfo.espeff[0])
                                {
                                    double num = rd.Mana * equipInfo.espeff[1] / 100;
                                    rd.ChangeMana(num);
                                    EventKit.Broadcast("Hero_Recovery_Mana", num);
                                }
                            }

                            // Skill 8 on a dodge heals effect[0] percent of max life through an
                            // event.
                            int malusheng = 8;

                            if (rd.IsSkillOnRole(malusheng))
                            {
                                SkillStruct smalusheng = Parser.GetSkill(malusheng.ToString());

                                double num = rd.Life * smalusheng.effect[0] / 100;
                                EventKit.Broadcast("Hero_Recovery_Life", transform, num);
                            }

                            // Direction sent with the dodge event: 1 when the hero's skeleton is
                            // flipped.
                            int dir = roleCtr.sa.skeleton.FlipX ? 1 : 0;
                            
                            EventKit.Broadcast("Hero_Avoid_Hit", transform,dir);
                        }
                        else if (isInJianDun)
                        {
                            heroSkillId = null;
                            attackTime = UnityEngine.Time.time;
                        }
                        else
                        {
                            // Suit 2 with four pieces gives a chance to heal effect4[1] percent of
                            // life. Suit 4 with four pieces cuts all incoming elements by
                            // effect4[0] percent before resistances.
                            foreach (int suitsKey in suits.Keys)
                            {
                                int num = 0;
                                suits.TryGetValue(suitsKey, out num);
                                switch (suitsKey)
                                {
                                    case 2:
                                        if (num >= 4)
                                        {
                                            SuitsStruct st = Parser.GetSuit(suitsKey.ToString());
                                            num2 = UnityEngine.Random.Range(0, 100);
                                            if (num2 < st.effect4[0])
                                            {
                                                double shenmi4 = rd.Life * st.effect4[1] / 100;
                                                rd.ChangeLife(shenmi4);
                                            }
                                        }
                                        break;
                                    case 4:
                                        if (num >= 4)
                                        {
                                            SuitsStruct st = Parser.GetSuit(suitsKey.ToString());
                                            double rate = 1 - st.effect4[0] / 100;
                                            arg.fire *= rate;
                                            arg.cold *= rate;
                                            arg.light *= rate;
                                            arg.poison *= rate;
                                        }
                                        break;
                                }
                            }

                            arg.armorDefense -= arg.armor;
                            double harmNum = arg.harm / (arg.armorDefense / 900 + 1);
                            double fireNum = (arg.fire - rd.AntiFire) * arg.elementsweak[0];
                            double coldNum = (arg.cold - rd.AntiCold) * arg.elementsweak[1];
                            double lightNum = (arg.light - rd.AntiLight) * arg.elementsweak[2];
                            double poisonNum = (arg.poison - rd.AntiPoison) * arg.elementsweak[3];
                            // Elements are floored here, before the shield, so a fully resisted
                            // element adds nothing for the shield to absorb.
                            fireNum = fireNum < 0 ? 0 : fireNum;
                            coldNum = coldNum < 0 ? 0 : coldNum;
                            lightNum = lightNum < 0 ? 0 : lightNum;
                            poisonNum = poisonNum < 0 ? 0 : poisonNum;

                            if (powerHuDun > 0)
                            {
                                // The shield absorbs the whole hit while it holds more points than
                                // the total: 80 shield against 50 damage leaves 30. Otherwise
                                // every part is scaled down so that only the overflow lands: 30
                                // shield against 50 damage gives a rate of 0.4, so 20 damage.
                                double needFilter = harmNum + fireNum + coldNum + lightNum + poisonNum;
                                double cutNum = powerHuDun - needFilter;
                                if (cutNum > 0)
                                {
                                    powerHuDun = cutNum;
                                    harmNum = 0;
                                    fireNum = 0;
                                    coldNum = 0;
                                    lightNum = 0;
                                    poisonNum = 0;
                                }
                                else
                                {
                                    //护盾破碎,只承受超出护盾的部分
                                    double rate = -cutNum / needFilter;
                                    harmNum *= rate;
                                    fireNum *= rate;
                                    coldNum *= rate;
                                    lightNum *= rate;
                                    poisonNum *= rate;
                                    powerHuDun = 0;
                                }
                            }

                            double elements = fireNum + coldNum + lightNum + poisonNum;
                            double lifeNum = harmNum + elements;
                            // Life loss goes to RoleData; the hero's own health property is not
                            // used.
                            rd.ChangeLife(-lifeNum);

                            int dir = roleCtr.sa.skeleton.FlipX ? 1 : 0;
                            // Hits on the hero are always sent with isCritical false.
                            HitInfo hinfo =new HitInfo() { attacker=target.roleBattle,dir=dir,harm=harmNum,elements=elements,magic=0,isCritical=false};
                            EventKit.Broadcast("Hurt_Life_Num",hinfo);

                            // Suit 5 with four pieces gives a chance to return the full life loss
                            // to the attacker's health, which can kill it through the setter.
                            if (suits.ContainsKey(5))
                            {
                                int num = suits[5];
                                if (num >= 4)
                                {
                                    num2 = UnityEngine.Random.Range(0, 100);
                                    SuitsStruct st = Parser.GetSuit(5.ToString());
                                    if (num2 < st.effect4[0])
                                    {
                                        target.roleBattle.health -= lifeNum;
                                    }
                                }
                            }
                        }
                    }

                    break;
                case RoleType.Monster:
                    // Built on the hero's component, whose target is this monster, so the hero's
                    // side effects happen here.
                    AttackArg atk = target.roleBattle.GetHeroAttackArg();

                    // Palsy stuns: the monster goes to idle, and its next attack is delayed by
                    // palsy seconds on top of the current schedule.
                    if (atk.palsy > 0)
                    {
                        roleCtr.SetIdle("idle_1");
                        attackTime = attackTime + atk.palsy;
                    }

                    double totalDmg = 0;

                    atk.armorDefense -= atk.armor;
                    double dmg = atk.harm / (atk.armorDefense / 900 + 1);
                    double fire = (atk.fire - monster.fireres) * atk.elementsweak[0];
                    double cold = (atk.cold - monster.coldres) * atk.elementsweak[1];
                    double light = (atk.light - monster.lightningres) * atk.elementsweak[2];
                    double poison = (atk.poison - monster.poisonres) * atk.elementsweak[3];

                    fire = fire < 0 ? 0 : fire;
                    cold = cold < 0 ? 0 : cold;
                    light = light < 0 ? 0 : light;
                    poison = poison < 0 ? 0 : poison;

                    double element = fire + cold + light + poison;

                    // Magic replaces physical damage instead of adding to it, and element damage
                    // is kept in both cases: 60 magic with 10 element deals 70 whatever dmg was.
                    if (atk.magic > 0)
                    {
                        totalDmg = atk.magic + element;
                    }
                    else
                    {
                        totalDmg = dmg + element;
                    }

                    // Goes through the setter, so lethal damage calls OnDie.
                    health -= totalDmg;

                    string key = roleCtr.RoleID.ToString();
                    // Sends the monster's RoleID as a string with its remaining health.
                    EventKit.Broadcast("Monster_Hited",key, health);

                    int dir1 = roleCtr.sa.skeleton.FlipX ? 1 : 0;

                    HitInfo hinfo1 = new HitInfo() { attacker = target.roleBattle, dir = dir1, harm = dmg, elements=element,magic=atk.magic, isCritical = atk.isCritical };
                    EventKit.Broadcast("Hurt_Life_Num", hinfo1);
                    break;
                case RoleType.Boss:
                    // Same math as the monster branch, except that palsy is ignored for bosses.
                    AttackArg atk1 = target.roleBattle.GetHeroAttackArg();

                    double totalDmg1 = 0;

                    atk1.armorDefense -= atk1.armor;
                    double dmg1 = atk1.harm / (atk1.armorDefense / 900 + 1);
                    double fire1 = (atk1.fire - boss.fireres) * atk1.elementsweak[0];
                    double cold1 = (atk1.cold - boss.coldres) * atk1.elementsweak[1];
                    double light1 = (atk1.light - boss.lightningres) * atk1.elementsweak[2];
                    double poison1 = (atk1.poison - boss.poisonres) * atk1.elementsweak[3];

                    fire1 = fire1 < 0 ? 0 : fire1;
                    cold1 = cold1 < 0 ? 0 : cold1;
                    light1 = light1 < 0 ? 0 : light1;
                    poison1 = poison1 < 0 ? 0 : poison1;

                    double element1 = fire1 + cold1 + light1 + poison1;

                    if (atk1.magic > 0)
                    {
                        totalDmg1 = atk1.magic + element1;
                    }
                    else
                    {
                        totalDmg1 = dmg1 + element1;
                    }

                    // The setter also caps boss health at its data value.
                    health -= totalDmg1;

                    // Unlike the monster event, this one sends the RoleID as a number.
                    EventKit.Broadcast("Boss_Life_Change", roleCtr.RoleID, health);

                    int dir2 = roleCtr.sa.skeleton.FlipX ? 1 : 0;

                    HitInfo hinfo2 = new HitInfo() { attacker = target.roleBattle, dir = dir2, harm = dmg1, elements = element1,magic= atk1.magic, isCritical = atk1.isCritical };

                    EventKit.Broadcast("Hurt_Life_Num", hinfo2);
                    break;
            }
        }

        public void OnDie()
        {
            // Kills this role and stops both sides' attack loops. The hero also runs it on
            // Hero_Dead, and the health setter calls it at or below 1.
            roleCtr.Die();
            isStartBattle = false;
            target.roleBattle.isStartBattle = false;
        }

        IEnumerator JianDun()
        {
            // Closes the 剑盾猛攻 window opened when the skill resolved.
            yield return new WaitForSeconds(0.4f);
            isInJianDun = false;
        }

        IEnumerator HurtPerSecondOnMonsterAndBoss()
        {
            // One WaitForSeconds object is reused for every tick.
            UnityEngine.WaitForSeconds wWaitForSeconds = new WaitForSeconds(1);
            int tBattleNum = battleNum;

            while (true)
            {
                if (!isStartBattle)
                    yield break;

                yield return wWaitForSeconds;
              
                    // Re-checked after the wait: the battle may have ended, or a new one may have
                    // started with a different battleNum.
                    if (!isStartBattle || tBattleNum != battleNum)
                        yield break;

                    if (heroHurtPerSec > 0)
                    {
                        RoleBattle tRoleBattle = target.roleBattle;
                        // Applied through the target's health setter, so bleed can kill.
                        tRoleBattle.health -= heroHurtPerSec;
                        bool isFlipX = target.sa.skeleton.FlipX;

                        int dir = isFlipX ? 1 : 0;

                        EventKit.Broadcast("Monster_And_Boss_Hurt_Per_Second", target.transform, target.roleType, dir, heroHurtPerSec);
                    }
                
            }
        }

        private void PlayZhiLiaoShuEffect()
        {
            // Effect helpers share one pattern: find a child by name, or else load Effects/<name>
            // from Resources, parent it at zero offset, and draw it 6 sorting steps above the
            // role's child m renderer. Later calls reuse that child, so the child name and the
            // resource name must stay the same.
            Transform effect = transform.Find("zhiliaoshu");

            if (effect == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Effects/zhiliaoshu");
                GameObject go = GameObject.Instantiate<GameObject>(prefab);
                Transform trans = go.transform;
                trans.name = "zhiliaoshu";
                trans.SetParent(transform);
                trans.localScale = Vector3.one;
                trans.localPosition = Vector3.zero;
                effect = trans;

                Renderer renderer = transform.Find("m").GetComponent<Renderer>();

                Renderer effet = effect.GetComponent<Renderer>();
                effet.sortingOrder = renderer.sortingOrder + 6;
            }

            SkeletonAnimation sa = effect.GetComponent<SkeletonAnimation>();
            // Plays once; the effect object remains afterwards.
            sa.state.SetAnimation(0, "idle_1", false);
        }

        private void PlayJianDunMengGongEffect(int dir)
        {
            Transform effect = transform.Find("jiandunmenggong");

            if (effect == null)
            {

                GameObject prefab = Resources.Load<GameObject>("Effects/jiandunmenggong");
                GameObject go = GameObject.Instantiate<GameObject>(prefab);
                Transform trans = go.transform;
                trans.name = "jiandunmenggong";
                trans.SetParent(transform);
                trans.localScale = Vector3.one;
                trans.localPosition = Vector3.zero;
                effect = trans;

                Renderer renderer = transform.Find("m").GetComponent<Renderer>();

                Renderer effet = effect.GetComponent<Renderer>();
                effet.sortingOrder = renderer.sortingOrder + 6;
            }

            effect.gameObject.SetActive(true);

            SkeletonAnimation esa = effect.GetComponent<SkeletonAnimation>();
            // dir 1 (target on the right) leaves the effect unflipped; any other value flips it.
            esa.skeleton.FlipX = dir == 1 ? false : true;
            // Hidden on completion. The null check covers an effect destroyed before its animation
            // ends.
            esa.state.SetAnimation(0, "idle_1", false).Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount) {
                if (esa == null)
                    return;

                esa.gameObject.SetActive(false);
            };
        }

        private void PlayShiMoEffect(RoleController target)
        {
            // Attached to the target, not to this role.
            Transform tr = target.transform;

            Transform effect = tr.Find("shimo");
            if (effect == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Effects/shimo");
                GameObject go = GameObject.Instantiate<GameObject>(prefab);
                Transform trans = go.transform;
                trans.name = "shimo";
                trans.SetParent(tr);
                trans.localScale = Vector3.one;
                trans.localPosition = Vector3.zero;
                effect = trans;

                Renderer renderer = tr.Find("m").GetComponent<Renderer>();

                Renderer effet = effect.GetComponent<Renderer>();
                effet.sortingOrder = renderer.sortingOrder + 6;
            }

            SkeletonAnimation sa = effect.GetComponent<SkeletonAnimation>();
            sa.state.SetAnimation(0, "buff_1", false);
        }

        private void PlayMoShuShiEffect(RoleController target)
        {
            // Attached to the target for the skill 13 proc.
            Transform tr = target.transform;
            Transform effect = tr.Find("moshushi");
            if (effect == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Effects/moshushi");
                GameObject go = GameObject.Instantiate<GameObject>(prefab);
                Transform trans = go.transform;
                trans.name = "moshushi";
                trans.SetParent(tr);
                trans.localScale = Vector3.one;
                trans.localPosition = Vector3.zero;
                effect = trans;

                Renderer renderer = tr.Find("m").GetComponent<Renderer>();

                Renderer effet = effect.GetComponent<Renderer>();
                effet.sortingOrder = renderer.sortingOrder + 6;
            }

            SkeletonAnimation sa = effect.GetComponent<SkeletonAnimation>();
            sa.state.SetAnimation(0, "idle_1", false);
        }

        private void PlayLengXueEffect(RoleController target)
        {
            // Attached to the target for the skill 15 proc.
            Transform tr = target.transform;
            Transform effect = tr.Find("lengxue");
            if (effect == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Effects/lengxue");
                GameObject go = GameObject.Instantiate<GameObject>(prefab);
                Transform trans = go.transform;
                trans.name = "lengxue";
                trans.SetParent(tr);
                trans.localScale = Vector3.one;
                trans.localPosition = Vector3.zero;
                effect = trans;

                Renderer renderer = tr.Find("m").GetComponent<Renderer>();

                Renderer effet = effect.GetComponent<Renderer>();
                effet.sortingOrder = renderer.sortingOrder + 6;
            }

            SkeletonAnimation sa = effect.GetComponent<SkeletonAnimation>();
            sa.state.SetAnimation(0, "idle_1", false);
        }

        private void PlayNengLiangHuDunEffect()
        {
            Transform effect = transform.Find("nenglianghudun");
            if (effect == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Effects/nenglianghudun");
                GameObject go = GameObject.Instantiate<GameObject>(prefab);
                Transform trans = go.transform;
                trans.name = "nenglianghudun";
                trans.SetParent(transform);
                trans.localScale = Vector3.one;
                trans.localPosition = Vector3.zero;
                effect = trans;

                Renderer renderer = transform.Find("m").GetComponent<Renderer>();

                Renderer effet = effect.GetComponent<Renderer>();
                effet.sortingOrder = renderer.sortingOrder + 6;
            }

            effect.gameObject.SetActive(true);


            SkeletonAnimation sa = effect.GetComponent< SkeletonAnimation>();
            // Loops until StopNengLiangHuDunEffect hides it, which the powerHuDun setter calls
            // when the shield reaches 0.
            sa.state.SetAnimation(0, "idle_1", true);
        }

        private void StopNengLiangHuDunEffect()
        {
            Transform effect = transform.Find("nenglianghudun");
            if (effect != null)
            {
                effect.gameObject.SetActive(false);
            }
        }

        private void PlayZiRanNvShenSkillEffect(RoleController target)
        {
            // Attached to the hero for a 自然女神 special.
            Transform tr = target.transform;

            Transform effect = tr.Find("zirannvshenskill");

            if (effect == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Effects/zirannvshenskill");
                GameObject go = GameObject.Instantiate<GameObject>(prefab);
                Transform trans = go.transform;
                trans.name = "zirannvshenskill";
                trans.SetParent(tr);
                trans.localScale = Vector3.one;
                trans.localPosition = Vector3.zero;
                effect = trans;

                Renderer renderer = tr.Find("m").GetComponent<Renderer>();

                Renderer effet = effect.GetComponent<Renderer>();
                effet.sortingOrder = renderer.sortingOrder + 6;
            }

            SkeletonAnimation sa = effect.GetComponent<SkeletonAnimation>();
            sa.state.SetAnimation(0, "idle_1", false);
        }

        private void PlayZiRanNvShenAttackEffect(RoleController target)
        {
            // Attached to the hero for an ordinary 自然女神 attack.
            Transform tr = target.transform;
            Transform effect = tr.Find("zirannvshenattack");

            if (effect == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Effects/zirannvshenattack");
                GameObject go = GameObject.Instantiate<GameObject>(prefab);
                Transform trans = go.transform;
                trans.name = "zirannvshenattack";
                trans.SetParent(tr);
                trans.localScale = Vector3.one;
                trans.localPosition = Vector3.zero;
                effect = trans;

                Renderer renderer = tr.Find("m").GetComponent<Renderer>();

                Renderer effet = effect.GetComponent<Renderer>();
                effet.sortingOrder = renderer.sortingOrder + 6;
            }

            SkeletonAnimation sa = effect.GetComponent<SkeletonAnimation>();
            sa.state.SetAnimation(0, "idle_1", false);
        }

        IEnumerator HurtPerSecondOnHero()
        {
            UnityEngine.WaitForSeconds wWaitForSeconds = new WaitForSeconds(1);
            int tBattleNum = battleNum;

            while (true)
            {
                if (!isStartBattle)
                    yield break;

                yield return wWaitForSeconds;

                // Same double exit check as the hero's bleed loop.
                if (!isStartBattle || tBattleNum != battleNum)
                    yield break;

                if (bossHurtPerSec > 0)
                {
                    // Life loss goes straight to RoleData, with an event for the popup at the
                    // target's position.
                    EventKit.Broadcast("Hero_Hurt_Per_Second", bossHurtPerSec, target.transform.position, 0);

                    RoleData rd = GameData.Instance().Data;
                    rd.ChangeLife(-bossHurtPerSec);
                }
            }
        }

        private void OnHandleHeroUseOneProps(string key)
        {
            // Handles a bag item id from Use_Click_Props. Checks run in order: battle-state bans,
            // movement for 51 and 52, high floors for 51 and 52, then once-per-run potions. A
            // refused item is neither used nor removed; int.Parse requires a numeric key.
            if (roleCtr.roleType != RoleType.Hero)
                return;

            int itemid = int.Parse(key);

            // During battle 51, 52 and 54 are refused; outside battle only 53 is.
            if (isStartBattle)
            {
                if (itemid == 51)
                {
                    AuxExPanel.me.Toast("战斗过程中不能使用大师传送卷轴");
                    return;
                }
                else if (itemid == 52)
                {
                    AuxExPanel.me.Toast("战斗过程中不能使用不稳定传送卷轴");
                    return;
                }
                else if (itemid == 54)
                {
                    AuxExPanel.me.Toast("战斗过程中不能使用回城卷轴");
                   
                    return;
                }
            }
            else
            {
                if(itemid == 53)
                {
                    AuxExPanel.me.Toast("非战斗状态下不可使用逃脱卷轴");
                    return;
                }
            }

            if (itemid == 51 || itemid == 52)
            {
                bool isWalking = roleCtr.IsRoleWalking();
                // Requires both that the hero is standing still and that the camera follow has
                // finished.
                bool isFinish = IsFinishedFollow();

                if (isWalking || !isFinish)
                {
                    AuxExPanel.me.Toast("移动过程中不能使用传送卷轴");
                    return;
                }
            }

            // Floors above 10000 also refuse 51 and 52.
            if (GameData.Instance().Floor>10000)
            {
                if (itemid == 51)
                {
                    AuxExPanel.me.Toast("Boss关卡中不能使用大师传送卷轴");
                    return;
                }
                else if (itemid == 52)
                {
                    AuxExPanel.me.Toast("Boss关卡中不能使用不稳定传送卷轴");
                    return;
                }
                
            }

            // The flags set below last until OnHandleLeaveBattle clears them.
            if (itemid == 39 && GameData.Instance().expPotion)
            {
                AuxExPanel.me.Toast("本次探险已经使用过了经验药水");
                return;
            }
            else if (itemid == 40 && GameData.Instance().goldPotion)
            {
                AuxExPanel.me.Toast("本次探险已经使用过了黄金药水");
                return;
            }
            else if (itemid == 41 && GameData.Instance().treasurePotion)
            {
                AuxExPanel.me.Toast("本次探险已经使用过了寻宝药水");
                return;
            }

            switch (int.Parse(key))
            {
                // 31 to 34 restore life and 35 to 38 restore mana by the amounts shown, announcing
                // the id and the amount.
                case 31:
                    GameData.Instance().Data.ChangeLife(200);
                    EventKit.Broadcast("Use_One_Life_Water", 31, 200);
                    break;
                case 32:
                    GameData.Instance().Data.ChangeLife(500);
                    EventKit.Broadcast("Use_One_Life_Water", 32, 500);
                    break;
                case 33:
                    GameData.Instance().Data.ChangeLife(1000);
                     EventKit.Broadcast("Use_One_Life_Water", 33, 1000);
                    break;
                case 34:
                    GameData.Instance().Data.ChangeLife(2500);
                    EventKit.Broadcast("Use_One_Life_Water", 34, 2500);
                    break;
                case 35:
                    GameData.Instance().Data.ChangeMana(50);
                     EventKit.Broadcast("Use_One_Mana_Water", 35, 50);
                    break;
                case 36:
                    GameData.Instance().Data.ChangeMana(100);
                    EventKit.Broadcast("Use_One_Mana_Water", 36, 100);
                    break;
                case 37:
                    GameData.Instance().Data.ChangeMana(200);
                    EventKit.Broadcast("Use_One_Mana_Water",37, 200);
                    break;
                case 38:
                    GameData.Instance().Data.ChangeMana(350);
                     EventKit.Broadcast("Use_One_Mana_Water", 38, 350);
                    break;
                case 39:
                    GameData.Instance().expPotion = true;
                    break;
                case 40:
                    GameData.Instance().goldPotion = true;
                    break;
                case 41:
                    GameData.Instance().treasurePotion = true;
                    break;
                case 51:
                    // This component is passed to the listener, and the item is not deducted here.
                    EventKit.Broadcast("Fixed_Transfer",this);
                    break;
                case 52:
                    EventKit.Broadcast("Random_Transfer");
                    break;
                case 53:
                    EventKit.Broadcast("Hero_Escape");
                    break;
                case 54:
                    // 54 waits for confirmation. Only confirming deducts it and raises hero exit,
                    // which this component also handles in OnHandleLeaveBattle; cancelling keeps
                    // the item.
                    AuxExPanel.me.Msgbox("是否确定回城?", "确定", "取消", () => {

                        GameData.Instance().DeductFromBag(key);
                        EventKit.Broadcast("Use_One_Props", itemid);
                        EventKit.Broadcast("hero exit", 1);
                    }, () => {
                    });
                    break;
            }

            // Every other id, including ids with no case, is deducted and announced.
            if (itemid != 51 && itemid != 54)
            {
                GameData.Instance().DeductFromBag(key);
                EventKit.Broadcast("Use_One_Props", itemid);
            }
        }

        public void OnHandlePlaySkill(string key)
        {
            // Queues a skill. Setting attackTime to now makes LateUpdate start the skill attack on
            // the next frame instead of waiting for the interval.
            heroSkillId = key;

            attackTime = UnityEngine.Time.time;

            // The mana cost is cost[0] of the skill data, skipped once after the 魔法吞噬者 suit
            // cleared isCostBlue.
            if (!isCostBlue)
            {
                isCostBlue = true;
            }
            else
            {
                SkillStruct sk = Parser.GetSkill(key);
                if (sk.cost.Count > 0)
                {
                    double num = sk.cost[0];
                    RoleData data = GameData.Instance().Data;
                    data.ChangeMana(-num);
                }
            }
        }

        public void OnHandleEnterNextLevel()
        {
            // Moving to the next level drops the shield; the check keeps the setter from dividing
            // Power when no shield is up.
            if(powerHuDun>0)
            {
                powerHuDun = 0;
            }
      
        }

        public void OnHandleLeaveBattle(int flag)
        {
            // hero exit resets the per-run potion flags, the magic charges and the shield. Each
            // reset is guarded, so the setters run their Build or Power side effects only when
            // there was something to end.
            GameData gd = GameData.Instance();

            gd.expPotion = false;
            gd.goldPotion = false;
            gd.treasurePotion = false;

            if(magicNum>0)
            {
                magicNum = 0;
            }

            if(powerHuDun>0)
            {
                powerHuDun = 0;
            }
        }

        public bool IsFinishedFollow()
        {
            // Returns true when no FollowRole can be found on the main camera, so a missing camera
            // never blocks teleport items.
            bool isFinsh = true;
            if(follow==null)
            {
                Camera tMC = Camera.main;
                if(tMC!=null)
                follow = tMC.GetComponent<FollowRole>();

            }

            if (follow != null)
            {
                isFinsh = follow.IsFollowFinished();
            }

            return isFinsh;
        }
    }
}
