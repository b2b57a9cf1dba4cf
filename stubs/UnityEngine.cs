// Stand-in for the Unity engine, which can't run here: only the members that GuildPack, its example
// and the game's stand-in call. A GameObject runs its components' Awake and OnDestroy as Unity does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";

        /// <summary>
        /// Destroy here only calls OnDestroy on each component at once and accepts nothing but a
        /// GameObject. Unity destroys the object at the end of the frame and also accepts a single
        /// component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            foreach (MonoBehaviour component in ((GameObject)obj).Components) Call(component, "OnDestroy");
        }

        internal static void Call(MonoBehaviour component, string message) =>
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
    }

    public class GameObject : Object
    {
        internal readonly List<MonoBehaviour> Components = new();
        private readonly List<MonoBehaviour> _notAwake = new();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour => (T)AddComponent(typeof(T));

        public MonoBehaviour AddComponent(Type componentType)
        {
            MonoBehaviour component = (MonoBehaviour)Activator.CreateInstance(componentType)!;
            component.gameObject = this;
            Components.Add(component);
            if (_active) Call(component, "Awake");
            else _notAwake.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : MonoBehaviour => Components.OfType<T>().FirstOrDefault()!;

        public void SetActive(bool value)
        {
            _active = value;
            if (!value) return;
            MonoBehaviour[] waking = _notAwake.ToArray();
            _notAwake.Clear();
            foreach (MonoBehaviour component in waking) Call(component, "Awake");
        }
    }

    // The placeholder bundle is text: a line a prefab, its name and then the names of its components.
    public class AssetBundle
    {
        private readonly Dictionary<string, string[]> _prefabs = new();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new();
            using StreamReader reader = new(stream);
            while (reader.ReadLine() is { } line)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0) bundle._prefabs[words[0]] = words[1..];
            }
            return bundle;
        }

        public T? LoadAsset<T>(string name) where T : Object
        {
            if (!_prefabs.TryGetValue(name, out string[]? components)) return null;
            GameObject prefab = new(name);
            prefab.SetActive(false);
            foreach (string component in components) prefab.AddComponent(Type.GetType(component, true)!);
            return prefab as T;
        }
    }
}
