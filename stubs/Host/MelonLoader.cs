// Stand-in for MelonLoader, the host's mod loader (not rebuilt): loads melons by their MelonInfo,
// logs to the console, raises scene loads, keeps preferences in memory.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MelonLoader
{
    public class MelonInfoAttribute : Attribute
    {
        public readonly Type Type;
        public readonly string Name, Author;

        public MelonInfoAttribute(Type type, string name, string version, string author) => (Type, Name, Author) = (type, name, author);
    }

    public abstract class MelonMod
    {
        private static readonly List<MelonMod> Loaded = new();
        private MelonInfoAttribute _info;

        public readonly MelonLogger.Instance LoggerInstance = new();

        public virtual void OnInitializeMelon()
        {
        }

        public static MelonMod Load(Assembly assembly)
        {
            MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            MelonMod melon = (MelonMod)Activator.CreateInstance(info.Type);
            melon._info = info;
            Loaded.Add(melon);
            return melon;
        }

        public static MelonMod FindMelon(string name, string author) => Loaded.Find(m => m._info.Name == name && m._info.Author == author);
    }

    public static class MelonLogger
    {
        public static void Msg(string text) => Console.WriteLine(text);

        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);

        public class Instance
        {
            public void Msg(string text) => MelonLogger.Msg(text);
        }
    }

    public class MelonEvent<T1, T2>
    {
        private Action<T1, T2> _handlers;

        public void Subscribe(Action<T1, T2> handler) => _handlers += handler;

        public void Invoke(T1 arg1, T2 arg2) => _handlers?.Invoke(arg1, arg2);
    }

    public static class MelonEvents
    {
        public static readonly MelonEvent<int, string> OnSceneWasLoaded = new();
    }

    public static class MelonPreferences
    {
        public static MelonPreferences_Category CreateCategory(string identifier) => new();
    }

    public class MelonPreferences_Category
    {
        /// <summary>
        /// Entries live only in memory in this stub and always start at the given value, and the
        /// description is ignored; MelonLoader saves entries to its preferences file and loads a
        /// saved value back.
        /// </summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T value, string description) => new() { Value = value };
    }

    public class MelonPreferences_Entry<T>
    {
        public T Value;
    }
}
