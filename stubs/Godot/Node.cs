// Stand-in for the Godot 3.5 engine: Node, the scene tree's element. A node asked for by GetNode that no
// scene file made is made here, in place of the scene file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public partial class Node : Object
    {
        public const int NotificationWmGoBackRequest = 1007;
        public const int NotificationAppResumed = 1014;

        private readonly List<Node> children = new List<Node>();
        private Node parent;
        private SceneTree tree;
        private bool ready;
        private bool standIn;
        private string name;

        public string Name
        {
            get => name ?? GetType().Name;
            set => name = value;
        }

        public string Filename { get; set; } = "";

        public virtual void _EnterTree() { }
        public virtual void _Ready() { }
        public virtual void _ExitTree() { }
        public virtual void _Process(float delta) { }
        public virtual void _Input(InputEvent inputEvent) { }
        public virtual void _UnhandledInput(InputEvent inputEvent) { }

        /// <summary>Moves the node's own time on by delta; timers, tweens, players and animations do it.</summary>
        internal virtual void Advance(float delta) { }

        public SceneTree GetTree() => tree;

        public bool IsInsideTree() => tree != null;

        public Node GetParent() => parent;

        public T GetParent<T>() where T : class => parent as T;

        public void AddChild(Node node, bool legibleUniqueName = false)
        {
            if (node.parent != null)
            {
                // Godot prints an error and leaves the node where it is instead of throwing.
                throw new InvalidOperationException("Can't add child '" + node.Name + "', already has a parent.");
            }
            // Siblings may share a name here, and Find then picks the first of them; Godot renames
            // an added child whose name is already taken, and legibleUniqueName, which only picks
            // Godot's renaming style, is ignored.
            node.parent = this;
            children.Add(node);
            if (tree != null)
            {
                node.Enter(tree);
            }
        }

        public void RemoveChild(Node node)
        {
            if (children.Remove(node))
            {
                node.parent = null;
                if (tree != null)
                {
                    node.Exit();
                }
            }
        }

        public void MoveChild(Node child, int position)
        {
            children.Remove(child);
            children.Insert(Math.Min(position, children.Count), child);
        }

        public void Raise()
        {
            parent?.MoveChild(this, parent.children.Count);
        }

        public Collections.Array GetChildren() => new Collections.Array(children.Cast<object>());

        public int GetChildCount() => children.Count;

        public Node GetChild(int index) => children[index];

        public T GetChild<T>(int index) where T : class => children[index] as T;

        public bool HasNode(string path) => Find(path, null) != null;

        public Node GetNode(string path) => GetNode<Node>(path);

        /// <summary>
        /// Finds the node at the path; a missing one is made as a T (plain nodes for missing steps).
        /// A made step is replaced by T, children kept, when it is asked for as T later.
        /// </summary>
        public T GetNode<T>(string path) where T : class
        {
            // Godot's GetNode prints an error and gives null for a missing path instead of making
            // a node; HasNode passes no type to Find, so it never makes one.
            Node found = Find(path, typeof(T));
            if (found is T result)
            {
                return result;
            }
            throw new InvalidCastException("Node '" + path + "' is a " + found.GetType().Name + ", not a " + typeof(T).Name + ".");
        }

        private Node Find(string path, Type make)
        {
            Node node = this;
            if (path.StartsWith("/"))
            {
                node = tree?.Root;
                var parts = path.Substring(1).Split('/');
                if (node == null || parts[0] != "root")
                {
                    return null;
                }
                path = string.Join("/", parts.Skip(1));
            }
            var steps = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < steps.Length; i++)
            {
                string step = steps[i];
                Node next = step == ".." ? node.parent : step == "." ? node : node.children.FirstOrDefault(c => c.Name == step);
                bool last = i == steps.Length - 1;
                Type wanted = last ? make : typeof(Node);
                if (next == null && make == null)
                {
                    return null;
                }
                if (next == null || (last && next.standIn && !make.IsInstanceOfType(next) && next.GetType().IsAssignableFrom(make)))
                {
                    var made = (Node)Activator.CreateInstance(wanted);
                    made.standIn = true;
                    made.Name = step;
                    if (next != null)
                    {
                        node.ReplaceChild(next, made);
                    }
                    else
                    {
                        node.AddChild(made);
                    }
                    next = made;
                }
                node = next;
            }
            return node;
        }

        private void ReplaceChild(Node old, Node made)
        {
            int index = children.IndexOf(old);
            foreach (var child in old.children.ToList())
            {
                old.RemoveChild(child);
                made.AddChild(child);
            }
            RemoveChild(old);
            AddChild(made);
            MoveChild(made, index);
        }

        public void QueueFree()
        {
            if (tree != null)
            {
                tree.QueueDelete(this);
            }
            else
            {
                Free();
            }
        }

        public override void Free()
        {
            parent?.RemoveChild(this);
            foreach (var child in children.ToList())
            {
                child.Free();
            }
            base.Free();
        }

        public SceneTreeTween CreateTween()
        {
            var tween = new SceneTreeTween(this);
            SceneTree.Current.AddTween(tween);
            return tween;
        }

        internal void Enter(SceneTree sceneTree)
        {
            tree = sceneTree;
            _EnterTree();
            foreach (var child in children.ToList())
            {
                if (child.parent == this)
                {
                    child.Enter(sceneTree);
                }
            }
            if (!ready && tree != null)
            {
                ready = true;
                _Ready();
            }
        }

        internal void Exit()
        {
            // Children leave in child order here, while Godot takes the last child first; in both,
            // the children's _ExitTree runs before the parent's.
            foreach (var child in children.ToList())
            {
                child.Exit();
            }
            _ExitTree();
            tree = null;
        }

        /// <summary>This node and all below it, parents before children, in child order.</summary>
        internal IEnumerable<Node> Subtree()
        {
            yield return this;
            foreach (var child in children.ToList())
            {
                foreach (var node in child.Subtree())
                {
                    yield return node;
                }
            }
        }
    }
}
