// The start: plays the engine's part for the first scene and runs frames.
using System;
using System.Reflection;
using Rendavio;
using Rendavio.Online.Guild;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelroLor;

public static class Program
{
    public static int Main(string[] args)
    {
        // The build's scenes, by ScenesIndex; scene 0 is loaded and active.
        SceneManager.SetBuildScenes("MainScene", "Login", "Menu", "Loading", "Game_Story", "Game_Rift", "Game_Tutorial");
        PlayerLoop.Reset();
        SceneManager.sceneLoaded += (scene, mode) =>
            UnityEngine.Debug.Log(string.Format("{0:F2} s: scene {1} '{2}' loaded ({3})", Time.time, scene.buildIndex, scene.name, mode));

        // Scene 0: the singletons the start reads (the guild service makes the native service the log handler
        // releases; the global data needs the save manager and its fade canvas) ...
        Scene<GuildService>("GuildService");
        Scene<SaveManager>("SaveManager");
        Scene<MightyDeviceParams>("MightyDeviceParams");
        GameObject fadeCanvas = new GameObject("FadeCanvas");
        fadeCanvas.AddComponent<Canvas>();
        FadeOverlay fadeOverlay = new GameObject("FadeOverlay").AddComponent<FadeOverlay>();
        fadeOverlay.transform.SetParent(fadeCanvas.transform, false);
        MightyGlobalData globalData = Scene<MightyGlobalData>("MightyGlobalData",
            "m_defaultProfileData", Resources.Load<GameObject>("GlobalData/DefaultPlayerProfile"),
            "m_experiencePerLevelCsv", Resources.Load<TextAsset>("Data/Gear/ExperiencePerLevel"),
            "m_gearVariables", Resources.Load<TextAsset>("Data/Gear/GearVariables"),
            "m_gearStats", Resources.Load<TextAsset>("Data/Gear/GearStats"),
            "m_enemyStats", Resources.Load<TextAsset>("Data/Gear/EnemyStats"),
            "m_gearUpgrades", Resources.Load<TextAsset>("Data/Gear/GearUpgrades"),
            "m_gearUpgradeCostsSC", Resources.Load<TextAsset>("Data/Gear/GearUpgradeCostsSC"),
            "m_gearRankUpRecipes", Resources.Load<TextAsset>("Data/Gear/GearRankUpRecipes"),
            "m_gearConversionToFuse", Resources.Load<TextAsset>("Data/Gear/GearFusePointsConversion"),
            "m_gearFuseRequirements", Resources.Load<TextAsset>("Data/Gear/GearFuseRequirements"),
            "m_DailyQuestList", Resources.Load<DailyQuestsHolder>("GlobalData/DailyQuests"),
            "m_fadeOverlay", fadeOverlay,
            "m_fadeCanvas", fadeCanvas.GetComponent<Canvas>());
        Scene<MightyTutorialManager>("MightyTutorialManager");

        // ... and the MainProcess object (LoadScene and AndroidBackButton come with it) with its camera.
        Camera camera = new GameObject("MainProcessCamera").AddComponent<Camera>();
        MainProcess mainProcess = Scene<MainProcess>("MainProcess", "m_mainProcessCamera", camera);
        camera.transform.SetParent(mainProcess.transform, false);

        // A few seconds of game time, or until the game quits.
        for (int frame = 0; frame < 3 * 30 && !PlayerLoop.QuitRequested; frame++)
        {
            PlayerLoop.Step();
        }

        Scene active = SceneManager.GetActiveScene();
        UnityEngine.Debug.Log(string.Format("{0:F2} s: active scene {1} '{2}', main-process camera {3}, normal flow {4}",
            Time.time, active.buildIndex, active.name, camera.gameObject.activeInHierarchy ? "on" : "off", mainProcess.IsNormalFlow));
        UnityEngine.Debug.Log(string.Format("Profile: {0} soft currency, saved in {1}; script exceptions: {2}; quit: {3}",
            globalData.PlayerProfile.Resources.SoftCurrency, Application.persistentDataPath, PlayerLoop.ExceptionCount, PlayerLoop.QuitRequested));
        return active.buildIndex == (int)ScenesIndex.Login && PlayerLoop.ExceptionCount == 0 ? 0 : 1;
    }

    // Adds a component to an inactive object, sets its serialized fields, then wakes it, as a scene load does.
    private static T Scene<T>(string name, params object[] fields) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2)
        {
            component.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .SetValue(component, fields[i + 1]);
        }
        go.SetActive(true);
        return component;
    }
}
