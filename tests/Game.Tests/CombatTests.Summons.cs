using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using NavTestings;
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;

namespace Game.Tests
{
    /// <summary>The summoned ally, projectiles, stats, equipment visuals and the NavMesh test scenes.</summary>
    public partial class CombatTests
    {
        /// <summary>
        /// The summon comes from the descriptor of the level to load, so this follows the menu's
        /// choice through the summon's stats, its targeting, its fight, its death and the retry.
        /// </summary>
        [Fact]
        public void C13_the_summon_chosen_with_the_level_fights_fades_at_death_and_returns_on_retry()
        {
            GameSceneBuilder b = Scene();
            b.EnemyPrefab("SoldierSkeleton", IdleTree());
            b.SummonPrefab = b.CharacterPrefab("Summon");
            b.SummonBehaviour = MeleeTree();
            // The menu's choice: an armed summon, carried by the level to load (the scene's own m_summonData is unset).
            List<Gear> stuff = new List<Gear>();
            float str = 0f;
            foreach (GearType type in new[] { GearType.OneHandSword, GearType.Chest, GearType.Helmet })
            {
                // Each piece is generated for its own type with its own visual name, so every slot
                // the summon shows has a real item.
                Gear gear = GearGenerator.GenerateNewGear(0.5f, 1, 0, type, "stuff-" + type.ToString().ToLowerInvariant() + "-neutral-1", GearElement.Neutral);
                // The rank is set before the scores are recomputed, and STR is summed only after
                // that, so the expected total reads the same stats the summon will carry.
                gear.RankLevel = 1;
                gear.UpdateGearScores();
                str += gear.Stats.STR;
                stuff.Add(gear);
            }
            SummonData summon = new SummonData();
            // Written by field name through reflection: renaming m_summonEquippedStuff breaks this
            // only at run time.
            GameSceneBuilder.Set(summon, "m_summonEquippedStuff", stuff.ToArray());
            LevelDescriptor level = b.Profile.LevelDescriptor;
            // Every field except the summon is copied from the profile's descriptor, so the level
            // loaded is the one the scene would load anyway.
            b.GlobalData.SetLevelToLoad(new LevelDescriptor(level.GameMode, level.CastleData, level.QuestIndex, level.CastleDifficulty, summon));
            b.Start();

            SummonGamePlayer ally = b.Entities.SummonPlayer;
            Assert.True(ally != null, "no summon\n" + GameSceneBuilder.ErrorText);
            // The summon's base STR must equal its gear's STR to 3 decimals, so any other STR
            // source on the summon fails this.
            Assert.Equal(str, ally.BaseStats.STR, 3);
            // It is registered on the human side, where enemies look for foes.
            Assert.Contains(ally.GetTargetable(), Targetables(b, TargetableSide.Human));
            Assert.NotEmpty(ally.Attacks);

            // Placed 2.5 units ahead of the summon on +z, so its melee tree finds a foe without a
            // long walk.
            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", ally.transform.position + new Vector3(0f, 0f, 2.5f));
            float hp = enemy.CurrentStats.HP;
            Until(() => enemy.CurrentStats.HP < hp, 4f, "the summon never hit the enemy");
            // The tracker counts whole points rounded up: 12.3 HP lost is tracked as 13
            // SummonDamage.
            Assert.Equal(Mathf.CeilToInt(hp - enemy.CurrentStats.HP), Tracked(b, "SummonDamage"));

            // Killed, it fades away out of the fight.
            AttackReport report = new AttackReport();
            // A hundred times the HP left, so the blow kills even after defence takes its share.
            ally.GetTargetable().Hit(ActionEffectTypes.Physical, ally.CurrentStats.HP * 100f, false, enemy.CharacterId, 1f, ref report);
            Assert.True(ally.IsDying);
            Assert.DoesNotContain(ally.GetTargetable(), Targetables(b, TargetableSide.Human));
            // These renderers are captured before the fade and checked again after the retry, so
            // the same objects must come back: the summon is reused, not rebuilt.
            Renderer[] renderers = ally.GetComponentsInChildren<Renderer>();
            Until(() => System.Array.TrueForAll(renderers, r => !r.enabled), 5f, "the summon never faded out");

            // A retry brings it back, whole.
            b.Game.RetryLevel();
            // The retry needs frames to reload the floor before the summon's state is read.
            Run(2f);
            Assert.False(ally.IsDying);
            // The summon must have full HP after the retry, not the 0 it died with.
            Assert.Equal(ally.BaseStats.HP, ally.CurrentStats.HP);
            Assert.Contains(ally.GetTargetable(), Targetables(b, TargetableSide.Human));
            Assert.True(System.Array.TrueForAll(renderers, r => r.enabled));
            AssertNoErrors();
        }

