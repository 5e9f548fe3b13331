using System.Linq;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;
using WelroLor;
using Xunit;
using static Game.Tests.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// Dungeon presentation jobs: HUD, touch input, cameras, the level's look, effects, audio,
    /// pools and physics layers, in the story scene of DungeonTests.cs.
    /// </summary>
    public partial class DungeonTests
    {
        /// <summary>The story scene started and its intro played: input unlocked.</summary>
        static GameSceneBuilder PlayingScene(GameSceneBuilder b)
        {
            b.Start();
            Assert.True(GameSceneBuilder.RunUntil(() => !ControlManager.Instance.Lock, 20f), "intro never ends\n" + GameSceneBuilder.ErrorText);
            return b;
        }

        [Fact]
        public void D10_hud_follows_cooldowns_health_and_loot_and_shows_damage_and_the_dungeon()
        {
            GameSceneBuilder b = StoryScene();
            MightyActionData whirl = GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Target), GameSceneBuilder.Attack(1f), (ActionAnimationAlias)20, CooldownType.Timer, 2f);
            b.Profile.EquippedSkills[0] = GameSceneBuilder.Asset<SkillData>("Name", "Whirl", "m_action", whirl);
            b.Start();
            // The descriptor's quest names the dungeon (set after the level took its own dungeon data).
            b.Profile.LevelDescriptor.Quest = b.GlobalData.StoryData.CastleList[0].Quests[0];
            Assert.True(GameSceneBuilder.RunUntil(() => !ControlManager.Instance.Lock, 20f), "intro never ends\n" + GameSceneBuilder.ErrorText);
            DungeonIntroGUI intro = Object.FindObjectOfType<DungeonIntroGUI>();
            Assert.Equal("Quest A1", Get<Text>(intro, "m_dungeonName").text);
            Assert.True(Object.FindObjectOfType<GameCanvas>().IsInitialized);

            // Skill bar: empties on the cast, refills with the cooldown.
            SkillButton button = Object.FindObjectOfType<SkillButtonGroup>().SkillButtons[0];
            button.TryCastSkill();
            PlayerLoop.Run(1f);
            float reloading = button.m_MainBar.m_Image.fillAmount;
            Assert.True(reloading > 0f && reloading < 1f, "skill bar at " + reloading);
            Assert.True(GameSceneBuilder.RunUntil(() => button.IsEnabled, 3f), "the cooldown never ended");
            PlayerLoop.Step();
            Assert.Equal(1f, button.m_MainBar.m_Image.fillAmount);

            // Health bar and damage text.
            HumanGamePlayer player = b.Player;
            AttackReport report = new AttackReport();
            player.GetTargetable().Hit(ActionEffectTypes.Physical, player.BaseStats.HP * 0.25f, false, player.CharacterId, 1f, ref report);
            PlayerLoop.Run(0.1f);
            HealthBar health = Object.FindObjectOfType<HealthBar>();
            Assert.Equal(player.CurrentStats.HP / player.BaseStats.HP, health.m_MainBar.m_Image.fillAmount, 3);
            Assert.Contains(Object.FindObjectsOfType<PopingText>(), t => t.gameObject.activeInHierarchy && t.GetComponent<Text>().text == Mathf.CeilToInt(report.Damages).ToString());

            // Loot counter: counts up to the pack's coins, shows a lower total at once (a cleared pack, as on retry).
            CurrencyCounter counter = Object.FindObjectOfType<CurrencyCounter>();
            RewardPack pack = WelroLorSystem.Instance.RewardPack;
            pack.RewardCurrency(MightyCurrencyType.Soft, 50);
            PlayerLoop.Run(1f);
            Assert.Equal("50", counter.m_Label.text);
            pack.Clear();
            pack.RewardCurrency(MightyCurrencyType.Soft, 10);
            PlayerLoop.Step();
            Assert.Equal("10", counter.m_Label.text);

            // The floor shown on the next floor.
            MightyLevel level = (MightyLevel)b.Game.CurrentLevel;
            Enter(b, level.CurrentFloor.Rooms[level.CurrentFloor.RoomCount - 1].GetComponentInChildren<FloorTrigger>());
            Assert.True(GameSceneBuilder.RunUntil(() => level.CurrentFloorIndex == 1, 20f), "no floor change\n" + GameSceneBuilder.ErrorText);
            FloorComponent[] floors = intro.GetComponentsInChildren<FloorComponent>(true);
            Assert.Equal(new[] { false, true, false }, floors.Select(f => Get<GameObject>(f, "m_active").activeSelf).ToArray());
            AssertNoErrors();
        }
        /// <summary>One finger's touch for the next frame, then the frame.</summary>
        static void Touch(TouchPhase phase, float x, float y = 540f)
        {
            Input.SetTouches(new UnityEngine.Touch { fingerId = 0, position = new Vector2(x, y), phase = phase });
            PlayerLoop.Step();
        }

        [Fact]
        public void D11_touches_move_attack_hold_and_roll_and_show_the_thumb()
        {
            GameSceneBuilder b = StoryScene();
            b.WeaponActions.Add(GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Target), GameSceneBuilder.Attack(1f), (ActionAnimationAlias)10));
            // The thumb's serialized curves, as the UI prefab holds them.
            ThumbHandler thumbPrefab = b.UIPrefab.GetComponentInChildren<ThumbHandler>(true);
            Set(thumbPrefab, "m_RetractCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
            Set(thumbPrefab, "m_bounceCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            HumanGamePlayer player = PlayingScene(b).Player;
            Image[] halves = Object.FindObjectOfType<ThumbHandler>().GetComponentsInChildren<Image>(true);
            GameObject thumb = halves.Single(i => i.name == "LeftThumb").gameObject;
            RectTransform stretch = (RectTransform)halves.Single(i => i.name == "RightThumb").transform;
            Vector3 start = player.transform.position;

            // Locked: nothing reaches the player or the thumb.
            ControlManager.Instance.Lock = true;
            Touch(TouchPhase.Began, 960f);
            Touch(TouchPhase.Moved, 1260f);
            Touch(TouchPhase.Ended, 1260f);
            Assert.Equal(start, player.transform.position);
            Assert.False(thumb.activeSelf);
            ControlManager.Instance.Lock = false;

            // Drag: the player walks toward the camera's right, the thumb stretches; a slow release rolls nothing.
            Vector3 right = Camera.main.transform.right;
            right.y = 0f;
            Touch(TouchPhase.Began, 960f);
            Assert.True(thumb.activeSelf);
            Touch(TouchPhase.Moved, 1260f);
            for (int i = 0; i < 15; ++i)
            {
                Touch(TouchPhase.Stationary, 1260f);
            }
            Assert.True(Vector3.Dot(player.transform.position - start, right.normalized) > 1f, "moved " + (player.transform.position - start));
            Assert.True(stretch.sizeDelta.x > 250f, "thumb width " + stretch.sizeDelta.x);
            Touch(TouchPhase.Ended, 1260f);
            Assert.False(player.IsActing);

            // Tap: an attack.
            Touch(TouchPhase.Began, 960f);
            Touch(TouchPhase.Ended, 960f);
            Assert.True(player.IsActing);
            Assert.True(GameSceneBuilder.RunUntil(() => !player.IsActing, 2f));

            // Hold still: attacks while held.
            Touch(TouchPhase.Began, 960f);
            for (int i = 0; i < 10 && !player.IsActing; ++i)
            {
                Touch(TouchPhase.Stationary, 960f);
            }
            Assert.False(player.IsActing);
            for (int i = 0; i < 10 && !player.IsActing; ++i)
            {
                Touch(TouchPhase.Stationary, 960f);
            }
            Assert.True(player.IsActing, "hold never attacked");
            Touch(TouchPhase.Ended, 960f);
            Assert.True(GameSceneBuilder.RunUntil(() => !player.IsActing, 2f));

            // Fast swipe: a roll; the thumb retracts and hides.
            Touch(TouchPhase.Began, 960f);
            Touch(TouchPhase.Moved, 1160f);
            Touch(TouchPhase.Ended, 1360f);
            Assert.Same(Get<MightyCharacterAction>(player, "m_roll"), player.CurrentAction);
            Assert.True(GameSceneBuilder.RunUntil(() => !thumb.activeSelf, 2f), "the thumb stays");
            AssertNoErrors();
        }
        [Fact]
        public void D12_cameras_play_the_intro_follow_shake_and_frame_boss_and_outro()
        {
            GameSceneBuilder b = StoryScene().Start();
            MightyCameraManager cameras = Object.FindObjectOfType<MightyCameraManager>();
            System.Func<CameraMan> current = () => Get<CameraMan>(cameras, "m_currentCameraMan");
            Assert.True(GameSceneBuilder.RunUntil(() => current() is IntroCamera, 5f), "no intro camera\n" + GameSceneBuilder.ErrorText);
            Assert.True(GameSceneBuilder.RunUntil(() => !ControlManager.Instance.Lock, 20f), "intro never ends\n" + GameSceneBuilder.ErrorText);
            Assert.IsType<GameCamera>(current());

            // Follow at its offset; a shake moves the camera and leaves no offset once over.
            HumanGamePlayer player = b.Player;
            PlayerLoop.Run(1f);
            Vector3 follow = player.transform.position + new Vector3(9.5f, 12.6f, 8.7f);
            Assert.True(Vector3.Distance(follow, cameras.transform.position) < 0.05f, "camera at " + cameras.transform.position + ", follow " + follow);
            cameras.StartCameraEffect(CameraEffectType.Shake, new ShakeEffectData(0.4f, 0.1f, 0.2f));
            PlayerLoop.Step();
            Assert.True(cameras.IsShaking());
            Assert.NotEqual(Vector3.zero, Get<Vector3>(cameras, "m_currentPositionOffset"));
            PlayerLoop.Run(0.5f);
            Assert.False(cameras.IsShaking());
            Assert.Equal(Vector3.zero, Get<Vector3>(cameras, "m_currentPositionOffset"));

            // The last floor's boss intro: from the player's side of the boss, back to the game camera.
            MightyLevel level = (MightyLevel)b.Game.CurrentLevel;
            Enter(b, level.CurrentFloor.Rooms[level.CurrentFloor.RoomCount - 1].GetComponentInChildren<FloorTrigger>());
            Assert.True(GameSceneBuilder.RunUntil(() => level.CurrentFloorIndex == 1 && !ControlManager.Instance.Lock, 20f), "no floor change\n" + GameSceneBuilder.ErrorText);
            MightySpawner bossSpawner = Children<MightySpawner>(level.CurrentFloor.Rooms[1])[0];
            Assert.True(GameSceneBuilder.RunUntil(() => bossSpawner.LastTrackedObject != null, 5f), "no boss\n" + GameSceneBuilder.ErrorText);
            player.transform.position = level.CurrentFloor.Rooms[1].transform.position + new Vector3(-6f, 0f, 3f);
            Enter(b, level.CurrentFloor.GetComponentInChildren<BossIntroTrigger>());
            Assert.IsType<BossIntroCamera>(current());
            Vector3 boss = WelroLorEntitiesManager.Instance.GetBossPosition();
            Vector3 side = player.transform.position - boss;
            side.y = 0f;
            Vector3 expected = new Vector3(boss.x, 1f, boss.z) + side.normalized * 5f;
            Assert.Equal(expected, Get<Vector3>(current(), "m_finalPos"));
            Assert.True(GameSceneBuilder.RunUntil(() => current() is GameCamera, 10f), "the boss intro never ends\n" + GameSceneBuilder.ErrorText);

            // Outro: behind the player.
            cameras.StartOutro();
            PlayerLoop.Run(3f);
            Assert.IsType<OutroCamera>(current());
            Assert.True(cameras.transform.position.y < 3f && Vector3.Distance(cameras.transform.position, player.transform.position) < 6f, "outro camera at " + cameras.transform.position);
            AssertNoErrors();
        }
        [Fact]
        public void D13_post_process_clouds_and_weather_follow_the_variation_and_device()
        {
            GameSceneBuilder b = StoryScene();
            // The level's cloud layer prefab and a variation with two cloud layers and a thunder weather.
            GameObject clouds = b.Prefab("Clouds", typeof(Animation), typeof(MightyClouds));
            clouds.GetComponent<Animation>().AddClip(new AnimationClip(), "CloudRotation");
            GameObject cloud = Child(clouds, "Cloud", typeof(MeshFilter), typeof(MeshRenderer));
            Set(clouds.GetComponent<MightyClouds>(), "m_clouds", new System.Collections.Generic.List<GameObject> { cloud });
            Set(clouds.GetComponent<MightyClouds>(), "m_cloudMaterial", new Material((Shader)null));
            MightyLevel levelPrefab = b.LevelPrefab.GetComponent<MightyLevel>();
            Set(levelPrefab, "m_cloudsPrefab", clouds);
            PresetVariationInfo authored = Resources.Load<PresetVariationInfo>(Dungeon + "Preset/TestVariation");
            Mesh mesh = new Mesh();
            PresetVariationInfo variation = GameSceneBuilder.Asset<PresetVariationInfo>("Preset", authored.Preset, "CameraBackColor", authored.CameraBackColor, "ShadowColor", Color.gray,
                "CloudsData", new System.Collections.Generic.List<CloudVariationData>
                {
                    new CloudVariationData { YPosition = -5f, RevolutionTime = 4f, CloudMesh = mesh, AmbientColor = Color.white },
                    new CloudVariationData { YPosition = -9f, RevolutionTime = 8f, CloudMesh = mesh, AmbientColor = Color.blue },
                },
                "WeatherPrefab", b.Prefab("Rain", typeof(Thunder)));
            Set(levelPrefab, "m_presetVariationInfo", variation);
            b.Start();
            MightyLevel level = (MightyLevel)b.Game.CurrentLevel;
            Camera camera = Camera.main;

            // Post-process on the main camera: no aberration and 2x MSAA on this device.
            MightyDeviceParams.Instance.ChromaticAberration = false;
            MightyDeviceParams.Instance.MSAA = 2;
            GameCompositing compositing = camera.gameObject.AddComponent<GameCompositing>();
            PlayerLoop.Step();
            Assert.False(Get<Material>(compositing, "m_compositingMaterial").IsKeywordEnabled("CHROMATIC_ABERRATION"));
            Assert.Equal(0f, compositing.m_chromaticAberrationIntensity);
            Assert.Equal(2, Get<RenderTexture>(compositing, "m_cameraRT").antiAliasing);

            // A cloud layer per CloudVariationData, at its height and speed.
            MightyClouds[] layers = level.GetComponentsInChildren<MightyClouds>();
            Assert.Equal(new[] { -5f, -9f }, layers.Select(l => l.transform.position.y).ToArray());
            Assert.Equal(new[] { 0.25f, 0.125f }, layers.Select(l => l.GetComponent<Animation>()["CloudRotation"].speed).ToArray());
            Assert.All(layers, l => Assert.Same(mesh, l.GetComponentInChildren<MeshFilter>().mesh));

            // Weather under the camera: thunder lights the sun and swaps the shadow colour, then restores it.
            Thunder thunder = camera.GetComponentInChildren<Thunder>();
            Assert.NotNull(thunder);
            thunder.m_thunderColor = Color.white;
            thunder.m_shadowColor = Color.red;
            thunder.m_thunderIntensity = 1f;
            PlayerLoop.Step();
            Assert.Equal(Color.white, MightyDataManager.Instance.DirectionalLight.color);
            Assert.Equal(Color.red, Shader.GetGlobalColor("_ShadowColor"));
            thunder.m_thunderIntensity = 0f;
            PlayerLoop.Step();
            Assert.Equal(Color.gray, Shader.GetGlobalColor("_ShadowColor"));

            // A device without weather: the variation applied again leaves none.
            MightyDeviceParams.Instance.Weather = false;
            level.ApplyPresetVariation();
            PlayerLoop.Step();
            Assert.Null(camera.GetComponentInChildren<Thunder>());
            AssertNoErrors();
        }
        /// <summary>An effect object: the component, then one particle system child per (duration, loop).</summary>
        static GameObject Effect(GameObject go, params (float duration, bool loop)[] systems)
        {
            for (int i = 0; i < systems.Length; ++i)
            {
                ParticleSystem ps = Child(go, "System" + i, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                ps.duration = systems[i].duration;
                ps.loop = systems[i].loop;
            }
            return go;
        }

        [Fact]
        public void D14_effects_play_call_back_on_time_end_and_return_to_their_pool()
        {
            GameSceneBuilder b = StoryScene();
            GameObject pooled = Effect(b.Prefab("PooledVfx", typeof(PoolElement), typeof(ComposedVfx)), (0.3f, false));
            b.Pool("PooledVfx", pooled, 2);
            HumanGamePlayer player = PlayingScene(b).Player;

            // A composed effect: a short and a looping system, a timed and a completion callback.
            GameObject holder = new GameObject("Vfx");
            holder.SetActive(false);
            ComposedVfx vfx = Effect(holder, (0.3f, false), (1f, true)).AddComponent<ComposedVfx>();
            holder.SetActive(true);
            ParticleSystem[] systems = holder.GetComponentsInChildren<ParticleSystem>(true);
            float timed = -1f, completed = -1f, start = Time.time;
            vfx.SetTimedDelegate(0.6f, v => timed = Time.time - start);
            vfx.SetCompletionDelegate(v => completed = Time.time - start);
            vfx.ActivateVFX();
            PlayerLoop.Step();
            Assert.True(systems.All(ps => ps.isPlaying));
            PlayerLoop.Run(0.45f);
            Assert.False(systems[0].gameObject.activeSelf);
            Assert.True(systems[1].isPlaying);
            Assert.True(GameSceneBuilder.RunUntil(() => timed >= 0f, 1f), "the timed callback never fired");
            Assert.InRange(timed, 0.55f, 0.75f);
            vfx.EndVfx();
            Assert.True(GameSceneBuilder.RunUntil(() => completed >= 0f, 2f), "never completed");
            Assert.False(holder.activeSelf);

            // A timed callback after every system has ended (as the hero's teleport out) still fires.
            timed = -1f;
            start = Time.time;
            vfx.SetTimedDelegate(1.3f, v => timed = Time.time - start);
            vfx.ActivateVFX();
            Assert.True(GameSceneBuilder.RunUntil(() => timed >= 0f, 2f), "the timed callback outlived the systems and never fired");

            // A particle effect ends when told.
            GameObject particle = new GameObject("Particle", typeof(ParticleSystem), typeof(ParticleVfx));
            PlayerLoop.Step();
            ParticleVfx single = particle.GetComponent<ParticleVfx>();
            single.ActivateVFX();
            Assert.True(particle.GetComponent<ParticleSystem>().isPlaying);
            single.EndVfx();
            Assert.False(particle.GetComponent<ParticleSystem>().isPlaying);

            // A pooled composed effect attached to the player goes back to its pool when done.
            PoolableComposedVfx poolable = new PoolableComposedVfx();
            Set(poolable, "m_VfxPoolElementPrefab", pooled);
            poolable.Attach(player.transform, new Bounds(player.transform.position, Vector3.one), Vector3.zero);
            GameObject element = poolable.GetGameObject();
            Assert.Same(player.transform, element.transform.parent);
            // Attached again before it returns, it keeps its element.
            poolable.Attach(player.transform, new Bounds(player.transform.position, Vector3.one), Vector3.zero);
            Assert.Same(element, poolable.GetGameObject());
            poolable.ActivateVFX();
            Assert.True(poolable.IsRunning());
            Assert.True(GameSceneBuilder.RunUntil(() => !poolable.CanBeDetached(), 2f), "never returned");
            Assert.False(element.activeSelf);
            Assert.Contains(element, new[] { MightyPoolManager.GetFreeElement("PooledVfx"), MightyPoolManager.GetFreeElement("PooledVfx") });

            // Spawned decoration is culled by distance from the camera.
            Camera.main.gameObject.AddComponent<CustomCullingGroup>();
            GameObject near = new GameObject("Near");
            near.SetActive(false);
            ParticleSpawner spawner = near.AddComponent<ParticleSpawner>();
            spawner.Probability = 1f;
            spawner.ParticlePrefab = b.Prefab("Fireflies");
            near.transform.position = Camera.main.transform.position;
            near.SetActive(true);
            PlayerLoop.Step();
            Assert.True(spawner.ParticleInstance.activeSelf);
            near.transform.position += new Vector3(100f, 0f, 0f);
            PlayerLoop.Step();
            Assert.False(spawner.ParticleInstance.activeSelf);
            AssertNoErrors();
        }
        [Fact]
        public void D15_music_cross_fades_intro_to_loop_and_reverb_follows_the_room_shape()
        {
            GameSceneBuilder b = StoryScene();
            b.Audio = true;
            // The clips' art is not loaded: the intro and loop get their lengths here.
            Resources.Load<SoundData>(Dungeon + "Audio/MusicIntro").m_Sounds[0].length = 3f;
            Resources.Load<SoundData>(Dungeon + "Audio/MusicLoop").m_Sounds[0].length = 10f;
            HumanGamePlayer player = PlayingScene(b).Player;
            DungeonAudio audio = b.Game.DungeonAudio;
            FlexibleFSM music = Get<FlexibleFSM>(audio, "FSM");
            SoundPlayer intro = Get<SoundPlayer>(audio, "m_PersistentPlayer_MusicIntro");
            SoundPlayer loop = Get<SoundPlayer>(audio, "m_PersistentPlayer_MusicLoop");

            // The intro plays, then cross-fades into the loop over its last 0.5 s.
            Assert.True(intro.IsPlaying() || music.State != 1, "state " + music.State);
            Assert.True(GameSceneBuilder.RunUntil(() => music.State == 4, 5f), "no cross-fade\n" + GameSceneBuilder.ErrorText);
            Assert.True(intro.Duration - intro.Time <= 0.5f + Time.deltaTime);
            PlayerLoop.Run(0.25f);
            Assert.InRange(loop.Volume, 0.3f, 0.7f);
            Assert.InRange(intro.Volume, 0.3f, 0.7f);
            PlayerLoop.Run(0.35f);
            Assert.Equal(2, music.State);
            Assert.True(loop.IsPlaying());
            Assert.Equal(1f, loop.Volume);
            Assert.False(intro.IsPlaying());

            // Reverb: the entry room's authored shape (small, walled), then half the arena's (big, walled) midway.
            UnityEngine.Audio.AudioMixer mixer = Get<UnityEngine.Audio.AudioMixer>(Object.FindObjectOfType<DungeonAudioReverbComponent>(), "m_AudioMixer");
            MightyFloor floor = b.Game.CurrentLevel.CurrentFloor;
            float decay;
            player.transform.position = floor.Rooms[0].transform.position;
            PlayerLoop.Step();
            Assert.Equal(0, player.CurrentRoomIndex);
            Assert.True(mixer.GetFloat("Reverb_Decay_Time", out decay));
            Assert.Equal(1.2f, decay, 3);
            player.transform.position = (floor.Rooms[0].transform.position + floor.Rooms[1].transform.position) / 2f;
            PlayerLoop.Step();
            mixer.GetFloat("Reverb_Decay_Time", out decay);
            Assert.Equal((1.2f + 3f) / 2f, decay, 3);

            // Boss music that stops while fading in gives the main intro back, alone.
            SoundData boss = Get<SoundData>(audio, "m_BossMusic");
            audio.PlayBossMusic();
            Assert.Equal(4, music.State);
            PlayerLoop.Run(0.6f);
            Assert.Equal(1, music.State);
            Assert.True(intro.IsPlaying() && intro.Volume == 1f);
            Assert.False(loop.IsPlaying());

            // Boss music cross-fades in from the main music; a death sound plays from the character.
            boss.m_Sounds[0].length = 60f;
            audio.PlayBossMusic();
            PlayerLoop.Run(0.6f);
            Assert.Equal(3, music.State);
            Assert.False(intro.IsPlaying());
            audio.PlayPlayerDeath(player);
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), source => source.isPlaying && source.transform.parent != audio.transform);
            AssertNoErrors();
        }
        [Fact]
        public void D15_boss_music_asked_for_during_a_cross_fade_is_the_only_track_left()
        {
            GameSceneBuilder b = StoryScene();
            b.Audio = true;
            Resources.Load<SoundData>(Dungeon + "Audio/MusicIntro").m_Sounds[0].length = 3f;
            Resources.Load<SoundData>(Dungeon + "Audio/MusicLoop").m_Sounds[0].length = 10f;
            PlayingScene(b);
            DungeonAudio audio = b.Game.DungeonAudio;
            FlexibleFSM music = Get<FlexibleFSM>(audio, "FSM");
            Get<SoundData>(audio, "m_BossMusic").m_Sounds[0].length = 60f;

            // The boss music is asked for while the intro fades into the loop.
            Assert.True(GameSceneBuilder.RunUntil(() => music.State == 4, 5f), "no cross-fade\n" + GameSceneBuilder.ErrorText);
            audio.PlayBossMusic();
            PlayerLoop.Run(0.6f);
            Assert.Equal(3, music.State);
            Assert.False(Get<SoundPlayer>(audio, "m_PersistentPlayer_MusicIntro").IsPlaying());
            Assert.False(Get<SoundPlayer>(audio, "m_PersistentPlayer_MusicLoop").IsPlaying());
            AssertNoErrors();
        }
        [Fact]
        public void D15_reverb_skips_a_room_of_undefined_shape_without_errors()
        {
            GameSceneBuilder b = StoryScene();
            b.Audio = true;
            HumanGamePlayer player = PlayingScene(b).Player;
            MightyFloor floor = b.Game.CurrentLevel.CurrentFloor;
            RoomInfo entry = floor.Rooms[0].RoomInfo;
            RoomInfo.RoomShapeType shape = entry.RoomShape;
            try
            {
                entry.RoomShape = RoomInfo.RoomShapeType.Null;
                player.transform.position = floor.Rooms[0].transform.position;
                PlayerLoop.Run(0.1f);
                Assert.Equal(0, player.CurrentRoomIndex);
                AssertNoErrors();
            }
            finally
            {
                entry.RoomShape = shape;
            }
        }
        [Fact]
        public void D16_pooled_objects_are_prepared_activated_reused_and_returned()
        {
            GameSceneBuilder b = GameSceneBuilder.Create();
            b.Equip(GearType.OneHandSword, "stuff-onehandsword-neutral-1");
            GameObject spark = b.Prefab("Spark", typeof(ReturnToPoolAfterTime));
            spark.GetComponent<ReturnToPoolAfterTime>().m_timer = 0.5f;
            b.Pool("Spark", spark, 1);
            // The damage text prefab as the scene holds it: PopingText is its only PoolElement.
            b.Pools.Single(p => p.Name == "PoppingText").m_prefab = b.Prefab("PoppingText", typeof(RectTransform), typeof(Text), typeof(PopingText));
            b.Start();
            Assert.NotNull(MightyPoolManager.GetFreeElement<ZoneEffectCircle>("ZoneEffectCircle"));
            Assert.NotNull(MightyPoolManager.GetFreeElement<ZoneEffectCone>("ZoneEffectCone"));

            // Damage text: prepared while inactive, then switched on and placed on the in-world canvas.
            bool preparedInactive = false;
            PopingText text = MightyPoolManager.GetFreeElement<PopingText>("PoppingText", e => preparedInactive = !e.gameObject.activeSelf);
            Pool pool = text.Pool;
            System.Func<int> size = () => Get<System.Collections.Generic.Queue<GameObject>>(pool, "m_freeElements").Count + Get<System.Collections.Generic.Dictionary<GameObject, long>>(pool, "m_usedElements").Count;
            int texts = size();
            Assert.True(preparedInactive);
            Assert.True(text.gameObject.activeSelf);
            Assert.Same(b.Game.InWorldCanvas.transform, text.transform.parent);
            // Returned, it is switched off and queued again: the pool hands out its copies, none new.
            text.ReturnToPool();
            Assert.False(text.gameObject.activeSelf);
            PopingText[] taken = Enumerable.Range(0, texts).Select(i => MightyPoolManager.GetFreeElement<PopingText>("PoppingText")).ToArray();
            Assert.Contains(text, taken);
            Assert.Equal(texts, size());
            // Empty, it doubles.
            Assert.NotNull(MightyPoolManager.GetFreeElement<PopingText>("PoppingText"));
            Assert.Equal(texts * 2, size());

            // Timed return, and the same object handed out again.
            GameObject first = MightyPoolManager.GetFreeElement("Spark");
            PlayerLoop.Run(0.4f);
            Assert.True(first.activeSelf);
            PlayerLoop.Run(0.2f);
            Assert.False(first.activeSelf);
            Assert.Same(first, MightyPoolManager.GetFreeElement("Spark"));

            // A floor change takes every element in use back.
            MightyPoolManager.ReturnUsedPoolElements();
            Assert.All(taken, t => Assert.False(t.gameObject.activeSelf));
            Assert.False(first.activeSelf);
            AssertNoErrors();
        }
        [Fact]
        public void D17_each_side_is_on_its_physics_layer()
        {
            GameSceneBuilder b = StoryScene();
            Death death = new Death();
            death.m_commandReceiver = GameSceneBuilder.Shared<SharedCommandsReceiver>("commandsReceiver");
            b.EnemyPrefab("SoldierSkeleton", GameSceneBuilder.Tree(new BehaviorDesigner.Runtime.Tasks.Selector().AddChild(new IsAlive()).AddChild(death)));
            HumanGamePlayer player = PlayingScene(b).Player;
            MightyFloor floor = b.Game.CurrentLevel.CurrentFloor;
            GameSceneBuilder.SpawnEnemy("SoldierSkeleton", player.transform.position + new Vector3(20f, 0f, 0f));
            PlayerLoop.Step();

            Assert.Equal(LayerMask.NameToLayer("Physics_Player"), player.GetTargetable().gameObject.layer);
            Assert.Equal(LayerMask.NameToLayer("Physics_Enemy"), LiveEnemies()[0].GetTargetable().gameObject.layer);
            Assert.All(Children<RoomAccessBlocker>(floor.Rooms[1]), door => Assert.Equal(LayerMask.NameToLayer("Physics_Environment"), door.gameObject.layer));
            Assert.Equal(LayerMask.NameToLayer("Physics_Projectile_Player"), MightyGlobals.GetProjectileCollisionLayer(player));
            Assert.Equal(LayerMask.NameToLayer("Physics_Projectile_Enemy"), MightyGlobals.GetProjectileCollisionLayer(LiveEnemies()[0]));
            Assert.Equal(LayerMask.NameToLayer("Physics_Environment_MinusProjectile"), MightyGlobals.GetEnvironmentMinusProjectileCollisionLayer());

            // A roll passes through monsters, and only while it lasts.
            int playerLayer = MightyGlobals.GetBaseCollisionLayer(TargetableSide.Human);
            int monsterLayer = MightyGlobals.GetBaseCollisionLayer(TargetableSide.Monster);
            Assert.False(Physics.GetIgnoreLayerCollision(playerLayer, monsterLayer));
            Get<CommandsReceiver>(player, "m_commandsReceiver").NotifySwipe(Vector3.right);
            Assert.True(Physics.GetIgnoreLayerCollision(playerLayer, monsterLayer));
            Assert.True(GameSceneBuilder.RunUntil(() => !Physics.GetIgnoreLayerCollision(playerLayer, monsterLayer), 2f), "the roll never ended");
            AssertNoErrors();
        }
    }
}
