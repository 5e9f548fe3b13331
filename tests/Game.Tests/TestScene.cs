using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;

// The engine stand-in's state is static: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Does the scene's part for a test: a fresh engine with its own persistent-data folder.
    /// </summary>
    public static class TestScene
    {
        public static string Reset()
        {
            string dataPath = Path.Combine(Path.GetTempPath(), "welrolor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, dataPath);
            PlayerLoop.Reset();
            // Static state of the game that outlives a scene: the log handler and the online flags.
            Rendavio.LogHandler.UnregisterLogHandler();
            WelroLor.OnlineMainProcess.Instance.IsOnline = false;
            WelroLor.OnlineMainProcess.Instance.IsFullyInitialized = false;
            // Online requests of an earlier test are not delivered into this one.
            Type asyncManager = typeof(Rendavio.Online.Guild.GuildService).Assembly.GetType("Rendavio.Online.AsyncManager");
            object manager = asyncManager.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            ((IDictionary)asyncManager.GetField("m_tasks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager)).Clear();
            return dataPath;
        }

        /// <summary>
        /// A GameObject in the active scene, with components added in order (Awake runs at once).
        /// </summary>
        public static GameObject Create(string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }
    }
}
