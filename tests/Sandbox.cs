using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace Tests
{
    /// <summary>
    /// Runs a test body in a fresh load of the game, the stand-ins and the host, so every static starts anew as in a
    /// new run of the program. The body must be a lambda; the values it captures are copied into the fresh load.
    /// </summary>
    public static class Sandbox
    {
        static readonly string[] isolated = { "Game", "Stubs", "Host", "Tests" };

        public static void Run(Action body, string dataPath = null)
        {
            dataPath ??= NewDataPath();
            var context = new Context();
            try
            {
                Assembly tests = context.LoadFromAssemblyName(typeof(Sandbox).Assembly.GetName());
                Type engine = context.LoadFromAssemblyName(new AssemblyName("Stubs")).GetType("UnityEngine.EngineLoop");
                engine.GetProperty("DataPath").SetValue(null, dataPath);
                MethodBase method = tests.ManifestModule.ResolveMethod(body.Method.MetadataToken);
                object target = null;
                if (!method.IsStatic)
                {
                    Type closure = tests.ManifestModule.ResolveType(body.Method.DeclaringType.MetadataToken);
                    FieldInfo singleton = closure.GetField("<>9", BindingFlags.Static | BindingFlags.Public);
                    target = singleton != null ? singleton.GetValue(null) : Activator.CreateInstance(closure);
                    foreach (FieldInfo field in body.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    {
                        closure.GetField(field.Name).SetValue(target, field.GetValue(body.Target));
                    }
                }
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            finally
            {
                context.Unload();
            }
        }

        /// <summary>A new empty data folder (the game's persistentDataPath and PlayerPrefs).</summary>
        public static string NewDataPath()
        {
            string path = Path.Combine(Path.GetTempPath(), "golf-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        sealed class Context : AssemblyLoadContext
        {
            public Context() : base(isCollectible: true)
            {
            }

            protected override Assembly Load(AssemblyName name) =>
                Array.IndexOf(isolated, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }
    }
}
