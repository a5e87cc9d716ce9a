// Stand-in for the Godot 3.5 engine: Godot.Collections.Array and Dictionary, on .NET's own lists and dictionaries.
using System.Collections.Generic;

namespace Godot.Collections
{
    public class Array : List<object>
    {
        public Array() { }
        public Array(params object[] items) : base(items) { }
        public Array(IEnumerable<object> items) : base(items) { }

        public Array Duplicate(bool deep = false) => new Array((IEnumerable<object>)this);

        /// <summary>Shuffles in place with the engine's random numbers, so a seed repeats it.</summary>
        public void Shuffle()
        {
            for (int i = Count - 1; i > 0; i--)
            {
                int j = (int)(GD.Randi() % (uint)(i + 1));
                (this[i], this[j]) = (this[j], this[i]);
            }
        }
    }

    public class Array<T> : List<T>
    {
        public Array() { }
        public Array(IEnumerable<T> items) : base(items) { }

        public Array<T> Duplicate(bool deep = false) => new Array<T>(this);
    }

    public class Dictionary : System.Collections.Generic.Dictionary<object, object>
    {
        public bool Contains(object key) => ContainsKey(key);
    }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
    {
        public bool Contains(TKey key) => ContainsKey(key);
    }
}
