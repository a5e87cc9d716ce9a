// Stand-in for the Godot 3.5 engine: Engine, with the singletons that the host (the example or a test)
// registers, as device plugins are on a phone.
using System.Collections.Generic;

namespace Godot
{
    public static class Engine
    {
        private static readonly Dictionary<string, Object> singletons = new Dictionary<string, Object>();

        public static bool EditorHint { get; set; }

        public static void RegisterSingleton(string name, Object instance)
        {
            singletons[name] = instance;
        }

        public static bool HasSingleton(string name) => singletons.ContainsKey(name);

        public static Object GetSingleton(string name) => singletons.TryGetValue(name, out var instance) ? instance : null;
    }
}
