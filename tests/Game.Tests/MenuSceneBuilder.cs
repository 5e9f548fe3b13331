using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rendavio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelroLor;
using static Game.Tests.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// Does the Menu scene's part for the menu tests: the base scene's singletons (scene 0), then the
    /// Menu scene (loaded additively and made active, as when the app is started from it) with
    /// MightyMenuSystem, its Animators, pages and popups, MightyMetagame and a story castle. Each
    /// serialized reference the test does not set is wired as the scene would: to the one object of
    /// that type already built, or to a new child holding that component (its own references filled
    /// the same way); serialized lists and arrays start empty, as the engine gives them.
    /// </summary>
    public sealed class MenuSceneBuilder
    {
        /// <summary>
        /// Each menu Animator gets a state and a trigger of each of these names.
        /// </summary>
        public static readonly string[] MenuStates = { "Home", "Quest", "Hero", "Equip", "Shop", "Guild", "More", "BackToHero" };

        private readonly Dictionary<Type, object> m_shared = new Dictionary<Type, object>();
        /// <summary>
        /// Roots built since the last Activate, still inactive.
        /// </summary>
        private readonly List<GameObject> m_roots = new List<GameObject>();

        public MightyPlayerProfile Profile;
        public MightyMenuSystem Menu;
        public MightyMetagame Metagame;
        public CastleData Castle;
        public GameObject MenuUI;
        public GameObject CardPrefab;
        public MenuSkills Skills;
        public readonly List<SkillData> SkillList = new List<SkillData>();

        // ---- the scene's wiring ----

        /// <summary>A root object, inactive until Activate (its components' Awake waits for it).</summary>
        public GameObject Root(string name)
        {
            // Made inactive before anything is added, so no component added afterwards wakes
            // before Activate.
            GameObject go = new GameObject(name);
            go.SetActive(false);
            m_roots.Add(go);
            return go;
        }

        /// <summary>A prefab asset (never awake itself; its copies are).</summary>
        public static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<RectTransform>();
            // Marks the object as a prefab asset, which per this method's summary is never awake
            // itself.
            typeof(GameObject).GetField("m_isPrefabAsset", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go, true);
            return go;
        }

        /// <summary>A prefab asset holding one component, its references filled.</summary>
        public GameObject PrefabWith<T>(string name) where T : Component
        {
            GameObject go = Prefab(name);
            go.AddComponent<T>();
            Fill(go);
            return go;
        }

        public static GameObject Child(GameObject parent, string name, bool ui = true)
        {
            GameObject go = new GameObject(name);
            if (ui)
            {
                go.AddComponent<RectTransform>();
            }
            // Parented without keeping world position, so the child sits at the parent's local
            // origin.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>Adds a component that other references of its type will point at.</summary>
        public T Shared<T>(GameObject go) where T : Component
        {
            // An existing component of that type is reused, and an earlier share of the type is
            // replaced.
            T c = go.GetComponent<T>() ?? go.AddComponent<T>();
            m_shared[typeof(T)] = c;
            return c;
        }

        /// <summary>
        /// Keyed by the instance's runtime type, and a later share of the same type replaces it. A
        /// null instance throws here.
        /// </summary>
        public void Share(object instance)
        {
            m_shared[instance.GetType()] = instance;
        }

        /// <summary>Fills every unset serialized reference of the object's components (see the class summary).</summary>
        public void Fill(GameObject go)
        {
            // Only this object's own components are filled, not its children's. A child that needs
            // filling gets its own Fill call.
            foreach (Component c in go.GetComponents<Component>())
            {
                FillFields(c, go, 0);
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            // Statics, readonly fields and [NonSerialized] fields are skipped. Otherwise a field
            // counts when it is public or marked [SerializeField].
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        private void FillFields(object target, GameObject owner, int depth)
        {
            Type type = target.GetType();
            // Fields declared on the engine's own base classes (and on object) are never visited,
            // only those of the game's types down from the concrete type.
            for (Type t = type; t != null && t.Assembly != typeof(GameObject).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f))
                    {
                        continue;
                    }
                    object value = f.GetValue(target);
                    object filled = FillValue(f.FieldType, value, owner, f.Name, depth);
                    // A struct comes back as a filled boxed copy, so it is always written back.
                    // Other fields are written only when FillValue returned a different object,
                    // which leaves set references untouched.
                    if (!ReferenceEquals(filled, value) || f.FieldType.IsValueType)
                    {
                        f.SetValue(target, filled);
                    }
                }
            }
        }

        private object FillValue(Type ft, object value, GameObject owner, string name, int depth)
        {
            if (ft == typeof(string))
            {
                // Strings are never left null; an unset one becomes empty, as serialized strings
                // are.
                return value ?? "";
            }
            if (ft.IsArray)
            {
                // A null array becomes an empty one. Only component arrays have their null
                // elements filled, named by index, for example m_slots0, m_slots1.
                Array array = (Array)value ?? Array.CreateInstance(ft.GetElementType(), 0);
                if (typeof(Component).IsAssignableFrom(ft.GetElementType()))
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(FillValue(ft.GetElementType(), array.GetValue(i), owner, name + i, depth), i);
                    }
                }
                return array;
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                // Lists are created empty but not filled, as the engine gives them.
                return value ?? Activator.CreateInstance(ft);
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(ft))
            {
                // The engine's == treats a destroyed object as null, so a reference to a destroyed
                // object is refilled like an empty one.
                if (value is UnityEngine.Object o && o != null)
                {
                    return value;
                }
                // A shared instance wins over creating a new one, also for a field typed as a base
                // class of the shared type.
                foreach (KeyValuePair<Type, object> shared in m_shared)
                {
                    if (ft.IsAssignableFrom(shared.Key))
                    {
                        return shared.Value;
                    }
                }
                // Nested objects are created down to depth 3 and no further, so types that refer
                // to each other stop building children. An abstract type cannot be created and
                // stays unset.
                if (depth > 3 || ft.IsAbstract)
                {
                    return value;
                }
                // For example a field m_playButton gets an Image, a Button and a Text child named
                // Label, and m_titleText gets a Text. "button" is tested first, so a name holding
                // both "button" and "label" gets a button.
                if (ft == typeof(GameObject))
                {
                    // An object the code reads a Button or a Text from, by its name.
                    GameObject go = Child(owner, name);
                    string lower = name.ToLowerInvariant();
                    if (lower.Contains("button"))
                    {
                        go.AddComponent<Image>();
                        go.AddComponent<Button>();
                        Child(go, "Label").AddComponent<Text>();
                    }
                    else if (lower.Contains("text") || lower.Contains("title") || lower.Contains("body") || lower.Contains("label"))
                    {
                        go.AddComponent<Text>();
                    }
                    return go;
                }
                if (ft == typeof(Transform) || ft == typeof(RectTransform))
                {
                    // Child adds a RectTransform by default, so this also satisfies a
                    // RectTransform field.
                    return Child(owner, name).transform;
                }
                if (typeof(Component).IsAssignableFrom(ft))
                {
                    GameObject child = Child(owner, name);
                    Component c = child.AddComponent(ft);
                    if (c is Button || c is Toggle)
                    {
                        child.AddComponent<Image>();
                    }
                    FillFields(c, child, depth + 1);
                    return c;
                }
                if (typeof(ScriptableObject).IsAssignableFrom(ft))
                {
                    ScriptableObject so = ScriptableObject.CreateInstance(ft);
                    // A ScriptableObject has no GameObject, so the children created for its
                    // references hang off the owner.
                    FillFields(so, owner, depth + 1);
                    return so;
                }
                return value;
            }
            // Plain [Serializable] classes and structs of the game's assemblies are filled in
            // place. Primitives, enums, system and engine types are left as they are. This stops
            // at depth 3, one level earlier than the object branch.
            if (depth < 3 && (ft.IsClass || (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum)) && ft.IsDefined(typeof(SerializableAttribute), false)
                && ft.Assembly != typeof(GameObject).Assembly && ft.Assembly != typeof(object).Assembly && !ft.IsAbstract)
            {
                object inner = value;
                if (inner == null)
                {
                    // A null instance is created only through a parameterless constructor, which
                    // may be non-public. A type without one stays null.
                    if (ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    {
                        return value;
                    }
                    inner = Activator.CreateInstance(ft, true);
                }
                FillFields(inner, owner, depth + 1);
                return inner;
            }
            return value;
        }

        /// <summary>Wakes the roots built so far (Awake, OnEnable), in build order.</summary>
        public void Activate()
        {
            foreach (GameObject root in m_roots)
            {
                // Roots wake in the order Root was called, so the base scene's objects are awake
                // before the menu's.
                root.SetActive(true);
                // MainProcess's log handler quits the app on any error: the tests count errors instead.
                LogHandler.UnregisterLogHandler();
            }
            // Cleared so the next Activate wakes only the roots built since this one.
            m_roots.Clear();
        }

        // ---- data ----

        public static TextAsset Csv(string text)
        {
            return new TextAsset(text);
        }

        /// <summary>A gear item of the stuff database's first neutral visual for its type.</summary>
        public static Gear NewGear(GearType type, ushort upgrade = 0)
        {
            // For GearType.Helmet the visual id is "stuff-helmet-neutral-1".
            Gear gear = GearGenerator.GenerateNewGear(0.5f, 3, 1, type, "stuff-" + type.ToString().ToLowerInvariant() + "-neutral-1", GearElement.Neutral);
            gear.UpgradeLevel = upgrade;
            // Scores are updated after the upgrade level is set, so they include it.
            gear.UpdateGearScores();
            return gear;
        }

        /// <summary>Puts the gear in the profile's stash, equipped or not.</summary>
        public Gear Give(GearType type, ushort upgrade = 0, bool equip = false)
        {
            Gear gear = NewGear(type, upgrade);
            Profile.Stash.AddStuffToStash(gear);
            if (equip)
            {
                Profile.Stash.EquipStuff(gear);
            }
            return gear;
        }

        public static QuestData Quest(string guid, string name)
        {
            QuestData quest = ScriptableObject.CreateInstance<QuestData>();
            quest.Guid = guid;
            quest.Name = name;
            quest.NameLocalizationId = name;
            for (int d = 0; d < quest.DifficultiesData.Length; d++)
            {
                // Each difficulty slot of the quest's array gets a fresh, non-null entry.
                quest.DifficultiesData[d] = new QuestDifficultyData();
            }
            return quest;
        }

        public static CastleData NewCastle(string guid, int questCount)
        {
            CastleData castle = ScriptableObject.CreateInstance<CastleData>();
            castle.Guid = guid;
            castle.Name = guid;
            for (int i = 0; i < questCount; i++)
            {
                // For NewCastle("castle-0", 3) the quests are "castle-0-q0" to "castle-0-q2", each
                // with three objectives.
                QuestData quest = Quest(guid + "-q" + i, "Quest " + i);
                for (int o = 0; o < 3; o++)
                {
                    StoryObjective objective = ScriptableObject.CreateInstance<StoryObjective>();
                    objective.m_storyDescription = "Quest " + i + " objective " + o;
                    quest.DungeonObjectives.Add(objective);
                }
                castle.Quests.Add(quest);
            }
            return castle;
        }

        /// <summary>An Animator playing the menu's states, each reporting its end to the menu.</summary>
        public static Animator MenuAnimator(GameObject parent, string name, float stateLength)
        {
            GameObject go = Child(parent, name);
            Animator animator = go.AddComponent<Animator>();
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            foreach (string state in MenuStates)
            {
                StateCompleteNotifier notifier = ScriptableObject.CreateInstance<StateCompleteNotifier>();
                // Each state's notifier carries that state's name.
                Set(notifier, "m_stateName", state);
                controller.AddState(state, stateLength).AddBehaviour(notifier);
                // A trigger with the state's name reaches that state from any state.
                controller.AddAnyStateTransition(state).WhenTrigger(state);
            }
            controller.defaultState = "Home";
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        // ---- the scenes ----

        /// <summary>
        /// Builds the base scene and the Menu scene and runs the first frame (Starts). The profile
        /// is the default profile the scene's MightyGlobalData resets to (no save yet); `setup` may
        /// change it before the menu starts.
        /// </summary>
        public static MenuSceneBuilder Build(Action<MenuSceneBuilder> setup = null)
        {
            MenuSceneBuilder b = new MenuSceneBuilder();
            b.BuildBase();
            SceneManager.LoadSceneAsync((int)ScenesIndex.Menu, LoadSceneMode.Additive);
            // One step of the loop runs the additive load, so the Menu scene exists to be made
            // active.
            PlayerLoop.Step();
            SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex((int)ScenesIndex.Menu));
            // The base roots wake here, so MightyGlobalData.Instance and its profile exist before
            // they are read.
            b.Activate();
            b.Profile = MightyGlobalData.Instance.PlayerProfile;
            // Every primary tutorial up to Count is marked complete before the menu is built.
            for (int i = 0; i < (int)TutorialPrimary.Count; i++)
            {
                b.Profile.TutorialProgression.CompleteTutorial((TutorialPrimary)i);
            }
            b.BuildMenu();
            // The profile comes back from its first dungeon with that level stored and its starting
            // gear on: a piece for each armour slot and a sword.
            foreach (GearType type in new[] { GearType.Helmet, GearType.Shoulder, GearType.Chest, GearType.Gauntlets, GearType.Pants, GearType.Boots })
            {
                b.Give(type, 0, true);
            }
            b.Give(GearType.OneHandSword, 1, true);
            b.Profile.LevelDescriptor = new LevelDescriptor(GameModes.Story, b.Castle, 0);
            if (setup != null)
            {
                setup(b);
            }
            // The menu roots wake only after setup, so their Awake and OnEnable see what setup
            // changed. The step after it runs Start.
            b.Activate();
            PlayerLoop.Step();
            return b;
        }

        private void BuildBase()
        {
            GameObject main = Root("MainProcess");
            main.AddComponent<MainProcess>();
            Camera mainCamera = Child(main, "Camera", false).AddComponent<Camera>();
            Set(main.GetComponent<MainProcess>(), "m_mainProcessCamera", mainCamera);

            GameObject singletons = Root("Singletons");
            Shared<MightyTutorialManager>(singletons);
            Shared<Rendavio.Online.Guild.GuildService>(singletons);

            Fill(CreateGlobalData().gameObject);
        }

        private void BuildMenu()
        {
            GameObject camera = Root("MenuCamera");
            // Tagged so Camera.main finds it.
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            // It looks at the castle map (the castles sit around the origin).
            camera.transform.position = new Vector3(0f, 0f, -10f);

            GameObject audio = Root("MenuAudio");
            Shared<MenuAudio>(audio);
            Fill(audio);
            foreach (AudioSource source in audio.GetComponentsInChildren<AudioSource>(true))
            {
                // Every AudioSource that Fill created for MenuAudio gets a clip 3 s long.
                source.clip = new AudioClip { length = 3f };
            }

            GameObject system = Root("MenuSystem");
            MenuUI = Root("MenuUI");
            Menu = Shared<MightyMenuSystem>(system);
            Metagame = Shared<MightyMetagame>(system);
            // Share throws on null, so MightyMenuSystem or MightyMetagame must already have put a
            // MenuTouchZone on this object.
            Share(system.GetComponent<MenuTouchZone>());

            // One story castle of three quests on the map.
            Castle = NewCastle("castle-0", 3);
            GameObject castles = Child(system, "Castles", false);
            GameObject castleGo = Child(castles, "Castle0", false);
            castleGo.AddComponent<MeshRenderer>();
            castleGo.AddComponent<BoxCollider>();
            Child(castleGo, "CastleCanvasParent");
            Child(castleGo, "LevelSelectionParent");
            MenuCastle menuCastle = castleGo.AddComponent<MenuCastle>();
            Metagame.m_storyCastles = new List<MightyMetagame.StoryCastleBinding>
            {
                new MightyMetagame.StoryCastleBinding { castleData = Castle, menuCastle = menuCastle },
            };
            Set(Menu, "m_castles", castles);

            // Camera states last 0.5 s and UI states 0.3 s.
            Set(Menu, "m_menuAnimators", new List<Animator> { MenuAnimator(system, "CameraAnimator", 0.5f), MenuAnimator(MenuUI, "UIAnimator", 0.3f) });

            GameObject castleCanvas = Child(system, "CastleCanvas");
            castleCanvas.AddComponent<CanvasGroup>();
            Child(castleCanvas, "Progress").AddComponent<Text>();
            Set(Menu, "m_castleCanvas", castleCanvas);

            // Level selection: three quest buttons.
            GameObject levelSelection = Child(MenuUI, "LevelSelection");
            levelSelection.AddComponent<Animator>();
            // Three buttons, one for each quest of the castle.
            for (int i = 0; i < 3; i++)
            {
                GameObject button = Child(levelSelection, "QuestButton" + i);
                button.AddComponent<Image>();
                button.AddComponent<Button>();
                Child(button, "Number").AddComponent<Text>();
                MenuStoryQuestButton questButton = button.AddComponent<MenuStoryQuestButton>();
                button.GetComponent<Button>().onClick.AddListener(questButton.SelectQuest);
                Fill(button);
            }
            Shared<MenuStoryQuestSelection>(levelSelection);
            Fill(levelSelection);
            Set(Menu, "m_levelSelectionCanvas", levelSelection);

            // The player on its spot: a MenuCharacter with its own Animator and material.
            GameObject spot = Child(system, "PlayerSpot", false);
            GameObject player = Child(spot, "Player", false);
            Child(player, "Model", false).AddComponent<Animator>();
            // The body's skinned pieces that armour swaps the mesh of.
            foreach (string piece in new[] { "Helmet", "Shoulder", "Chest", "Gauntlets", "Pants", "Boots" })
            {
                Child(player, piece, false).AddComponent<SkinnedMeshRenderer>();
            }
            Set(player.AddComponent<MenuCharacter>(), "m_characterMaterial", new Material((Shader)null));
            Set(Menu, "m_playerGameObject", player);
            Set(Menu, "m_playerBaseSpot", spot.transform);

            GameObject marker = Prefab("BetterMarkerPrefab");
            Set(Menu, "m_betterMarkerPrefab", marker);

            GameObject mail = Child(MenuUI, "Mail");
            mail.AddComponent<Image>();
            mail.AddComponent<Button>();
            Child(mail, "Count").AddComponent<Text>();
            Set(Menu, "m_mailButton", mail);

            MenuUI.AddComponent<Canvas>();
            MenuUI.AddComponent<CanvasScaler>();
            BuildLevelUps();
            // CardPrefab is set here and read by BuildStoryQuest and BuildPages, so this must run
            // before them.
            BuildCards();
            BuildStoryQuest();
            BuildPages();
            // Fill runs last, after every Set above, so only the references left unset get
            // generated objects.
            Fill(system);
            Fill(MenuUI);
        }

        /// <summary>
        /// The level-ups data: four skills (levels 1, 2, 3, 1) unlocked at player levels 1, 1, 2
        /// and 5; the skills page of the hero section.
        /// </summary>
        private void BuildLevelUps()
        {
            int[] unlock = { 1, 1, 2, 5 };
            byte[] levels = { 1, 2, 3, 1 };
            MightyLevelUpsData levelUps = ScriptableObject.CreateInstance<MightyLevelUpsData>();
            // Six entries, so indices 0 to 5 are valid and the highest unlock value, 5, fits.
            levelUps.LevelUpsData = new MightyLevelUpData[6];
            // Every level gives some gold.
            for (int level = 0; level < levelUps.LevelUpsData.Length; level++)
            {
                levelUps.LevelUpsData[level] = ScriptableObject.CreateInstance<MightyLevelUpData>();
                levelUps.LevelUpsData[level].Rewards.Add(new MightyCurrencyRewardData { CurrencyType = MightyCurrencyType.Soft, CurrencyQuantity = 100 });
            }
            for (int i = 0; i < unlock.Length; i++)
            {
                SkillData skill = ScriptableObject.CreateInstance<SkillData>();
                // Names run "Skill A" to "Skill D", guids "skill-0" to "skill-3".
                skill.Name = "Skill " + (char)('A' + i);
                skill.Guid = "skill-" + i;
                skill.m_level = levels[i];
                skill.m_icon = new Sprite { name = skill.Name };
                SkillList.Add(skill);
                // For example skill D (i = 3, level 1) is a reward of entry 5, and entry 1 holds
                // skills A and B.
                levelUps.LevelUpsData[unlock[i]].Rewards.Add(new MightySkillRewardData { SkillData = skill });
            }
            Set(Menu, "m_levelUpsData", levelUps);

            GameObject page = Child(MenuUI, "Skills");
            page.AddComponent<CanvasGroup>();
            Skills = page.AddComponent<MenuSkills>();
            GameObject selection = Child(page, "Selection");
            Set(Skills, "m_selectionLayout", selection.AddComponent<GridLayoutGroup>());
            GameObject collection = Child(page, "Collection");
            Set(Skills, "m_collectionLayout", collection.AddComponent<GridLayoutGroup>());
            GameObject contextual = Child(page, "Contextual");
            contextual.AddComponent<CanvasGroup>();
            Set(Skills, "m_contextualMenuCanvas", contextual.GetComponent<CanvasGroup>());
            Set(Skills, "m_contextualMenuTransform", contextual.GetComponent<RectTransform>());
            GameObject contextualButton = SkillButton(Child(contextual, "Skill"));
            Set(Skills, "m_contextualMenuSkillButton", contextualButton.GetComponent<MenuSkillButton>());
            GameObject button = SkillButton(Prefab("SkillButton"));
            Set(Skills, "m_skillButton", button);
            Set(Skills, "m_skillDetail", PrefabWith<SkillDisplay>("SkillDetail"));
            Fill(page);
            // m_collectionScrollRect was created as a new child by Fill(page) above, so it is read
            // only after that.
            ScrollRect scroll = Get<ScrollRect>(Skills, "m_collectionScrollRect");
            scroll.viewport = Child(scroll.gameObject, "Viewport").GetComponent<RectTransform>();
            scroll.content = collection.GetComponent<RectTransform>();
        }

        private GameObject SkillButton(GameObject go)
        {
            go.AddComponent<NonDrawingGraphic>();
            go.AddComponent<Button>();
            go.AddComponent<MenuSkillButton>();
            Fill(go);
            return go;
        }

        /// <summary>MightyCardData and its card prefab (a card and its images and texts).</summary>
        private void BuildCards()
        {
            GameObject cards = Root("CardData");
            MightyCardData cardData = Shared<MightyCardData>(cards);
            GameObject cardPrefab = Prefab("CardPrefab");
            cardPrefab.AddComponent<MightyCard>();
            Fill(cardPrefab);
            Set(cardData, "m_mightyCardPrefab", cardPrefab);
            CardPrefab = cardPrefab;
            Fill(cards);
        }

        private void BuildStoryQuest()
        {
            GameObject storyQuest = Child(MenuUI, "StoryQuest");
            GameObject difficulty = Child(storyQuest, "Difficulty");
            difficulty.AddComponent<Image>();
            Button difficultyButton = difficulty.AddComponent<Button>();
            difficulty.AddComponent<CanvasGroup>();
            Child(difficulty, "Label").AddComponent<Text>();

            GameObject briefing = Child(storyQuest, "Briefing");
            briefing.AddComponent<Animator>();
            GameObject drops = Child(briefing, "Drops");
            for (int i = 0; i < 6; i++)
            {
                Child(drops, "Slot" + i);
            }
            GameObject objectives = Child(briefing, "Objectives");
            objectives.AddComponent<CanvasGroup>();
            for (int i = 0; i < 3; i++)
            {
                GameObject objective = Child(objectives, "Objective" + i);
                objective.AddComponent<Image>();
                objective.AddComponent<Button>();
                Child(objective, "Label").AddComponent<Text>();
            }
            // Shared before any Fill below, so other references of this type point at this one.
            MenuStoryQuestObjectives objectivesMenu = Shared<MenuStoryQuestObjectives>(objectives);
            Fill(objectives);
            for (int i = 0; i < 3; i++)
            {
                // A copy per iteration: each lambda keeps its own index, 0 to 2, instead of
                // sharing the loop variable.
                int index = i;
                // Children 0 to 2 are the objectives, added before Fill could add more children.
                objectives.transform.GetChild(i).GetComponent<Button>().onClick.AddListener(() => objectivesMenu.OnObjectiveTooltipPressed(index));
            }

            GameObject summon = Child(briefing, "Summon");
            summon.AddComponent<Image>();
            Button summonButton = summon.AddComponent<Button>();
            Child(summon, "Pick").AddComponent<CanvasGroup>();
            Child(summon, "Picked").AddComponent<CanvasGroup>();
            MenuStoryQuestSummonButton summonView = summon.AddComponent<MenuStoryQuestSummonButton>();
            // Set before Fill(summon), so Fill keeps these two and creates nothing for them.
            Set(summonView, "m_PickSummonElements", summon.transform.Find("Pick").GetComponent<CanvasGroup>());
            Set(summonView, "m_SummonPickedElements", summon.transform.Find("Picked").GetComponent<CanvasGroup>());
            Fill(summon);
            MenuStoryQuestBriefing briefingMenu = Shared<MenuStoryQuestBriefing>(briefing);
            Set(briefingMenu, "m_GearDropCardsLayout", drops.transform);
            Set(briefingMenu, "m_DropCardPrefab", CardPrefab);
            Fill(briefing);
            // PlayButton is read only after Fill(briefing) has filled the briefing's references.
            briefingMenu.PlayButton.onClick.AddListener(() => briefingMenu.StartStoryQuest());
            summonButton.onClick.AddListener(briefingMenu.SelectNextSummon);

            MenuStoryQuest quest = Shared<MenuStoryQuest>(storyQuest);
            Set(quest, "m_QuestBriefingAnimator", briefing.GetComponent<Animator>());
            Set(quest, "m_difficultyButton", difficultyButton);
            difficultyButton.onClick.AddListener(quest.IncreaseCastleDifficulty);
            for (int i = 0; i < quest.m_FakeSummonsData.Length; i++)
            {
                SummonData summonData = new SummonData();
                Set(summonData, "m_summonName", "Summon " + i);
                // Summon i carries a sword at upgrade level i and a chest at level 0.
                Set(summonData, "m_summonEquippedStuff", new[] { NewGear(GearType.OneHandSword, (ushort)i), NewGear(GearType.Chest) });
                quest.m_FakeSummonsData[i] = summonData;
            }
            Fill(storyQuest);
        }

        private void BuildPages()
        {
            GameObject popups = Child(MenuUI, "Popups");
            GearDetailsPopup details = Shared<GearDetailsPopup>(Child(popups, "GearDetails"));
            details.MightyCardPrefab = CardPrefab;
            details.GearStatisticPrefab = PrefabWith<GearStatisticUI>("GearStatistic");
            Set(details, "UpgradeButtonPrefab", PrefabWith<GearUpgradeButton>("UpgradeButton"));
            Set(details, "m_gearUpgradeResultPrefab", PrefabWith<GearUpgradeResultUI>("UpgradeResult"));
            Set(details, "m_rankUpMaterialButtonPrefab", PrefabWith<RankUpMaterialButton>("RankUpMaterial"));
            GameObject sell = Child(popups, "GearSell");
            GearSellPopupUI sellPopup = sell.AddComponent<GearSellPopupUI>();
            Set(sellPopup, "m_gearStatsPrefab", details.GearStatisticPrefab);
            Set(sellPopup, "m_recycledMaterialPrefab", PrefabWith<MightyMaterialUI>("RecycledMaterial"));
            Set(Menu, "m_gearSellPopupUI", sellPopup);
            GameObject recycled = Child(popups, "GearRecycled");
            // A second RecycledMaterial prefab, separate from the sell popup's.
            Set(recycled.AddComponent<GearRecycledPopupUI>(), "m_recycledMaterialPrefab", PrefabWith<MightyMaterialUI>("RecycledMaterial"));
            Set(Menu, "m_gearRecycledPopupUI", recycled.GetComponent<GearRecycledPopupUI>());
            Shared<MightyErrorPopup>(Child(popups, "Error"));
            GameObject warning = Child(popups, "MetascoreWarning");
            warning.AddComponent<CanvasGroup>();
            Shared<MenuMetascoreWarningPopup>(warning);
            GameObject tooltip = Child(popups, "Tooltip");
            tooltip.AddComponent<Animator>();
            Child(tooltip, "Text").AddComponent<Text>();
            Shared<StoryObjectiveTooltip>(tooltip);

            GameObject hero = Child(MenuUI, "Hero");
            hero.AddComponent<CanvasGroup>();
            MenuHero heroPage = Shared<MenuHero>(hero);
            foreach (string anchor in new[] { "m_anchorHelmet", "m_anchorChest", "m_anchorGauntlet", "m_anchorMainHand", "m_anchorShoulder", "m_anchorPants", "m_anchorBoot", "m_anchorOffHand" })
            {
                GameObject slot = Child(hero, anchor);
                slot.AddComponent<Image>();
                slot.AddComponent<Button>();
                Child(slot, "Icon").AddComponent<Image>();
                Child(slot, "Better").AddComponent<Animator>();
                Set(heroPage, anchor, slot);
            }
            // One icon per gear type.
            var icons = new List<MenuHero.EquipmentTextureEquivalent>();
            // One icon for every GearType value, named after it.
            foreach (GearType type in Enum.GetValues(typeof(GearType)))
            {
                icons.Add(new MenuHero.EquipmentTextureEquivalent { Slot = type, Sprite = new Sprite { name = type.ToString() } });
            }
            Set(heroPage, "m_equivalenceTable", icons);
            GameObject betterEquip = Child(hero, "BetterEquip");
            betterEquip.AddComponent<Animator>();
            Set(heroPage, "m_betterEquipIndicator", betterEquip);
            Child(hero, "Intro").AddComponent<CanvasGroup>();
            Child(hero, "Equipped").AddComponent<CanvasGroup>();
            Set(heroPage, "m_introSceen", hero.transform.Find("Intro").gameObject);
            Set(heroPage, "m_equippedStuffScreen", hero.transform.Find("Equipped").gameObject);
            GameObject equipment = Child(MenuUI, "Equipment");
            equipment.AddComponent<CanvasGroup>();
            equipment.AddComponent<ScrollRect>();
            GameObject grid = Child(equipment, "Grid");
            // Three columns.
            grid.AddComponent<GridLayoutGroup>().constraintCount = 3;
            MenuEquipmentList equipmentList = Shared<MenuEquipmentList>(equipment);
            Set(equipmentList, "m_contentContainer", grid);
            GameObject contextual = Child(equipment, "Contextual");
            contextual.AddComponent<Animation>();
            Set(equipmentList, "m_contextualMenu", contextual);
            Shared<MenuShop>(Child(MenuUI, "Shop"));
            GameObject purchase = Child(popups, "PurchaseInfo");
            // The menu's own purchase popup (the shop closes the one it holds).
            PurchaseInfoPopup purchasePopup = purchase.AddComponent<PurchaseInfoPopup>();
            Set(Menu, "m_purchaseInfoPopup", purchasePopup);
            // It shows no pack until the shop opens one (its Update reads the pack).
            purchasePopup.enabled = false;
            GameObject capsule = Child(purchase, "Description");
            GameObject description = Child(capsule, "Line");
            Child(description, "Text").AddComponent<Text>();
            Child(description, "Icon").AddComponent<Image>();
            Set(purchasePopup, "m_descriptionCapsule", capsule);
            foreach (string buy in new[] { "m_buttonBuy1", "m_buttonBuy2", "m_buttonTimer" })
            {
                GameObject buyButton = Child(purchase, buy);
                buyButton.AddComponent<Image>();
                buyButton.AddComponent<Button>();
                buyButton.AddComponent<PriceComponent>();
                Child(buyButton, "Label").AddComponent<Text>();
                Fill(buyButton);
                Set(purchasePopup, buy, buyButton);
            }
            GameObject daily = Child(MenuUI, "DailyQuest");
            // Inactive before MenuUI wakes, so the daily quest page's Awake and OnEnable never
            // run.
            daily.SetActive(false);
            Shared<MenuDailyQuest>(daily);
            // The guild section's profile context menu (what the mail button opens).
            GuildMenu guild = Shared<GuildMenu>(Child(MenuUI, "Guild"));
            GameObject profileMenu = Prefab("ProfileContextMenu");
            profileMenu.AddComponent<GuildProfileContextMenu>();
            // Set as m_menuItem before Fill(profileMenu), so Fill keeps it.
            GameObject item = Child(profileMenu, "m_menuItem");
            item.AddComponent<Image>();
            item.AddComponent<Button>();
            item.AddComponent<GuildContexualListItem>();
            Fill(item);
            Set(profileMenu.GetComponent<GuildContextMenu>(), "m_menuItem", item);
            Fill(profileMenu);
            guild.ContextMenus = new[] { profileMenu };
            GameObject drop = Child(MenuUI, "DropOpening");
            Shared<MightyDropOpening>(drop);

            // Fill(MenuUI) covered only MenuUI's own components, so each page and each popup is
            // filled here one by one.
            foreach (Transform page in MenuUI.transform)
            {
                Fill(page.gameObject);
            }
            foreach (Transform popup in popups.transform)
            {
                Fill(popup.gameObject);
            }
        }
    }
}