        // ---- projectiles ----

        /// <summary>A pooled projectile: a small solid box moved by its rigidbody.</summary>
        static GameObject SolidBolt(GameSceneBuilder b)
        {
            // The collider is what hits; the rigidbody's velocity is what FlyingBolts and the
            // angle checks read.
            GameObject bolt = b.Prefab("Bolt", typeof(Rigidbody), typeof(BoxCollider), typeof(BaseProjectile));
            bolt.GetComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            // The project's collision matrix: projectiles pass through their own side and each other.
            foreach (TargetableSide side in new[] { TargetableSide.Human, TargetableSide.Monster })
            {
                // Each side's projectile layer ignores that side's base layer, so a bolt does not
                // hit its own shooter as it leaves.
                int layer = MightyGlobals.GetBaseCollisionLayer(side);
                // These layer names must exist in the project's layer settings; NameToLayer
                // returns -1 for an unknown name.
                int projectiles = LayerMask.NameToLayer("Physics_Projectile_" + (side == TargetableSide.Human ? "Player" : "Enemy"));
                Physics.IgnoreLayerCollision(projectiles, layer, true);
                // Bolts also ignore one another, because all of a cone's bolts leave the emitter
                // at the same moment.
                Physics.IgnoreLayerCollision(projectiles, projectiles, true);
            }
            return bolt;
        }

        /// <summary>
        /// A bolt counts only while it is active and moving: pooled bolts are inactive, and one
        /// that has stopped drops out of the count.
        /// </summary>
        static List<BaseProjectile> FlyingBolts()
        {
            List<BaseProjectile> flying = new List<BaseProjectile>();
            foreach (BaseProjectile projectile in Object.FindObjectsOfType<BaseProjectile>())
            {
                if (projectile.gameObject.activeInHierarchy && projectile.GetComponent<Rigidbody>().velocity != Vector3.zero)
                {
                    flying.Add(projectile);
                }
            }
            return flying;
        }

        /// <summary>
        /// Signed yaw in degrees, from -180 to 180, positive toward the right seen from above. From
        /// (0, 0, 1), (1, 0, 0) gives 90 and (-1, 0, 0) gives -90; Vector3.Angle alone is unsigned.
        /// </summary>
        static float AngleAroundUp(Vector3 from, Vector3 to)
        {
            float angle = Vector3.Angle(from, to);
            return Vector3.Cross(from, to).y < 0f ? -angle : angle;
        }

