// Stand-in for BepInEx 6 (IL2CPP): the plugin attribute and metadata, the
// log sources and a chainloader that loads the plugin classes of an assembly,
// as BepInEx does inside the game.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and version are dropped in this stub. BepInEx keeps them as Name and Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) => GUID = guid;

        public string GUID { get; }
    }

    public static class MetadataHelper
    {
        public static BepInPlugin GetMetadata(object plugin) => plugin.GetType().GetCustomAttribute<BepInPlugin>();
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; init; }

        public object Instance { get; init; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{SourceName}] {data}");
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public abstract void Load();
    }

    public class IL2CPPChainloader
    {
        public IL2CPPChainloader() => Instance = this;

        public static IL2CPPChainloader Instance { get; private set; }

        // Every plugin loaded, by GUID.
        public Dictionary<string, PluginInfo> Plugins { get; } = new();

        // Creates each plugin class of the assembly, records it and loads it.
        public void LoadPlugins(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                if (metadata == null || type.IsAbstract || !type.IsSubclassOf(typeof(BasePlugin)))
                {
                    continue;
                }

                var plugin = (BasePlugin)Activator.CreateInstance(type);
                Plugins[metadata.GUID] = new PluginInfo { Metadata = metadata, Instance = plugin };
                plugin.Load();
            }
        }
    }
}
