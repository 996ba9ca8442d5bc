// Stand-in for the Unity engine: only the members that Cyrivan.Bili calls, for running it outside a game.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string Executable => Process.GetCurrentProcess().MainModule.FileName;

        /// <summary>File name of the running executable, as a player's executable carries its product's name.</summary>
        public static string productName => Path.GetFileName(Executable);

        /// <summary>"&lt;program's folder&gt;/&lt;productName&gt;_Data", as a player lays it out.</summary>
        public static string dataPath => Path.Combine(Path.GetDirectoryName(Executable), productName + "_Data");
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
