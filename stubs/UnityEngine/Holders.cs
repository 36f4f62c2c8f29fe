// Stand-in for the Unity engine: shaders, textures, materials, renderers, animators, audio, particles.
// They only keep the values the scripts give them; nothing is drawn or played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public Shader(string name)
        {
            this.name = name;
        }

        public static Shader Find(string name)
        {
            // Any name gives a new Shader, unlike Unity, which returns null when no shader has
            // that name.
            return new Shader(name);
        }
    }

    public class Texture2D : Object
    {
        private readonly int w;
        private readonly int h;

        public Texture2D(int width, int height)
        {
            w = width;
            h = height;
        }

        public int width
        {
            get { return w; }
        }

        public int height
        {
            get { return h; }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Shader shader { get; set; }

        public Texture2D mainTexture { get; set; }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public Color GetColor(string name)
        {
            Color value;
            return colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }
    }

    public class Renderer : Component
    {
        private bool isEnabled = true;
        private Material[] mats = new Material[0];
        // Reading material or materials gives this renderer its own copies the first time, so a
        // change made through it does not reach other renderers; a clone shares until it reads.
        [System.NonSerialized]
        private bool ownMaterials;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public Material material
        {
            get
            {
                if (mats.Length == 0)
                {
                    mats = new Material[] { new Material(Shader.Find("Standard")) };
                }
                return materials[0];
            }
            set
            {
                if (mats.Length == 0)
                {
                    mats = new Material[1];
                }
                mats[0] = value;
            }
        }

        public Material[] materials
        {
            get
            {
                if (!ownMaterials)
                {
                    for (int i = 0; i < mats.Length; i++)
                    {
                        mats[i] = (object)mats[i] == null ? new Material(Shader.Find("Standard")) : new Material(mats[i]);
                    }
                    ownMaterials = true;
                }
                return (Material[])mats.Clone();
            }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
    }

    public class Animator : Behaviour
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private HashSet<string> triggers = new HashSet<string>();
        private float playSpeed = 1f;

        // Called on a fresh clone so it does not share its parameters with the original.
        internal void Unshare()
        {
            floats = new Dictionary<string, float>(floats);
            triggers = new HashSet<string>(triggers);
        }

        public float speed
        {
            get { return playSpeed; }
            set { playSpeed = value; }
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetTrigger(string name)
        {
            // The trigger stays set for good, since nothing here consumes it. In Unity a trigger
            // resets once a transition uses it.
            triggers.Add(name);
        }
    }

    public class AudioClip : Object
    {
        private float seconds;

        public float length
        {
            get { return seconds; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.seconds = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private float startTime;

        public AudioClip clip { get; set; }

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }

        public bool isPlaying
        {
            get
            {
                if (!playing || Object.IsNull(clip))
                {
                    return false;
                }
                return Time.time - startTime < clip.length;
            }
        }
    }

    public class ParticleSystem : Component
    {
        private bool playing;

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        /// <summary>
        /// This stays true until Stop is called. Unity's isPlaying turns false once a non-looping
        /// system has finished.
        /// </summary>
        public bool isPlaying
        {
            get { return playing; }
        }
    }
}
