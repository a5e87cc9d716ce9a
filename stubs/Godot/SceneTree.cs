// Stand-in for the Godot 3.5 engine: the main loop and scene tree. Time passes only when Step is called,
// so a test or the example plays the engine's part.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public partial class MainLoop : Object
    {
        public const int NotificationWmQuitRequest = 1006;
    }

    public partial class Viewport : Node
    {
    }

    public static class VisualServer
    {
        public static Object Singleton { get; } = new Object();
    }

    public class SceneTreeTimer : Object
    {
        public float TimeLeft { get; set; }
    }

    public partial class SceneTree : MainLoop
    {
        /// <summary>The tree last made; deferred calls and tweens go to it.</summary>
        public static SceneTree Current { get; private set; }

        private readonly List<Action> deferred = new List<Action>();
        private readonly List<SceneTreeTimer> timers = new List<SceneTreeTimer>();
        private readonly List<SceneTreeTween> tweens = new List<SceneTreeTween>();
        private readonly List<Node> deleteQueue = new List<Node>();
        private string nextScene;

        public SceneTree()
        {
            Current = this;
            Root = new Viewport { Name = "root" };
            Root.Enter(this);
        }

        public Viewport Root { get; }

        public Node CurrentScene { get; set; }

        public bool Quitting { get; private set; }

        /// <summary>The old scene leaves at the end of the step, and the new one enters under the root.</summary>
        public Error ChangeScene(string path)
        {
            Console.WriteLine("[scene] " + path);
            nextScene = path;
            return Error.Ok;
        }

        public SceneTreeTimer CreateTimer(float timeSec, bool oneShot = true)
        {
            var timer = new SceneTreeTimer { TimeLeft = timeSec };
            timers.Add(timer);
            return timer;
        }

        public void Quit()
        {
            Quitting = true;
        }

        public override void _Notification(int what)
        {
            if (what == NotificationWmQuitRequest)
            {
                Quit();
            }
        }

        internal void Defer(Action action) => deferred.Add(action);

        internal void AddTween(SceneTreeTween tween) => tweens.Add(tween);

        internal void QueueDelete(Node node)
        {
            if (!deleteQueue.Contains(node))
            {
                deleteQueue.Add(node);
            }
        }

        /// <summary>
        /// One frame: deferred calls, timers, tweens, audio players, animated sprites, _Process,
        /// frame_post_draw, queued frees, then a pending scene change.
        /// </summary>
        public void Step(float delta)
        {
            var calls = deferred.ToList();
            deferred.Clear();
            calls.ForEach(call => call());

            var nodes = Root.Subtree().ToList();
            foreach (var timer in nodes.OfType<Timer>()) timer.Advance(delta);
            foreach (var timer in timers.ToList())
            {
                timer.TimeLeft -= delta;
                if (timer.TimeLeft <= 0)
                {
                    timers.Remove(timer);
                    timer.EmitSignal("timeout");
                }
            }
            foreach (var tween in tweens.ToList())
            {
                if (!tween.Advance(delta))
                {
                    tweens.Remove(tween);
                }
            }
            foreach (var player in nodes.OfType<AudioStreamPlayer>()) player.Advance(delta);
            foreach (var sprite in nodes.OfType<AnimatedSprite>()) sprite.Advance(delta);
            foreach (var node in nodes.Where(n => n.IsInsideTree())) node._Process(delta);
            VisualServer.Singleton.EmitSignal("frame_post_draw");

            foreach (var node in deleteQueue.ToList())
            {
                node.Free();
            }
            deleteQueue.Clear();

            if (nextScene != null)
            {
                string path = nextScene;
                nextScene = null;
                CurrentScene?.Free();
                CurrentScene = GD.Load<PackedScene>(path).Instance();
                Root.AddChild(CurrentScene);
            }
        }

        /// <summary>Hands an event to every node's _Input, then to every node's _UnhandledInput, last node first as Godot does.</summary>
        public void Input(InputEvent inputEvent)
        {
            var nodes = Root.Subtree().Reverse().ToList();
            foreach (var node in nodes.Where(n => n.IsInsideTree())) node._Input(inputEvent);
            foreach (var node in nodes.Where(n => n.IsInsideTree())) node._UnhandledInput(inputEvent);
        }
    }
}
