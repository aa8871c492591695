// Engine stand-in (not the real engine): renderers, materials, meshes, text, sound and
// particles as blank placeholders that keep what is set on them; sound and particle time runs
// with the frames.
namespace UnityEngine
{
    public class Shader : Object { }
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Mesh : Object { }

    public class TextAsset : Object
    {
        public string text { get; set; }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public Shader shader;

        public Material() { }

        public Material(Material _Source)
        {
            name = _Source.name;
            color = _Source.color;
            mainTexture = _Source.mainTexture;
            mainTextureScale = _Source.mainTextureScale;
            shader = _Source.shader;
        }
    }

    /// <summary>Draws nothing; reading material gives the renderer its own copy of the shared one.</summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial = new Material();
        [System.NonSerialized] private bool m_Own;

        public Material material
        {
            get
            {
                if (!m_Own)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    m_Own = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                m_Own = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip lasts 60 seconds unless this is set, unlike Unity, where a clip's length
        /// comes from its audio data and cannot be set.
        /// </summary>
        public float length = 60;
    }

    /// <summary>Plays nothing; its time runs with the frames while it plays, until the clip ends.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool mute;
        private bool m_Playing;
        private float m_Start;
        private float m_Time;

        private float Elapsed { get { return m_Playing ? (Time.time - m_Start) * pitch : m_Time; } }

        public bool isPlaying
        {
            get { return m_Playing && (clip == null || Elapsed < clip.length); }
        }

        public float time
        {
            get
            {
                float t = Elapsed;
                if (clip != null) t = System.Math.Min(t, clip.length);
                return t;
            }
            set
            {
                m_Time = value;
                m_Start = Time.time - value / (pitch == 0 ? 1 : pitch);
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_Start = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0;
        }
    }

    /// <summary>Shows nothing; keeps its play state, and lives for its duration and lifetime.</summary>
    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;
        public float startLifetime = 1;
        /// <summary>
        /// Duration is fixed at one second, unlike Unity, where it is set on the main module.
        /// </summary>
        private const float duration = 1;
        private bool m_Playing;
        private float m_Start = -1000;

        public bool isPlaying { get { return m_Playing; } }
        /// <summary>
        /// A system paused by Simulate reads as stopped here, unlike Unity, where Simulate leaves
        /// it paused and isStopped false.
        /// </summary>
        public bool isStopped { get { return !m_Playing; } }

        public bool IsAlive()
        {
            return m_Playing && Time.time - m_Start < duration + startLifetime;
        }

        public void Play() { Play(true); }

        public void Play(bool _WithChildren)
        {
            m_Playing = true;
            m_Start = Time.time;
            ForChildren(_WithChildren, p => p.Play(true));
        }

        public void Stop() { Stop(true); }

        public void Stop(bool _WithChildren)
        {
            m_Playing = false;
            ForChildren(_WithChildren, p => p.Stop(true));
        }

        public void Simulate(float _Time) { Simulate(_Time, true, true); }
        public void Simulate(float _Time, bool _WithChildren) { Simulate(_Time, _WithChildren, true); }

        public void Simulate(float _Time, bool _WithChildren, bool _Restart)
        {
            m_Playing = false;
            if (_Restart) m_Start = Time.time - _Time;
            ForChildren(_WithChildren, p => p.Simulate(_Time, true, _Restart));
        }

        /// <summary>
        /// The count is ignored and the system turns to playing, unlike Unity, where Emit spawns
        /// particles without starting playback.
        /// </summary>
        public void Emit(int _Count)
        {
            m_Playing = true;
            m_Start = Time.time;
        }

        private void ForChildren(bool _WithChildren, System.Action<ParticleSystem> _Do)
        {
            if (!_WithChildren) return;
            foreach (Transform child in transform)
            {
                ParticleSystem p = child.GetComponent<ParticleSystem>();
                if (p != null) _Do(p);
            }
        }
    }
}
