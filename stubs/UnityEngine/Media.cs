// Plain stand-in for the Unity engine, written from the calls that the game's scripts make; not Unity's code.
// Sprites, sound, particles and the UI: state only, nothing is drawn or heard.

namespace UnityEngine
{
    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public Sprite sprite;
        public int sortingOrder;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float pitch = 1f;
        public float volume = 1f;
        public float minDistance = 1f;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
    }

    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;
        // How many particles it has emitted.
        public int particleCount { get; private set; }
        public void Emit(int count) { particleCount += count; }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component { public string text = ""; }

    public class InputField : Component
    {
        string current = "";

        // Like Unity, a new text is sent to the On Value Changed listeners.
        public string text
        {
            get { return current; }
            set { if (current == value) return; current = value; onValueChanged.Invoke(value); }
        }

        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

        public class OnChangeEvent
        {
            System.Action<string> listeners;
            public void AddListener(System.Action<string> call) { listeners += call; }
            internal void Invoke(string text) { listeners?.Invoke(text); }
        }
    }

    public class Slider : Component { public float value; }

    public class Image : Component { public Color color = Color.white; }
}
