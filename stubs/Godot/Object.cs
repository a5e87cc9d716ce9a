// Stand-in for the Godot 3.5 engine: Godot.Object with signals, calls and properties by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExportAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Delegate)]
    public class SignalAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ToolAttribute : Attribute { }

    public enum Error { Ok = 0, Failed = 1, Unavailable = 2, FileNotFound = 7, FileCantOpen = 12, InvalidData = 30, InvalidParameter = 31 }

    public partial class Object : IDisposable
    {
        private class Connection
        {
            public Object Target;
            public string Method;
            public Collections.Array Binds;
        }

        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
        private readonly Dictionary<string, List<Connection>> connections = new Dictionary<string, List<Connection>>();
        internal bool freed;

        /// <summary>
        /// The flags are ignored here, so a one-shot or deferred connection acts as a plain one,
        /// and no check is made that the signal exists, whereas Godot refuses a connection to a
        /// signal the object does not have.
        /// </summary>
        public Error Connect(string signal, Object target, string method, Collections.Array binds = null, uint flags = 0)
        {
            if (!connections.TryGetValue(signal, out var list))
            {
                connections[signal] = list = new List<Connection>();
            }
            if (IsConnected(signal, target, method))
            {
                GD.Print("Signal '" + signal + "' is already connected to '" + method + "'.");
                return Error.InvalidParameter;
            }
            list.Add(new Connection { Target = target, Method = method, Binds = binds });
            return Error.Ok;
        }

        /// <summary>
        /// Disconnecting a connection that does not exist is silently ignored here, while Godot
        /// reports an error.
        /// </summary>
        public void Disconnect(string signal, Object target, string method)
        {
            if (connections.TryGetValue(signal, out var list))
            {
                list.RemoveAll(c => c.Target == target && c.Method == method);
            }
        }

        public bool IsConnected(string signal, Object target, string method)
        {
            return connections.TryGetValue(signal, out var list) && list.Any(c => c.Target == target && c.Method == method);
        }

        public void EmitSignal(string signal, params object[] args)
        {
            if (!connections.TryGetValue(signal, out var list))
            {
                return;
            }
            foreach (var connection in list.ToList())
            {
                if (connection.Target.freed || !list.Contains(connection))
                {
                    continue;
                }
                var all = (args ?? new object[0]).Concat(connection.Binds ?? new Collections.Array()).ToArray();
                connection.Target.Call(connection.Method, all);
            }
        }

        /// <summary>Calls a method by its name, private ones of base classes too, converting numbers to the parameter types.</summary>
        public object Call(string method, params object[] args)
        {
            args = args ?? new object[0];
            var candidates = new List<MethodInfo>();
            for (var t = GetType(); t != null; t = t.BaseType)
            {
                candidates.AddRange(t.GetMethods(Members | BindingFlags.DeclaredOnly).Where(m => m.Name == method));
            }
            foreach (var m in candidates)
            {
                var parameters = m.GetParameters();
                if (parameters.Length == 1 && parameters[0].IsDefined(typeof(ParamArrayAttribute)))
                {
                    return m.Invoke(this, new object[] { args });
                }
                if (args.Length > parameters.Length || args.Length < parameters.Count(p => !p.IsOptional))
                {
                    continue;
                }
                var converted = new object[parameters.Length];
                bool fits = true;
                for (int i = 0; i < parameters.Length && fits; i++)
                {
                    if (i >= args.Length)
                    {
                        converted[i] = parameters[i].DefaultValue;
                        continue;
                    }
                    fits = TryConvert(args[i], parameters[i].ParameterType, out converted[i]);
                }
                if (fits)
                {
                    try
                    {
                        return m.Invoke(this, converted);
                    }
                    catch (TargetInvocationException e)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
            throw new MissingMethodException(GetType().Name, method);
        }

        public void CallDeferred(string method, params object[] args)
        {
            SceneTree.Current.Defer(() => { if (!freed) Call(method, args); });
        }

        /// <summary>Sets a member by its name; an engine property may be named in snake_case.</summary>
        public void Set(string property, object value)
        {
            var (field, prop) = FindMember(property);
            if (field != null && TryConvert(value, field.FieldType, out var f))
            {
                field.SetValue(this, f);
            }
            else if (prop != null && TryConvert(value, prop.PropertyType, out var p))
            {
                prop.SetValue(this, p);
            }
        }

        public object Get(string property)
        {
            var (field, prop) = FindMember(property);
            return field != null ? field.GetValue(this) : prop?.GetValue(this);
        }

        private (FieldInfo, PropertyInfo) FindMember(string name)
        {
            string pascal = string.Concat(name.Split('_').Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w.Substring(1)));
            foreach (string n in new[] { name, pascal })
            {
                for (var t = GetType(); t != null; t = t.BaseType)
                {
                    var field = t.GetField(n, Members | BindingFlags.DeclaredOnly);
                    var prop = t.GetProperty(n, Members | BindingFlags.DeclaredOnly);
                    if (field != null || prop != null)
                    {
                        return (field, prop);
                    }
                }
            }
            return (null, null);
        }

        private static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null)
            {
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }
            if (value is IConvertible && (type.IsPrimitive || type.IsEnum))
            {
                try
                {
                    result = type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        public SignalAwaiter ToSignal(Object source, string signal)
        {
            return new SignalAwaiter(source, signal);
        }

        public void Notification(int what)
        {
            _Notification(what);
        }

        public virtual void _Notification(int what) { }

        public virtual void Free()
        {
            // Free only marks the object here, unlike Godot, which destroys it at once; the object
            // stays readable and callable, and only code that checks the mark, such as
            // IsInstanceValid, treats it as gone.
            freed = true;
        }

        public static bool IsInstanceValid(Object instance)
        {
            return instance != null && !instance.freed;
        }

        /// <summary>
        /// Dispose does nothing here, unlike Godot's, which releases the object's native handle.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Awaits one emission of a signal; the awaiting code resumes with the signal's arguments.</summary>
    public class SignalAwaiter : Object, INotifyCompletion
    {
        private Action continuation;
        private object[] result;

        public SignalAwaiter(Object source, string signal)
        {
            source.Connect(signal, this, nameof(OnSignal), null, 0);
            this.source = source;
            this.signal = signal;
        }

        private readonly Object source;
        private readonly string signal;

        public bool IsCompleted => result != null;

        public SignalAwaiter GetAwaiter() => this;

        public object[] GetResult() => result;

        public void OnCompleted(Action continuation) => this.continuation = continuation;

        private void OnSignal(params object[] args)
        {
            source.Disconnect(signal, this, nameof(OnSignal));
            result = args;
            continuation?.Invoke();
        }
    }
}
