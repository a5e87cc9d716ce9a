// Stand-in for the Godot 3.5 engine: AudioStreamPlayer. Nothing is heard: a sound plays for its stream's
// length, then "finished" is emitted; each sound started is printed.
using System;

namespace Godot
{
    public partial class AudioStreamPlayer : Node
    {
        private float position;
        private AudioStream stream;

        /// <summary>A new stream stops the one playing, as in Godot.</summary>
        public AudioStream Stream
        {
            get => stream;
            set
            {
                Playing = false;
                stream = value;
            }
        }

        public float VolumeDb { get; set; }

        public bool Playing { get; private set; }

        public void Play(float fromPosition = 0f)
        {
            if (Stream == null)
            {
                return;
            }
            Console.WriteLine("[sound] " + Stream.ResourcePath);
            position = fromPosition;
            Playing = true;
        }

        public void Stop()
        {
            Playing = false;
        }

        internal override void Advance(float delta)
        {
            if (!Playing)
            {
                return;
            }
            position += delta;
            if (position >= Stream.GetLength())
            {
                Playing = false;
                EmitSignal("finished");
            }
        }
    }
}
