using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;

namespace Game.Tests
{
    public partial class CombatTests
    {
        // ---- the scene's part ----

        /// <summary>A one-hand sword equipped in the profile (the default profile has none), its combo of attacks.</summary>
        static GameSceneBuilder Scene(int comboLength = 3, bool normalFlow = false)
        {
            GameSceneBuilder b = GameSceneBuilder.Create(normalFlow);
            for (int i = 0; i < comboLength; i++)
            {
                MightyActionData attack = GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Target), GameSceneBuilder.Attack(1f), (ActionAnimationAlias)(10 + i));
                attack.Name = "Slash" + i;
                b.WeaponActions.Add(attack);
            }
            b.Equip(GearType.OneHandSword, "stuff-onehandsword-neutral-1");
            foreach (GearType armour in new[] { GearType.Helmet, GearType.Shoulder, GearType.Chest, GearType.Gauntlets, GearType.Pants, GearType.Boots })
            {
                b.Equip(armour, "stuff-" + armour.ToString().ToLowerInvariant() + "-neutral-1");
            }
            return b;
        }

        static SharedCommandsReceiver Receiver()
        {
            return GameSceneBuilder.Shared<SharedCommandsReceiver>("commandsReceiver");
        }

        /// <summary>
        /// The plain melee enemy's tree: while alive, detect a foe, target it, attack in range or walk to it (idle
        /// otherwise); dead, the Death task.
        /// </summary>
        static ExternalBehaviorTree MeleeTree()
        {
            SharedFloat detectRange = GameSceneBuilder.Shared<SharedFloat>("detectRange");
            SharedFloat attackRange = GameSceneBuilder.Shared<SharedFloat>("attackRange");
            Task fight = new Sequence()
                .AddChild(new Detect { m_targetType = TargetTypes.Enemy, m_detectRange = detectRange })
                .AddChild(new Target { m_targetType = TargetTypes.Enemy, m_commandReceiver = Receiver() })
                .AddChild(new Selector()
                    .AddChild(new Sequence()
                        .AddChild(new Detect { m_targetType = TargetTypes.Target, m_detectRange = attackRange })
                        .AddChild(new WelroLor.Attack { m_commandsReceiver = Receiver() }))
                    .AddChild(new MoveToTarget { m_commandReceiver = Receiver(), m_minDistance = attackRange }));
            Task root = new Selector()
                .AddChild(new Sequence()
                    .AddChild(new IsAlive())
                    .AddChild(new Selector()
                        .AddChild(fight)
                        .AddChild(new Detect { m_targetType = TargetTypes.Self })))
                .AddChild(new Death { m_commandReceiver = Receiver() });
            return GameSceneBuilder.Tree(root, detectRange, attackRange);
        }

        /// <summary>An enemy that stands still while alive and dies through its tree.</summary>
        static ExternalBehaviorTree IdleTree()
        {
            Task root = new Selector()
                .AddChild(new Sequence().AddChild(new IsAlive()).AddChild(new Detect { m_targetType = TargetTypes.Self }))
                .AddChild(new Death { m_commandReceiver = Receiver() });
            return GameSceneBuilder.Tree(root);
        }

        /// <summary>The arena with an enemy of the given tree spawned at a position and done with its spawn animation.</summary>
        static Enemy ArenaEnemy(out GameSceneBuilder b, ExternalBehaviorTree tree, Vector3 position)
        {
            b = Scene();
            b.EnemyPrefab("SoldierSkeleton", tree);
            b.Start();
            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", position);
            Run(0.5f);
            return enemy;
        }

        static int Tracked(GameSceneBuilder b, string total)
        {
            object tracker = GameSceneBuilder.Get<object>(b.Game, "m_floorDamageTracker");
            return (int)tracker.GetType().GetField(total).GetValue(tracker);
        }

        static CommandsReceiver Commands(GameCharacter character)
        {
            return GameSceneBuilder.Get<CommandsReceiver>(character, "m_commandsReceiver");
        }

        static void Run(float seconds)
        {
            PlayerLoop.Run(seconds);
        }

        /// <summary>Runs frames until the condition holds; fails with the game's logged errors otherwise.</summary>
        static void Until(System.Func<bool> condition, float seconds, string what)
        {
            Assert.True(GameSceneBuilder.RunUntil(condition, seconds), what + "\n" + GameSceneBuilder.ErrorText);
        }

        static void AssertNoErrors()
        {
            Assert.True(PlayerLoop.ExceptionCount == 0 && GameSceneBuilder.Errors.Count == 0, GameSceneBuilder.ErrorText);
        }

        // ---- jobs ----

        [Fact]
        public void C1_fighters_come_into_play_registered_with_full_hp()
        {
            GameSceneBuilder b = Scene();
            b.EnemyPrefab("SoldierSkeleton", MeleeTree());
            b.Start();
            AssertNoErrors();

            HumanGamePlayer player = b.Player;
            Assert.Same(player, b.Entities.GetCharacter(player.CharacterId));
            Assert.True(player.BaseStats.HP > 0);
            Assert.Equal(player.BaseStats.HP, player.CurrentStats.HP);
            Assert.Contains(player.GetTargetable(), b.Entities.TargetManager.TargetableEntities[(int)TargetableSide.Human]);

            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", new Vector3(20f, 0f, 0f));
            Assert.Same(enemy, b.Entities.GetCharacter(enemy.CharacterId));
            // Level 1 stats plus the arena's difficulty (1): EnemyStats.csv at level 2.
            Assert.Equal(EnemyGenerator.GetStat(GameStats.HP, 2), enemy.BaseStats.HP, 3);
            Assert.Equal(enemy.BaseStats.HP, enemy.CurrentStats.HP);
            // Targetable only once its spawn animation is over.
            Assert.DoesNotContain(enemy.GetTargetable(), Targetables(b, TargetableSide.Monster));
            Run(0.5f);
            Assert.Contains(enemy.GetTargetable(), Targetables(b, TargetableSide.Monster));
            AssertNoErrors();
        }

        static List<Targetable> Targetables(GameSceneBuilder b, TargetableSide side)
        {
            List<Targetable> list;
            return b.Entities.TargetManager.TargetableEntities.TryGetValue((int)side, out list) ? list : new List<Targetable>();
        }

        [Fact]
        public void C2_player_moves_at_speed_and_rolls_the_game_data_distance()
        {
            GameSceneBuilder b = Scene().Start();
            HumanGamePlayer player = b.Player;
            CommandsReceiver commands = Commands(player);

            Vector3 start = player.transform.position;
            commands.NotifyMove(Vector3.forward, 1f);
            float expected = TimeManager.GameDeltaTime * player.MovementComponent.MaxSpeed;
            Assert.True(expected > 0f);
            Assert.Equal(expected, (player.transform.position - start).magnitude, 3);
            Assert.True(player.MovementComponent.IsMoving);
            commands.NotifyStopMovement();

            int playerLayer = MightyGlobals.GetBaseCollisionLayer(TargetableSide.Human);
            int monsterLayer = MightyGlobals.GetBaseCollisionLayer(TargetableSide.Monster);
            start = player.transform.position;
            commands.NotifySwipe(Vector3.right);
            Assert.Same(player.CurrentAction, GameSceneBuilder.Get<MightyCharacterAction>(player, "m_roll"));
            PlayerLoop.Step();
            Assert.True(Physics.GetIgnoreLayerCollision(playerLayer, monsterLayer));
            Run(1f);
            Assert.False(Physics.GetIgnoreLayerCollision(playerLayer, monsterLayer));
            Assert.Null(player.CurrentAction);
            GameData data = MightyBaseGame.GameData;
            float distance = (player.transform.position - start).magnitude;
            Assert.InRange(distance, (data.m_rollInitialDistance + data.m_rollFinalDistance) * 0.85f, (data.m_rollInitialDistance + data.m_rollFinalDistance) * 1.15f);
            Assert.True(player.transform.position.x > start.x);
            AssertNoErrors();
        }

        [Fact]
        public void C2_a_player_of_scale_two_rolls_twice_the_game_data_distance()
        {
            GameSceneBuilder b = Scene();
            b.PlayerPrefab.transform.localScale = Vector3.one * 2f;
            b.Start();
            HumanGamePlayer player = b.Player;
            Vector3 start = player.transform.position;
            Commands(player).NotifySwipe(Vector3.right);
            Run(1f);
            GameData data = MightyBaseGame.GameData;
            float expected = 2f * (data.m_rollInitialDistance + data.m_rollFinalDistance);
            Assert.InRange((player.transform.position - start).magnitude, expected * 0.85f, expected * 1.15f);
            AssertNoErrors();
        }

        [Fact]
        public void C3_attack_taps_play_the_combo_in_order_and_buffer_while_acting()
        {
            GameSceneBuilder b = Scene(3).Start();
            HumanGamePlayer player = b.Player;
            CommandsReceiver commands = Commands(player);
            ActionAnimationAlias first = (ActionAnimationAlias)10, second = (ActionAnimationAlias)11, last = (ActionAnimationAlias)12;

            commands.NotifyAttack();
            Assert.Equal(first, player.CurrentAction.AnimationName);
            Run(0.3f);
            // A tap while acting is buffered: the next attack of the combo starts when this one ends.
            commands.NotifyAttack();
            Assert.Equal(first, player.CurrentAction.AnimationName);
            Until(() => player.CurrentAction != null && player.CurrentAction.AnimationName == second, 1f, "buffered tap never played");
            Run(0.3f);
            commands.NotifyAttack();
            Until(() => player.CurrentAction != null && player.CurrentAction.AnimationName == last, 1f, "third attack never played");
            float remaining = 0f;
            Assert.True(player.BuffComponent.IsBuffed(GameStats.CHC, ref remaining), "the last hit of the combo gets the CHC buff");
            Run(0.3f);
            commands.NotifyAttack();
            Until(() => player.CurrentAction != null && player.CurrentAction.AnimationName == first, 1f, "the combo wraps");

            // More than a second after the last tap, the combo starts over.
            Assert.True(GameSceneBuilder.RunUntil(() => player.CurrentAction == null, 1f));
            Run(1.2f);
            commands.NotifyAttack();
            Assert.Equal(first, player.CurrentAction.AnimationName);
            AssertNoErrors();
        }

        /// <summary>A skill: an attack on the target with its own animation and a timed cooldown.</summary>
        static SkillData Skill(string name, float cooldown, int animation)
        {
            MightyActionData action = GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Target), GameSceneBuilder.Attack(1f), (ActionAnimationAlias)animation, CooldownType.Timer, cooldown);
            action.Name = name;
            return GameSceneBuilder.Asset<SkillData>("Name", name, "m_action", action);
        }

        [Fact]
        public void C4_a_skill_button_casts_its_slots_skill_and_restarts_its_cooldown()
        {
            GameSceneBuilder b = Scene();
            // Only the second slot holds a skill: the first is empty.
            SkillData skill = Skill("Whirl", 2f, 20);
            b.Profile.EquippedSkills[1] = skill;
            b.Start();
            HumanGamePlayer player = b.Player;
            UseAnySkills_X_Time used = new UseAnySkills_X_Time { TargetValue = 5 };
            b.GlobalData.ProgressionMonitor.AddWatcher(used);
            SkillButton[] buttons = Object.FindObjectOfType<SkillButtonGroup>().SkillButtons;
            Assert.True(buttons[0].IsEmpty);
            Assert.True(buttons[1].IsEnabled, GameSceneBuilder.ErrorText);

            buttons[1].TryCastSkill();
            Assert.NotNull(player.CurrentAction);
            Assert.Equal(skill.m_action.m_animationMessage, player.CurrentAction.AnimationName);
            Assert.Equal(1, used.CurrentValue);
            Run(0.2f);
            Assert.False(buttons[1].IsEnabled, "the button reloads while the skill cools down");
            Until(() => buttons[1].IsEnabled, 3f, "the cooldown never ended");
            AssertNoErrors();
        }

        [Fact]
        public void C4_the_ai_charges_into_its_charge_skill_and_casts_skills_by_index()
        {
            GameSceneBuilder b = Scene();
            SkillData cast = Skill("Cast", 3f, 20), charged = Skill("Charged", 3f, 21);
            EnemyData data = UnityEngine.Resources.Load<EnemyData>("Data/Enemies/EnemiesData/SoldierSkeleton");
            data.m_skills = new[] { cast.m_action, charged.m_action };
            SharedFloat detectRange = GameSceneBuilder.Shared<SharedFloat>("detectRange");
            Task root = new Sequence()
                .AddChild(new IsAlive())
                .AddChild(new Detect { m_targetType = TargetTypes.Enemy, m_detectRange = detectRange })
                .AddChild(new Target { m_targetType = TargetTypes.Enemy, m_commandReceiver = Receiver() })
                .AddChild(new Charge { m_commandsReceiver = Receiver(), m_skillIndex = 1 })
                .AddChild(new CastSkill { m_commandsReceiver = Receiver(), m_skillIndex = new SharedInt { Value = 0 }, m_alwaysCast = true });
            b.EnemyPrefab("SoldierSkeleton", GameSceneBuilder.Tree(root, detectRange));
            b.Start();
            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", new Vector3(8f, 0f, 0f));
            List<MightySkill> skills = GameSceneBuilder.Get<List<MightySkill>>(enemy, "m_skills");

            // Wind-up, then a straight run into the player: the hit casts the charge's own skill.
            Until(() => enemy.IsCharging, 2f, "the enemy never charged");
            Until(() => enemy.CurrentAction != null, 4f, "the charge never hit");
            Assert.Same(skills[1].SkillAction, enemy.CurrentAction);
            Assert.True(Vector3.Distance(enemy.transform.position, b.Player.transform.position) < 1.5f);

            // Then the tree casts skill 0 at once; its cooldown restarts. A later attack waits for it.
            Until(() => enemy.CurrentAction == skills[0].SkillAction, 3f, "the tree never cast skill 0");
            Assert.True(skills[0].SkillAction.GetCooldownProgress() < 1f);
            Commands(enemy).NotifyAttack();
            Assert.Same(skills[0].SkillAction, enemy.CurrentAction);
            AssertNoErrors();
        }

        /// <summary>The scene's MenuAudio (the in-game buttons play its sounds).</summary>
        static void AddMenuAudio()
        {
            GameObject go = new GameObject("MenuAudio");
            go.SetActive(false);
            MenuAudio audio = go.AddComponent<MenuAudio>();
            foreach (string source in new[] { "m_IntroAudioSource", "m_LoopAudioSource", "m_ButtonReleasedAudioSource", "m_ButtonReleasedDisabledAudioSource", "m_BackButtonReleasedAudioSource" })
            {
                GameSceneBuilder.Set(audio, source, GameSceneBuilder.Child(go, source, typeof(AudioSource)).GetComponent<AudioSource>());
            }
            go.SetActive(true);
        }

        [Fact]
        public void C12_the_dead_player_is_revived_with_full_hp_and_cooldowns_then_retries()
        {
            // The normal flow (MainProcess in scene 0 loaded the game): a revive is paid for.
            GameSceneBuilder b = Scene(normalFlow: true);
            b.Profile.EquippedSkills[0] = Skill("Whirl", 30f, 20);
            b.EnemyPrefab("SoldierSkeleton", IdleTree());
            AddMenuAudio();
            // One revive offered, for 30 hard currency (the profile holds 20).
            EmptyShopPack revive = GameSceneBuilder.Asset<EmptyShopPack>("m_prices", new[] { new ShopPackPrice { Currency = ShopPackCurrency.HC, Amount = 30f } });
            GameSceneBuilder.Set(b.GameSystemPrefab.GetComponent<MightyStoryGameSystem>(), "m_revivesAvailable", new List<EmptyShopPack> { revive });
            b.Start();
            Until(() => !ControlManager.Instance.Lock, 20f, "the floor intro never ended");
            HumanGamePlayer player = b.Player;
            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", player.transform.position + new Vector3(3f, 0f, 0f));
            Run(0.5f);
            MightyUIManager ui = Object.FindObjectOfType<MightyUIManager>();
            SkillButton button = Object.FindObjectOfType<SkillButtonGroup>().SkillButtons[0];
            int deaths = 0;
            WelroLorSystem.Instance.GameEvent.d_OnPlayerDeath += () => deaths++;
            button.TryCastSkill();
            Until(() => player.CurrentAction == null, 2f, "the skill never ended");
            Assert.False(button.IsEnabled);

            // HP 0: death, then the revive screen pauses the game.
            AttackReport report = new AttackReport();
            player.GetTargetable().Hit(ActionEffectTypes.Physical, player.CurrentStats.HP * 100f, false, enemy.CharacterId, 1f, ref report);
            Assert.True(report.IsKillingBlow);
            Assert.True(player.IsDying);
            Assert.Equal(1, deaths);
            Assert.DoesNotContain(player.GetTargetable(), Targetables(b, TargetableSide.Human));
            Until(() => Time.timeScale == 0f, 2f, "the revive screen never opened");
            PlayerLoop.Step();
            Assert.True(ui.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Revive"));

            // Too little hard currency: refused, nothing spent.
            ui.ReviveButtonPressed();
            PlayerLoop.Step();
            Assert.Equal(0f, player.CurrentStats.HP);
            Assert.True(ui.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Revive"));
            Assert.Equal(20u, b.Profile.Resources.HardCurrency);

            // Revive: full HP, cooldowns reset, a foe again.
            b.Profile.Resources.AddCurrency(MightyCurrencyType.Hard, 25);
            ui.ReviveButtonPressed();
            Assert.Equal(15u, b.Profile.Resources.HardCurrency);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(player.BaseStats.HP, player.CurrentStats.HP);
            Until(() => button.IsEnabled, 1f, "the skill's cooldown was not reset");
            Until(() => Targetables(b, TargetableSide.Human).Contains(player.GetTargetable()), 2f, "the revived player is not targetable");

            // Retry from the pause screen: floor 0 again with full HP.
            player.GetTargetable().Hit(ActionEffectTypes.Physical, player.CurrentStats.HP * 0.5f, false, enemy.CharacterId, 1f, ref report);
            ui.PauseButtonPressed();
            ui.RetryButtonPressed();
            Until(() => Time.timeScale == 1f && !player.IsDying, 10f, "the retry never resumed");
            Assert.Equal(player.BaseStats.HP, player.CurrentStats.HP);
            AssertNoErrors();
        }

        [Fact]
        public void C5_a_hit_damages_its_target_by_str_and_def_and_is_tracked()
        {
            GameSceneBuilder b;
            Enemy enemy = ArenaEnemy(out b, IdleTree(), new Vector3(3f, 0f, 0f));
            HumanGamePlayer player = b.Player;
            Assert.Same(enemy.GetTargetable(), player.TargetComponent.CurrentTarget);

            float hp = enemy.CurrentStats.HP;
            Commands(player).NotifyAttack();
            Until(() => enemy.CurrentStats.HP < hp, 1f, "the attack never landed");
            float damage = hp - enemy.CurrentStats.HP;
            float str = player.CurrentStats.STR * (1f - Mathf.Clamp01(enemy.CurrentStats.DEF));
            bool plain = damage >= str * 0.9f - 0.01f && damage < str * 1.1f + 0.01f;
            bool critical = damage >= str * 0.9f * (1f + player.CurrentStats.CHD) - 0.01f && damage < str * 1.1f * (1f + player.CurrentStats.CHD) + 0.01f;
            Assert.True(plain || critical, "damage " + damage + " for STR x (1 - DEF) " + str);
            Assert.Equal(Mathf.CeilToInt(damage), Tracked(b, "PlayerDamageAttacks"));

            // The report: damages capped at the HP left, a killing blow at 0.
            AttackReport report = new AttackReport();
            float left = enemy.CurrentStats.HP;
            enemy.GetTargetable().Hit(ActionEffectTypes.Physical, left * 100f, true, player.CharacterId, 1f, ref report);
            Assert.Equal(left, report.Damages, 3);
            Assert.True(report.IsCritical);
            Assert.True(report.IsKillingBlow);
            Assert.Equal(0f, enemy.CurrentStats.HP);
            AssertNoErrors();
        }

        /// <summary>A fixed 10-damage hit, fired at 30% of its action's animation.</summary>
        static AttackEffect TimedHit()
        {
            AttackEffect hit = GameSceneBuilder.Attack(10f);
            hit.m_damageParametersType = DamageParametersType.Fixed;
            hit.m_hasTimeStampActivation = true;
            hit.m_activationTimeStamp = 0.3f;
            return hit;
        }

        static ZoneEffectData Zone(ZoneEffectShapes shape, float radius, float angle = 0f, float duration = 0.2f, float tick = 0f)
        {
            return new ZoneEffectData { ShapeType = shape, Radius = radius, Angle = angle, Duration = duration, TickFrequency = tick };
        }

        static int ActiveZones()
        {
            return System.Array.FindAll(Object.FindObjectsOfType<ZoneEffect>(), z => z.gameObject.activeInHierarchy).Length;
        }

        [Fact]
        public void C6_zones_hit_each_foe_inside_once_per_period_and_projected_zones_land_at_their_spots()
        {
            GameSceneBuilder b = Scene(0);
            // The weapon's combo: a 90 degree cone, three projected circles, a ticking circle (1 s, a period of 0.4 s).
            ZoneEffectForm circle = ScriptableObject.CreateInstance<ZoneEffectForm>();
            circle.m_zoneEffectData = Zone(ZoneEffectShapes.Circle, 3f, 0f, 1f, 0.4f);
            ZoneEffectForm cone = ScriptableObject.CreateInstance<ZoneEffectForm>();
            cone.m_zoneEffectData = Zone(ZoneEffectShapes.Cone, 3f, 90f);
            ProjectedZoneEffectForm projected = ScriptableObject.CreateInstance<ProjectedZoneEffectForm>();
            projected.m_zoneEffectNumber = 3;
            projected.m_randomMinOffsetXY = projected.m_randomMaxOffsetXY = new Vector2(1f, 1f);
            projected.m_zoneEffectData = Zone(ZoneEffectShapes.Circle, 1f);
            foreach (ActionForm form in new ActionForm[] { cone, projected, circle })
            {
                b.WeaponActions.Add(GameSceneBuilder.Action(form, TimedHit(), (ActionAnimationAlias)(10 + b.WeaponActions.Count)));
            }
            b.EnemyPrefab("SoldierSkeleton", IdleTree());
            b.Start();
            Run(2f);
            HumanGamePlayer player = b.Player;
            player.transform.rotation = Quaternion.LookRotation(Vector3.right);
            Vector3 origin = player.transform.position;
            // In front (the nearest: the player's target), behind, far in front.
            Enemy front = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", origin + new Vector3(2f, 0f, 0f));
            Enemy back = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", origin + new Vector3(-2.5f, 0f, 0f));
            Enemy far = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", origin + new Vector3(8f, 0f, 0f));
            Run(0.5f);
            Assert.Same(front.GetTargetable(), player.TargetComponent.CurrentTarget);
            float full = front.CurrentStats.HP;
            float hit = 10f * (1f - Mathf.Clamp01(front.CurrentStats.DEF));
            System.Func<Enemy, int> hits = e => Mathf.RoundToInt((full - e.CurrentStats.HP) / hit);

            // The cone: only the foe in front, once.
            Commands(player).NotifyAttack();
            Until(() => ActiveZones() == 1, 1f, "the cone never started");
            Until(() => ActiveZones() == 0, 1f, "the cone never ended");
            Assert.Equal(new[] { 1, 0, 0 }, new[] { hits(front), hits(back), hits(far) });

            // Three zones around the target, each a diagonal unit away; each hits it.
            Until(() => player.CurrentAction == null, 1f, "the attack never ended");
            Commands(player).NotifyAttack();
            Until(() => ActiveZones() == 3, 1f, "the projected zones never landed");
            foreach (ZoneEffect zone in Object.FindObjectsOfType<ZoneEffect>())
            {
                Vector3 offset = zone.transform.position - front.transform.position;
                Assert.Equal(1f, Mathf.Abs(offset.x), 3);
                Assert.Equal(1f, Mathf.Abs(offset.z), 3);
            }
            Until(() => ActiveZones() == 0, 1f, "the projected zones never ended");
            Assert.Equal(new[] { 4, 0, 0 }, new[] { hits(front), hits(back), hits(far) });

            // The circle: at its start and at each of its two periods, until it ends at 1 s.
            Until(() => player.CurrentAction == null, 1f, "the attack never ended");
            Commands(player).NotifyAttack();
            Until(() => ActiveZones() == 1, 1f, "the circle never started");
            Until(() => ActiveZones() == 0, 2f, "the circle never ended");
            Assert.Equal(new[] { 7, 3, 0 }, new[] { hits(front), hits(back), hits(far) });
            AssertNoErrors();
        }

        static MightyActionData SelfAction(ActionEffect effect, int animation = 0)
        {
            return GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Self), effect, (ActionAnimationAlias)animation);
        }

        [Fact]
        public void C7_support_skills_heal_buff_shield_and_spawn_and_combined_ones_fire_on_time()
        {
            GameSceneBuilder b = Scene();
            // Skill 0 combines a +50 STR buff for 1 s with a heal of half the max HP at half the animation.
            HealEffect heal = ScriptableObject.CreateInstance<HealEffect>();
            heal.m_HealParametersType = HealParametersType.Relative;
            heal.m_HealParametersValue = 0.5f;
            heal.m_hasTimeStampActivation = true;
            heal.m_activationTimeStamp = 0.5f;
            BuffEffect buff = ScriptableObject.CreateInstance<BuffEffect>();
            buff.m_buffVfxArray = new BuffVfxData[0];
            buff.m_buffEffectsData.BuffStatEffects[(int)GameStats.STR].Value = 50f;
            CombinedEffect combined = ScriptableObject.CreateInstance<CombinedEffect>();
            combined.m_combinedActions = new List<MightyActionData> { SelfAction(heal), SelfAction(buff) };
            // Skill 1 shields from half of physical damage for 5 s; skill 2 spawns a minion 2 units ahead.
            ShieldEffectData half = GameSceneBuilder.Asset<ShieldEffectData>("m_OffenseType", ActionEffectTypes.Physical, "m_OffenseReduction", 0.5f, "m_Duration", 5f);
            ShieldEffect shield = GameSceneBuilder.Asset<ShieldEffect>("m_shieldData", GameSceneBuilder.Asset<ShieldData>("m_EffectsData", new List<ShieldEffectData> { half }));
            SpawnEffect spawn = ScriptableObject.CreateInstance<SpawnEffect>();
            GameObject summoner = b.EnemyPrefab("SoldierSkeleton", IdleTree());
            summoner.AddComponent<NavMeshAgent>();
            // The minion's pool comes from the spawn effect itself.
            GameObject minion = b.CharacterPrefab("SkeletonMinion", typeof(GameplayElement), typeof(EnemyPoolElement), typeof(Enemy));
            minion.GetComponent<Enemy>().m_enemyName = "SkeletonMinion";
            minion.GetComponent<Enemy>().m_behaviour = IdleTree();
            spawn.m_spawnData.Add(new SpawnData { m_poolableCharacterPrefab = minion, m_localPosition = new Vector3(0f, 0f, 2f) });
            GameSceneBuilder.Set(b.DataManager, "m_spawnedEnemyVfxPrefab", b.Prefab("SpawnVfx", typeof(PoolElement), typeof(ComposedVfx)));
            EnemyData data = UnityEngine.Resources.Load<EnemyData>("Data/Enemies/EnemiesData/SoldierSkeleton");
            data.m_skills = new[] { SelfAction(combined, 20), SelfAction(shield, 21), SelfAction(spawn, 22) };
            b.Start();
            // The summoner comes from a spawner wave of power factor 1.6 (its spawner stays off: no room to start in).
            SpawnerInfo info = ScriptableObject.CreateInstance<SpawnerInfo>();
            info.PowerLevel = 1.6f;
            info.AddWave(summoner);
            GameObject spawnerObject = new GameObject("Spawner");
            spawnerObject.SetActive(false);
            spawnerObject.transform.position = new Vector3(6f, 0f, 0f);
            MightySpawner spawner = spawnerObject.AddComponent<MightySpawner>();
            spawner.SpawnerInfo = info;
            MightySpawnerWave wave = info.CreateSpawnerWaves(spawner, ScriptableObject.CreateInstance<PresetInfo>())[0];
            wave.Start();
            List<ITrackedObject> tracked = GameSceneBuilder.Get<List<ITrackedObject>>(wave, "m_trackedObjects");
            Enemy enemy = (Enemy)tracked[0];
            Run(0.5f);
            Assert.Equal(1.6f, enemy.transform.localScale.x, 3);
            CommandsReceiver commands = Commands(enemy);
            float max = enemy.BaseStats.HP, str = enemy.CurrentStats.STR;
            AttackReport report = new AttackReport();

            enemy.GetTargetable().Hit(ActionEffectTypes.Physical, max * 0.6f / (1f - Mathf.Clamp01(enemy.CurrentStats.DEF)), false, b.Player.CharacterId, 1f, ref report);
            Assert.Equal(max * 0.4f, enemy.CurrentStats.HP, 1);
            commands.NotifySkill(0, true);
            Assert.Equal(str + 50f, enemy.CurrentStats.STR, 3);
            Assert.Equal(max * 0.4f, enemy.CurrentStats.HP, 1);
            Until(() => enemy.CurrentStats.HP > max * 0.4f + 1f, 1f, "the timed heal never fired");
            Assert.Equal(max * 0.9f, enemy.CurrentStats.HP, 1);
            Until(() => enemy.CurrentStats.STR == str, 2f, "the buff never ended");

            Until(() => enemy.CurrentAction == null, 1f, "the skill never ended");
            float hp = enemy.CurrentStats.HP;
            enemy.GetTargetable().Hit(ActionEffectTypes.Physical, 20f, false, b.Player.CharacterId, 1f, ref report);
            float unshielded = hp - enemy.CurrentStats.HP;
            commands.NotifySkill(1, true);
            hp = enemy.CurrentStats.HP;
            enemy.GetTargetable().Hit(ActionEffectTypes.Physical, 20f, false, b.Player.CharacterId, 1f, ref report);
            Assert.Equal(unshielded * 0.5f, hp - enemy.CurrentStats.HP, 2);

            Until(() => enemy.CurrentAction == null, 1f, "the skill never ended");
            commands.NotifySkill(2, true);
            Enemy spawned = null;
            Until(() => (spawned = System.Array.Find(Object.FindObjectsOfType<Enemy>(), e => e != enemy && e.gameObject.activeInHierarchy)) != null, 1f, "no minion spawned");
            Assert.True(Vector3.Distance(enemy.transform.position + enemy.transform.rotation * new Vector3(0f, 0f, 2f), spawned.transform.position) < 0.01f);
            // The minion has its summoner's wave power (factor 1.6 -> power level 18) and is tracked by the wave.
            Assert.Equal(1.6f, spawned.transform.localScale.x, 3);
            Assert.Equal(EnemyGenerator.GetStat(GameStats.HP, 1 + b.Game.CurrentLevel.DifficultyLevel + 18), spawned.BaseStats.HP, 3);
            Assert.Equal(spawned.BaseStats.HP, spawned.CurrentStats.HP, 3);
            Assert.Equal(new ITrackedObject[] { enemy, spawned }, tracked);
            AssertNoErrors();
        }

        [Fact]
        public void C7_a_shield_started_while_two_shields_fade_out_keeps_its_own_data()
        {
            GameSceneBuilder b = Scene();
            // Shields whose effect fades out for 0.5 s after they stop.
            GameObject vfx = b.Prefab("ShieldVfx", typeof(PoolElement), typeof(ComposedVfx));
            GameSceneBuilder.Child(vfx, "System", typeof(ParticleSystem)).GetComponent<ParticleSystem>().duration = 0.5f;
            b.Pool("ShieldVfx", vfx, 4);
            b.Start();
            CharacterShieldComponent shields = b.Player.ShieldComponent;
            ShieldEffectData magical = GameSceneBuilder.Asset<ShieldEffectData>("m_OffenseType", ActionEffectTypes.Magical, "m_OffenseReductionType", OffenseReductionType.DamageAmount, "m_OffenseReduction", 100f, "m_Duration", 10f, "m_IsLimited", true);
            ShieldEffectData faded = GameSceneBuilder.Asset<ShieldEffectData>("m_OffenseType", ActionEffectTypes.Magical, "m_Duration", 10f, "m_VfxPrefab", vfx);
            ShieldEffectData physical = GameSceneBuilder.Asset<ShieldEffectData>("m_OffenseType", ActionEffectTypes.Physical, "m_OffenseReductionType", OffenseReductionType.DamageAmount, "m_OffenseReduction", 30f, "m_Duration", 10f, "m_IsLimited", true);
            shields.StartShield(faded, 1, () => { });
            shields.StartShield(faded, 2, () => { });
            shields.StopShields();
            shields.StartShield(physical, 3, () => { });
            Run(1f);
            for (ushort i = 4; i < 8; i++)
            {
                shields.StartShield(magical, i, () => { });
            }
            // The 30 HP physical shield still takes a 20 damage physical hit.
            Assert.Equal(0f, shields.ApplyDamageReduction(ActionEffectTypes.Physical, 20f));
            shields.StopShields();
            AssertNoErrors();
        }

        /// <summary>A 1-damage hit on the target carrying an affliction, with its hit VFX.</summary>
        static MightyActionData AfflictingHit(GameSceneBuilder b, AfflictionType type, AfflictionEffectData effect)
        {
            AfflictEffect afflict = GameSceneBuilder.Asset<AfflictEffect>("m_damageParametersType", DamageParametersType.Fixed, "m_damageParametersValue", 1f, "m_secondaryStrikeModifier", 1f, "m_strikeShakeFactor", 1f);
            afflict.m_hitVFX = b.Prefab("HitVfx" + type, typeof(PoolElement));
            afflict.m_AfflictionData = GameSceneBuilder.Asset<AfflictionData>("m_EffectsData", new List<AfflictionEffectData> { effect }, "m_AfflictionType", type);
            return GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Target), afflict, (ActionAnimationAlias)(10 + b.WeaponActions.Count));
        }

        [Fact]
        public void C8_afflictions_push_tick_and_fetter_their_liable_targets()
        {
            GameSceneBuilder b = Scene(0);
            b.WeaponActions.Add(AfflictingHit(b, AfflictionType.Knockback, GameSceneBuilder.Asset<AfflictionKnockbackEffectData>("m_Distance", 2f, "m_Duration", 0.3f)));
            b.WeaponActions.Add(AfflictingHit(b, AfflictionType.Dot, GameSceneBuilder.Asset<AfflictionDotEffectData>("m_DamageParametersType", DamageParametersType.Fixed, "m_Damage", 20f, "m_TickCount", 2, "m_Duration", 0.5f)));
            b.WeaponActions.Add(AfflictingHit(b, AfflictionType.Silence, ScriptableObject.CreateInstance<AfflictionSilenceEffectData>()));
            b.WeaponActions.Add(AfflictingHit(b, AfflictionType.Stun, ScriptableObject.CreateInstance<AfflictionStunEffectData>()));
            // Liable to all but silence.
            EnemyData data = UnityEngine.Resources.Load<EnemyData>("Data/Enemies/EnemiesData/SoldierSkeleton");
            data.m_AfflictionLiabilities = new AfflictionLiabilitiesComponent();
            data.m_AfflictionLiabilities.SetAllAfflictionLiability(true);
            data.m_AfflictionLiabilities.SetAfflictionLiability(AfflictionType.Silence, false);
            b.EnemyPrefab("SoldierSkeleton", IdleTree());
            b.Start();
            HumanGamePlayer player = b.Player;
            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", player.transform.position + new Vector3(2f, 0f, 0f));
            Run(0.5f);
            CommandsReceiver commands = Commands(player);
            CharacterAfflictionComponent afflictions = enemy.AfflictionComponent;

            // Knockback: pushed straight away from the player.
            float distance = Vector3.Distance(player.transform.position, enemy.transform.position);
            commands.NotifyAttack();
            Until(() => afflictions.IsAfflicted(AfflictionType.Knockback), 1f, "no knockback");
            Until(() => !afflictions.IsAfflicted(AfflictionType.Knockback), 1f, "the knockback never ended");
            Assert.InRange(Vector3.Distance(player.transform.position, enemy.transform.position) - distance, 1.5f, 2.5f);

            // Damage over time: two more drops after the hit.
            Until(() => player.CurrentAction == null, 1f, "the attack never ended");
            commands.NotifyAttack();
            Until(() => afflictions.IsAfflicted(AfflictionType.Dot), 1f, "no damage over time");
            float hp = enemy.CurrentStats.HP;
            Until(() => !afflictions.IsAfflicted(AfflictionType.Dot), 2f, "the damage over time never ended");
            Assert.True(hp - enemy.CurrentStats.HP >= 20f * (1f - Mathf.Clamp01(enemy.CurrentStats.DEF)) - 0.1f, "the ticks dealt " + (hp - enemy.CurrentStats.HP));

            // Silence: immune.
            Until(() => player.CurrentAction == null, 1f, "the attack never ended");
            commands.NotifyAttack();
            Run(0.4f);
            Assert.False(afflictions.IsAfflicted(AfflictionType.Silence));

            // Stun: no physical action for its second.
            Until(() => player.CurrentAction == null, 1f, "the attack never ended");
            commands.NotifyAttack();
            Until(() => afflictions.IsAfflicted(AfflictionType.Stun), 1f, "no stun");
            Commands(enemy).NotifyAttack();
            Assert.Null(enemy.CurrentAction);
            // Nor a magical one, nor a step.
            Assert.True(afflictions.AfflictionActionFettersComponent.IsFettered(ActionEffectTypes.Magical));
            Assert.True(afflictions.AfflictionActionFettersComponent.IsFettered(ActionEffectTypes.Movement));
            Until(() => !afflictions.IsAfflicted(AfflictionType.Stun), 1.5f, "the stun never ended");
            Commands(enemy).NotifyAttack();
            Assert.NotNull(enemy.CurrentAction);
            AssertNoErrors();
        }

        [Fact]
        public void C8_a_single_tick_dot_is_dealt_and_tracked_as_its_sources_damage()
        {
            GameSceneBuilder b = Scene();
            AfflictionDotEffectData tick = GameSceneBuilder.Asset<AfflictionDotEffectData>("m_DamageParametersType", DamageParametersType.Fixed, "m_Damage", 20f, "m_TickCount", 1);
            EnemyData data = UnityEngine.Resources.Load<EnemyData>("Data/Enemies/EnemiesData/SoldierSkeleton");
            data.m_skills = new[] { AfflictingHit(b, AfflictionType.Dot, tick) };
            b.EnemyPrefab("SoldierSkeleton", IdleTree());
            b.Start();
            HumanGamePlayer player = b.Player;
            AfflictionLiabilitiesComponent liable = new AfflictionLiabilitiesComponent();
            liable.SetAllAfflictionLiability(true);
            player.AfflictionComponent.InitializeAfflictionLiabilities(liable);
            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", player.transform.position + new Vector3(2f, 0f, 0f));
            Run(0.5f);
            float hp = player.CurrentStats.HP;

            Commands(enemy).NotifySkill(0, true);
            Until(() => hp - player.CurrentStats.HP > 20f * (1f - Mathf.Clamp01(player.CurrentStats.DEF)), 1f, "the tick never hit");
            Assert.Equal(Mathf.CeilToInt(1f * (1f - Mathf.Clamp01(player.CurrentStats.DEF))) + Mathf.CeilToInt(20f * (1f - Mathf.Clamp01(player.CurrentStats.DEF))), Tracked(b, "EnemyDamageBase"));
            Assert.Equal(0, Tracked(b, "PlayerDamageAttacks"));
            AssertNoErrors();
        }

        [Fact]
        public void C9_player_targets_the_nearest_foe_in_range_and_enemies_target_the_player()
        {
            GameSceneBuilder b = Scene();
            b.EnemyPrefab("SoldierSkeleton", MeleeTree(), 4);
            // Minions whose tree targets the foe last hit within 3 units.
            Task lastHit = new Sequence().AddChild(new IsAlive()).AddChild(new TargetLastHitCharacter { m_targetType = TargetTypes.Enemy, m_minDistance = 3f, m_commandsReceiver = Receiver() });
            b.EnemyPrefab("SkeletonMinion", GameSceneBuilder.Tree(lastHit), 2);
            b.Start();
            HumanGamePlayer player = b.Player;
            Enemy far = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", new Vector3(6f, 0f, 0f));
            Enemy near = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", new Vector3(0f, 0f, -4f));
            Enemy outOfRange = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", new Vector3(-30f, 0f, 0f));
            Run(0.5f);
            Assert.Same(near.GetTargetable(), player.TargetComponent.CurrentTarget);
            Assert.Same(player.GetTargetable(), near.TargetComponent.AITarget);
            Assert.Same(player.GetTargetable(), far.TargetComponent.AITarget);
            Assert.Null(outOfRange.TargetComponent.AITarget);

            // The player, hit, is targeted by the minion 2 units away, not by the one 8 units away.
            Enemy inside = GameSceneBuilder.SpawnEnemy("SkeletonMinion", player.transform.position + new Vector3(0f, 0f, 2f));
            Enemy outside = GameSceneBuilder.SpawnEnemy("SkeletonMinion", player.transform.position + new Vector3(0f, 0f, 8f));
            AttackReport report = new AttackReport();
            player.GetTargetable().Hit(ActionEffectTypes.Physical, 1f, false, near.CharacterId, 1f, ref report);
            Until(() => inside.TargetComponent.AITarget == player.GetTargetable(), 2f, "the minion in range never targeted the player");
            Assert.Null(outside.TargetComponent.AITarget);
            AssertNoErrors();
        }

        [Fact]
        public void C10_enemy_ai_detects_walks_to_attacks_and_dies_through_its_tree()
        {
            GameSceneBuilder b;
            Enemy enemy = ArenaEnemy(out b, MeleeTree(), new Vector3(8f, 0f, 0f));
            HumanGamePlayer player = b.Player;
            float hp = player.CurrentStats.HP;
            Assert.Same(player.GetTargetable(), enemy.TargetComponent.AITarget);
            Until(() => Vector3.Distance(enemy.transform.position, player.transform.position) <= 3.01f, 3f, "the enemy never walked to the player");
            Until(() => player.CurrentStats.HP < hp, 3f, "the enemy never hit the player");
            Assert.True(Mathf.CeilToInt(hp - player.CurrentStats.HP) == Tracked(b, "EnemyDamageBase"), "tracked " + Tracked(b, "EnemyDamageBase") + " " + Tracked(b, "EnemyDamageBoss") + " " + Tracked(b, "PlayerDamageAttacks") + " " + Tracked(b, "SummonDamage") + " hp " + hp + " -> " + player.CurrentStats.HP);

            AttackReport report = new AttackReport();
            enemy.GetTargetable().Hit(ActionEffectTypes.Physical, enemy.CurrentStats.HP * 100f, false, player.CharacterId, 1f, ref report);
            Until(() => enemy.IsDying, 1f, "the tree never ran Death");
            AssertNoErrors();
        }

        [Fact]
        public void C11_a_dead_enemy_drops_loot_is_counted_and_returns_to_its_pool()
        {
            GameSceneBuilder b;
            Enemy enemy = ArenaEnemy(out b, IdleTree(), new Vector3(3f, 0f, 0f));
            List<EnemyData> deaths = new List<EnemyData>();
            WelroLorSystem.Instance.GameEvent.d_OnEnemyDeath += (data, summoned) => deaths.Add(data);
            ushort id = enemy.CharacterId;
            // It carries two coin drops, as the drop manager hands them out.
            DropsPack pack = GameSceneBuilder.Get<DropSource>(enemy, "m_dropSource").DropsPack;
            pack.AddDrop(new CurrencyDrop(30, MightyCurrencyType.Soft, DropRarity.Common));
            pack.AddDrop(new CurrencyDrop(20, MightyCurrencyType.Soft, DropRarity.Common));
            Vector3 position = enemy.transform.position;

            AttackReport report = new AttackReport();
            enemy.GetTargetable().Hit(ActionEffectTypes.Physical, enemy.CurrentStats.HP * 100f, false, b.Player.CharacterId, 1f, ref report);
            Until(() => deaths.Count > 0, 1f, "OnEnemyDeath never raised");
            Assert.Equal("SoldierSkeleton", deaths[0].Name);
            Assert.DoesNotContain(enemy.GetTargetable(), Targetables(b, TargetableSide.Monster));
            // The drops land on the ground around it (their Idle state), then it returns to its pool.
            Assert.Empty(pack.Drops);
            List<CollectibleDrop> drops = new List<CollectibleDrop>(Object.FindObjectsOfType<CollectibleDrop>()).FindAll(d => d.gameObject.activeInHierarchy);
            Assert.Equal(2, drops.Count);
            Until(() => drops.TrueForAll(d => GameSceneBuilder.Get<FlexibleFSM>(d, "FSM").State == 2), 2f, "the drops never landed");
            Assert.All(drops, d => Assert.InRange(Vector3.Distance(d.transform.position, position), 0f, 3f));
            Until(() => !enemy.gameObject.activeSelf, 5f, "the enemy never returned to its pool");
            Assert.Null(b.Entities.GetCharacter(id));
            Assert.False(enemy.IsDying);
            AssertNoErrors();
        }
    }
}