        [Fact]
        public void C14_a_ranged_attack_fires_its_cone_through_the_emitter_tree_and_hits()
        {
            // No combo attacks, so the projectile action added below is the weapon's only attack.
            GameSceneBuilder b = Scene(0);
            GameObject bolt = SolidBolt(b);
            // Set by field name; the emitter checked at the end is an instance of this prefab.
            GameSceneBuilder.Set(b.DataManager, "m_baseProjectileEmitterPrefab", b.Prefab("ProjectileEmitter", typeof(ProjectileEmitter)));
            // The weapon's attack: a projectile form whose emitter tree fires three bolts in a 90 degree cone.
            SharedFloat lifeMax = GameSceneBuilder.Shared<SharedFloat>("LifeMaxReference");
            // The same shared variable is passed to Tree as well as to the task, so both read the
            // one value of 5.
            lifeMax.Value = 5f;
            ExternalBehaviorTree sequence = GameSceneBuilder.Tree(new Sequence().AddChild(new ProjectileEmitter_ConicalEmission
            {
                m_ProjectilePrefabIndex = 0,
                m_ProjectileLifeMax = lifeMax,
                m_ProjectileVelocity = 60f,
                m_ProjectileCount = 3,
                m_ConeAngle = 90f
            }), lifeMax);
            ProjectileForm form = ScriptableObject.CreateInstance<ProjectileForm>();
            form.m_ProjectileEmitterSequence = sequence;
            form.m_ProjectilePrefabs = new List<GameObject> { bolt };
            // Attached, the cone is aimed along the player's forward, which is what the angles
            // below are measured from.
            form.m_Attached = true;
            b.WeaponActions.Add(GameSceneBuilder.Action(form, GameSceneBuilder.Attack(1f), (ActionAnimationAlias)10));
            b.EnemyPrefab("SoldierSkeleton", IdleTree());
            b.Start();
            HumanGamePlayer player = b.Player;
            // Once the floor intro has placed the player, an enemy right in front of it.
            Run(2f);
            // The enemy is 4 units straight ahead, so only the middle bolt's path crosses it; the
            // side bolts at ±45 degrees pass wide.
            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", player.transform.position + player.transform.forward * 4f);
            Run(0.5f);
            float hp = enemy.CurrentStats.HP;

            Commands(player).NotifyAttack();
            Until(() => FlyingBolts().Count == 3, 2f, "the cone was not fired");
            Vector3 forward = player.transform.forward;
            List<float> angles = new List<float>();
            foreach (BaseProjectile projectile in FlyingBolts())
            {
                Vector3 velocity = projectile.GetComponent<Rigidbody>().velocity;
                // The rigidbody velocity holds one physics step's travel: 60 per second times
                // fixedDeltaTime, which is 1.2 with a 0.02 s step.
                Assert.Equal(60f * Time.fixedDeltaTime, velocity.magnitude, 3);
                // Rounded so that float noise does not break the exact comparison below.
                angles.Add(Mathf.Round(AngleAroundUp(forward, velocity)));
            }
            // FindObjectsOfType returns no fixed order, so the angles are sorted before they are
            // compared.
            angles.Sort();
            // Three bolts across 90 degrees sit 90 / (3 - 1) = 45 degrees apart, centred on the
            // aim.
            Assert.Equal(new List<float> { -45f, 0f, 45f }, angles);

            // The middle bolt hits the enemy in front; the others vanish after their 5 units of life.
            Until(() => enemy.CurrentStats.HP < hp, 3f, "the bolt never hit the enemy");
            // The bolt that hit is no longer flying, so exactly the two side bolts remain.
            Assert.True(FlyingBolts().Count == 2, "a side bolt hit too");
            Until(() => FlyingBolts().Count == 0, 3f, "the missed bolts never ran out of life");
            // The sequence over, its emitter is put away.
            ProjectileEmitter emitter = b.Entities.GetComponentInChildren<ProjectileEmitter>(true);
            // The emitter is found with includeInactive because, once its sequence is over, it is
            // inactive and parented under Entities rather than the player.
            Assert.False(emitter.gameObject.activeSelf);
            Assert.Same(b.Entities.transform, emitter.transform.parent);
            AssertNoErrors();
        }

        /// <summary>
        /// An emitter whose animator fires on entering its state, started for a source (not attached: it aims along
        /// world forward) with an attack effect.
        /// </summary>
        static ProjectileEmitter AnimatorEmitter(AI_ProjectileEmitterBehavior emission, string pool, GameCharacter source)
        {
            emission.m_ProjectilePoolElement = pool;
            emission.m_ProjectileVelocity = 60f;
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            // The emission is a behaviour of the default state, so entering that state is what
            // fires it.
            controller.AddState("Fire", 1f, true).AddBehaviour(emission);
            controller.defaultState = "Fire";
            GameObject go = new GameObject("AnimatedEmitter");
            // Kept inactive while the animator and emitter are added and set up, so nothing runs
            // before the owner and effect are known.
            go.SetActive(false);
            go.AddComponent<Animator>().runtimeAnimatorController = controller;
            ProjectileEmitter emitter = go.AddComponent<ProjectileEmitter>();
            MightyAction action = new MightyAction(GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Enemy), GameSceneBuilder.Attack(1f)));
            // The action is initialised with its source before its effect logic is handed to the
            // emitter for the projectiles to apply.
            action.Initialize(source);
            emitter.Initialize();
            // false: not attached, so the emitter keeps world forward as its aim.
            emitter.InheritOwnerCharacteristics(source, false, Vector3.zero);
            emitter.SetEffect(action.ActionEffectLogic);
            emitter.StartSequence();
            return emitter;
        }

        /// <summary>
        /// Expected yaws, in any order. A circle of 4 is 360 / 4 = 90 degrees apart, a cone of 3
        /// over 60 degrees is 30 apart, and one projectile flies along the aim.
        /// </summary>
        [Theory]
        [InlineData(false, 4, new[] { 0f, 90f, 180f, -90f })]
        [InlineData(true, 3, new[] { -30f, 0f, 30f })]
        [InlineData(false, 1, new[] { 0f })]
        [InlineData(true, 1, new[] { 0f })]
        public void C14_animator_emitters_fire_their_pattern_from_the_state_entered(bool conical, int count, float[] expected)
        {
            GameSceneBuilder b = Scene(0);
            b.Pool("Bolt", SolidBolt(b), 8);
            b.EnemyPrefab("SoldierSkeleton", IdleTree());
            b.Start();
            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", new Vector3(30f, 0f, 0f));
            Run(0.5f);

            // An emitter whose animator fires on entering its state (the single, conical or circular emission);
            // a cone of one fires along its aim.
            AI_ProjectileEmitterBehavior emission;
            // A non-conical count of 1 uses the single emission. A cone of 1 stays conical to show
            // that it fires along its aim.
            if (count == 1 && !conical)
            {
                emission = ScriptableObject.CreateInstance<AI_ProjectileEmitterBehavior_SingleEmission>();
            }
            else if (conical)
            {
                AI_ProjectileEmitterBehavior_ConicalEmission cone = ScriptableObject.CreateInstance<AI_ProjectileEmitterBehavior_ConicalEmission>();
                // Counts come from the data as positive ints, so the cast to uint keeps their
                // values.
                cone.m_ProjectileCount = (uint)count;
                cone.m_ConeAngle = 60f;
                emission = cone;
            }
            else
            {
                AI_ProjectileEmitterBehavior_CircularEmission circle = ScriptableObject.CreateInstance<AI_ProjectileEmitterBehavior_CircularEmission>();
                circle.m_ProjectileCount = (uint)count;
                emission = circle;
            }
            ProjectileEmitter emitter = AnimatorEmitter(emission, "Bolt", enemy);

            Until(() => FlyingBolts().Count == count, 1f, "the pattern was not fired");
            List<float> angles = new List<float>();
            foreach (BaseProjectile projectile in FlyingBolts())
            {
                Vector3 velocity = projectile.GetComponent<Rigidbody>().velocity;
                Assert.Equal(60f * Time.fixedDeltaTime, velocity.magnitude, 3);
                // Measured from the emitter's own forward, which an unattached emitter keeps as
                // world forward.
                float angle = Mathf.Round(AngleAroundUp(emitter.transform.forward, velocity));
                // A bolt fired straight back can come out as -180 or 180, depending on the sign of
                // a near-zero cross product, so both are folded to 180 to match the data.
                angles.Add(angle == -180f ? 180f : angle);
            }
            angles.Sort();
            // Cloned so that sorting does not reorder the theory's own argument array.
            float[] sorted = (float[])expected.Clone();
            System.Array.Sort(sorted);
            Assert.Equal(sorted, angles.ToArray());
            AssertNoErrors();
        }

        [Fact]
        public void C14_an_action_projectile_hits_at_its_impact_point_then_plays_its_action()
        {
            GameSceneBuilder b = Scene(0);
            GameObject spear = b.Prefab("Spear", typeof(Rigidbody), typeof(BoxCollider), typeof(ActionProjectile));
            spear.GetComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            // Called for the collision-matrix setup it performs; the bolt prefab it builds plays
            // no part here.
            SolidBolt(b);
            // The spear's first child, which must be hidden after impact.
            GameSceneBuilder.Child(spear, "Mesh");
            // Its own action on impact: a blank one lasting 0.3 s.
            AttackEffect blank = GameSceneBuilder.Attack(0f);
            // With no damage parameters the burst hurts nothing, so the HP drop measured comes
            // from the spear's hit.
            blank.m_damageParametersType = DamageParametersType.None;
            MightyActionData burst = GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Self), blank);
            // The burst lasts 0.3 s, well inside the 1 s allowed below for the spear to go back to
            // its pool.
            burst.m_animationCustomDuration = 0.3f;
            GameSceneBuilder.Set(spear.GetComponent<ActionProjectile>(), "m_ActionData", burst);
            b.Pool("Spear", spear, 2);
            b.EnemyPrefab("SoldierSkeleton", IdleTree());
            b.Start();
            Run(2f);
            HumanGamePlayer player = b.Player;
            // The enemy is 5 units behind the player on -z, and an unattached emitter aims along
            // world forward (+z), straight at the player.
            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", player.transform.position - new Vector3(0f, 0f, 5f));
            Run(0.5f);
            float hp = player.CurrentStats.HP;

            AnimatorEmitter(ScriptableObject.CreateInstance<AI_ProjectileEmitterBehavior_SingleEmission>(), "Spear", enemy);
            Until(() => player.CurrentStats.HP < hp, 4f, "the spear never hit the player");
            ActionProjectile hit = Object.FindObjectOfType<ActionProjectile>();
            ActionFormReport report = GameSceneBuilder.Get<ActionFormReport>(hit, "m_SourceActionFormReport");
            // The report's position must be the impact point, not the launch point or any later
            // one.
            Assert.True(Vector3.Distance(report.Position, hit.transform.position) < 0.01f, "reported at " + report.Position + ", hit at " + hit.transform.position);
            // After impact the spear is inert and invisible while its action plays, until the pool
            // takes it back.
            Assert.False(hit.GetComponent<BoxCollider>().enabled);
            Assert.False(hit.transform.GetChild(0).gameObject.activeSelf);
            Until(() => !hit.gameObject.activeSelf, 1f, "the spear never went back to its pool");
            AssertNoErrors();
        }

        // ---- stats ----

        [Fact]
        public void C15_stats_follow_gear_element_power_level_and_buffs()
        {
            GameSceneBuilder b = Scene();
            b.EnemyPrefab("SoldierSkeleton", IdleTree());
            // A fire castle: gear of another element counts at the castle difficulty's reduction, fire gear whole.
            b.Profile.LevelDescriptor.CastleData.Element = GearElement.Fire;
            Gear fireHelmet = b.Equip(GearType.Helmet, "stuff-helmet-fire-1");
            fireHelmet.Element = GearElement.Fire;
            // Set before Start, because the player's base stats are built when it spawns. The 0.5
            // expected below is the Normal entry, the reduction this castle's difficulty uses.
            GameSceneBuilder.Set(b.GlobalData, "m_gearElementalReductions", new GearElementReductions { Normal = 0.5f, Hard = 0.25f, VeryHard = 0.1f });
            b.Start();
            HumanGamePlayer player = b.Player;
            StatsComponent gear = new StatsComponent();
            foreach (Gear piece in player.EquipmentComponent.GearEquipment.Values)
            {
                // Empty slots hold null.
                if (piece != null)
                {
                    // Counting the fire helmet twice and then halving everything leaves the
                    // neutral pieces at 0.5 and the helmet whole. For example, neutral STR 30 and
                    // helmet STR 10 expect (30 + 20) × 0.5 = 25.
                    gear.AddInPlace(piece.Stats * (piece == fireHelmet ? 2f : 1f));
                }
            }
            // The sums must be non-zero, or the ratios below would pass trivially as 0 = 0.
            Assert.True(gear.STR > 0f && gear.HP > 0f);
            Assert.Equal(gear.STR * 0.5f, player.BaseStats.STR, 3);
            Assert.Equal(gear.HP * 0.5f, player.BaseStats.HP, 3);

            // Buffs: current = base x relative + flat, back to base when they end.
            float str = player.BaseStats.STR;
            // The relative buff (true) adds 50 % of base and the absolute one (false) adds 10;
            // both last 1 s. For example, base STR 40 becomes 40 × 1.5 + 10 = 70.
            player.StartBuff(new BuffData(GameStats.STR, 0.5f, true, 1f, null, BuffDurationType.Seconds, true));
            player.StartBuff(new BuffData(GameStats.STR, 10f, false, 1f, null, BuffDurationType.Seconds, true));
            Assert.Equal(str * 1.5f + 10f, player.CurrentStats.STR, 3);
            // 1.5 s outlasts both buffs.
            Run(1.5f);
            Assert.Equal(str, player.CurrentStats.STR, 3);

            // An enemy's stats: its data's level (1) + the level's difficulty + the power level (factor 1.5 -> 15).
            Enemy enemy = GameSceneBuilder.SpawnEnemy("SoldierSkeleton", new Vector3(20f, 0f, 0f));
            // The level's difficulty adds to the enemy data's level of 1.
            int level = 1 + b.Game.CurrentLevel.DifficultyLevel;
            Assert.Equal(EnemyGenerator.GetStat(GameStats.STR, level), enemy.BaseStats.STR, 3);
            // The factor also scales the body. The two factors tried here, 1.5 → +15 and 1.6 →
            // +18, both fit (factor − 1) × 30 levels.
            enemy.SetupPowerFactor(1.5f);
            Assert.Equal(EnemyGenerator.GetStat(GameStats.STR, level + 15), enemy.BaseStats.STR, 3);
            // HP is refilled to the new base, not kept at the old one.
            Assert.Equal(EnemyGenerator.GetStat(GameStats.HP, level + 15), enemy.CurrentStats.HP, 3);
            Assert.Equal(1.5f, enemy.transform.localScale.x, 3);

            // A hit: STR, times (1 + CHD) on a crit.
            StatsComponent stats = new StatsComponent(100f, 1f, 0.5f, 1000f, 0f, 0f);
            // Seeded, so the roll repeats from run to run.
            stats.SetCriticalRNG(new System.Random(1));
            bool critical;
            // A chance of 1 always crits: 100 × (1 + 0.5) = 150.
            Assert.Equal(150f, stats.ComputeAttackDamage(out critical), 3);
            Assert.True(critical);
            // With a chance below 0 no roll can crit, so the plain 100 comes back.
            stats.CHC = -0.01f;
            Assert.Equal(100f, stats.ComputeAttackDamage(out critical), 3);
            Assert.False(critical);
            AssertNoErrors();
        }

        // ---- equipment ----

        [Fact]
        public void C16_gear_meshes_go_on_their_slots_and_the_main_hand_sets_the_attacks()
        {
            // Scene() equips a sword first; the axe then takes its place in the main hand.
            GameSceneBuilder b = Scene();
            List<MightyActionData> axe = new List<MightyActionData>();
            for (int i = 0; i < 2; i++)
            {
                // Aliases 20 and 21, distinct from the sword's 10 to 12, so the attack played
                // shows which list was used.
                axe.Add(GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Target), GameSceneBuilder.Attack(1f), (ActionAnimationAlias)(20 + i)));
            }
            // The scene's axe attack list (MightyDataManager has read its lists by now).
            GameSceneBuilder.Get<Dictionary<GearType, List<MightyActionData>>>(b.DataManager, "m_weaponActions")[GearType.OneHandAxe] = axe;
            b.Equip(GearType.OneHandAxe, "stuff-onehandaxe-neutral-1");
            b.Start();
            HumanGamePlayer player = b.Player;

            // The axe hangs from the main hand bone, drawn with the character's material; the armour swaps its meshes.
            Transform hand = player.transform.Find("Bip001/Bip001 Prop1");
            // One child only: the sword's mesh is gone, not left beside the axe's.
            Assert.Equal(1, hand.childCount);
            Renderer weapon = hand.GetChild(0).GetComponent<Renderer>();
            // Instantiate appends "(Clone)" to the source's name.
            Assert.Equal(StuffVisual.LoadStuffVisual("stuff-onehandaxe-neutral-1").m_mesh.name + "(Clone)", weapon.name);
            // The weapon's material is not the data manager's material asset itself, but it is the
            // same material object the armour uses below.
            Assert.NotSame(b.DataManager.CharacterMaterial, weapon.sharedMaterial);
            SkinnedMeshRenderer helmet = player.transform.Find("Helmet").GetComponent<SkinnedMeshRenderer>();
            Assert.Same(StuffVisual.LoadStuffVisual("stuff-helmet-neutral-1").m_mesh.GetComponent<SkinnedMeshRenderer>().sharedMesh, helmet.sharedMesh);
            Assert.Same(weapon.sharedMaterial, helmet.sharedMaterial);

            // The axe sets the playstyle and the attacks.
            Assert.Equal((float)(int)GearSystemData.GetPlaystyleFromGearType(GearType.OneHandAxe), player.GetComponent<Animator>().GetFloat("WeaponType"));
            Assert.True(player.Attacks.Count == 2);
            Commands(player).NotifyAttack();
            // The first attack played is alias 20, from the axe's list.
            Assert.Equal((ActionAnimationAlias)20, player.CurrentAction.AnimationName);
            AssertNoErrors();
        }

        // ---- the NavMesh test scenes ----

        [Fact]
        public void C17_navmesh_test_rooms_load_and_agents_walk_to_random_and_clicked_points()
        {
            TestScene.Reset();
            GameObject prefabs = new GameObject("_Prefabs");
            // An inactive holder keeps the room template's components asleep; only the loader's
            // copy runs.
            prefabs.SetActive(false);
            // A room: a zone that shows its wall while agents are inside and a killer that removes them.
            GameObject room = GameSceneBuilder.Child(prefabs, "Room");
            GameObject zone = GameSceneBuilder.Child(room, "Zone", typeof(BoxCollider), typeof(WallActivator), typeof(MongoloidKiller));
            zone.GetComponent<BoxCollider>().isTrigger = true;
            zone.GetComponent<BoxCollider>().size = new Vector3(6f, 4f, 6f);
            GameObject wall = GameSceneBuilder.Child(room, "Wall", typeof(Animator), typeof(NavBigWallFSM));
            RuntimeAnimatorController wallStates = new RuntimeAnimatorController();
            // The wall goes from Shown to Hidden once ShouldHide is set.
            wallStates.AddState("Shown", 1f, true).AddTransition("Hidden").WhenBool("ShouldHide", true);
            wallStates.AddState("Hidden", 1f, true);
            wallStates.defaultState = "Shown";
            wall.GetComponent<Animator>().runtimeAnimatorController = wallStates;
            // The wall starts inactive and is shown only while an agent is in the zone.
            wall.SetActive(false);
            zone.GetComponent<WallActivator>().m_Wall = wall;
            zone.GetComponent<MongoloidKiller>().m_WallActivator = zone.GetComponent<WallActivator>();

            GameObject loaderObject = new GameObject("RoomLoader");
            // The rooms are assigned while the loader is inactive. The child count read right
            // after activation shows the room loads during activation itself.
            loaderObject.SetActive(false);
            RoomLoader loader = loaderObject.AddComponent<RoomLoader>();
            loader.Rooms = new List<RoomDefinition> { new RoomDefinition { m_RoomPrefab = room, m_RoomPosition = new Vector3(10f, 0f, 0f), m_Yaw = 90f } };
            loaderObject.SetActive(true);
            Assert.Equal(1, loaderObject.transform.childCount);
            Transform loaded = loaderObject.transform.GetChild(0);
            Assert.Equal(new Vector3(10f, 0f, 0f), loaded.position);
            Assert.Equal(90f, loaded.eulerAngles.y, 3);
            // The zone switches the copy's wall, not the template's.
            GameObject loadedWall = loaded.Find("Wall").gameObject;

            // A wandering agent walks to a point 16 units away, then waits.
            GameObject wanderer = new GameObject("Wanderer", typeof(NavMeshAgent), typeof(FakeAiCharacter));
            // The wanderer starts 60 units from the room, beyond its 16-unit walk, so the killer
            // never reaches it.
            wanderer.transform.position = new Vector3(-50f, 0f, 0f);
            Until(() => wanderer.GetComponent<NavMeshAgent>().velocity != Vector3.zero, 2f, "the wanderer never left");
            // 15.4 rather than 16, to allow for the agent stopping short of its point.
            Until(() => Vector3.Distance(wanderer.transform.position, new Vector3(-50f, 0f, 0f)) > 15.4f, 8f, "the wanderer never reached its point");

            // A clicked agent walks to the point under the cursor, into the room's zone, and is removed there.
            GameObject camera = new GameObject("Camera", typeof(Camera));
            // 20 units above the room's spot, looking straight down, so the point under the cursor
            // is (10, 0, 0).
            camera.transform.position = new Vector3(10f, 20f, 0f);
            camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            GameObject walker = new GameObject("Walker", typeof(NavMeshAgent), typeof(Rigidbody), typeof(BoxCollider), typeof(FakeAiCharacterWithTouch));
            // One frame first, so the walker is set up before the click.
            PlayerLoop.Step();
            Input.mousePosition = camera.GetComponent<Camera>().WorldToScreenPoint(new Vector3(10f, 0f, 0f));
            Input.SetMouseButton(0, true);
            // The button is held for exactly one frame and then released: a single click.
            PlayerLoop.Step();
            Input.SetMouseButton(0, false);
            Until(() => loadedWall.activeSelf, 5f, "the walker never reached the zone");
            // The walker stops near the room's centre, under 4 units away, about the half diagonal
            // of the 6 × 6 zone.
            Assert.True(Vector3.Distance(walker.transform.position, new Vector3(10f, 0f, 0f)) < 4f);
            // Unity's == null is true for a destroyed object, so this waits for the walker to be
            // destroyed.
            Until(() => walker == null, 2f, "the killer never removed the walker");
            Until(() => !loadedWall.activeSelf, 3f, "the wall never hid");
            // This scene has no GameSceneBuilder, so only the loop's exceptions are checked.
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }
    }
}
