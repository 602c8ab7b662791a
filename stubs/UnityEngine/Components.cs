// Stand-in for Unity's built-in components and assets (Unity engine). Physics.RaycastAll hits
// sphere colliders by world position; an AudioSource plays a clip for its length;
// an Animation plays for its length; art and sound are blank placeholders; WWW reads file:// paths;
// SceneManager.LoadScene hands the scene name to the host at the end of the frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Built-in components keep only the state the game reads. Raycasts test sphere colliders
    /// alone. Playing audio or an animation records an end time, which isPlaying compares with
    /// Time.time.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public sealed class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        public Transform transform { get { return collider.transform; } }
    }

    public static class Physics
    {
        /// <summary>Every enabled sphere collider of an active object that the ray enters; as in
        /// Unity, a collider holding the origin is not hit.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
        {
            Vector3 d = direction / direction.magnitude;
            var hits = new List<RaycastHit>();
            foreach (var go in GameObject.s_all.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.m_components)
                {
                    if (!(c is SphereCollider sc) || !sc.enabled || sc.m_destroyed) continue;
                    Vector3 center = sc.transform.position, scale = sc.transform.lossyScale;
                    // Unlike Unity, which scales the radius by the largest of all three scale
                    // axes, this stub uses the larger of x and y, so z scale has no effect.
                    float r = sc.radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
                    Vector3 oc = center - origin;
                    float along = oc.x * d.x + oc.y * d.y + oc.z * d.z;
                    float across = (oc - d * along).sqrMagnitude;
                    if (oc.sqrMagnitude > r * r && along > 0 && across <= r * r) hits.Add(new RaycastHit { collider = sc });
                }
            }
            return hits.ToArray();
        }
    }

    public sealed class Rigidbody : Component
    {
        public float drag;

        /// <summary>
        /// AddForce and AddTorque do nothing in this stub, while in Unity they push the body.
        /// </summary>
        public void AddForce(Vector3 force) { }

        public void AddTorque(float x, float y, float z) { }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class GUITexture : Behaviour { }

    public sealed class Animation : Behaviour
    {
        /// <summary>Seconds a play lasts.</summary>
        public float length = 0.5f;
        float m_end = -1f;

        public bool isPlaying { get { return Time.time < m_end; } }

        public bool Play()
        {
            m_end = Time.time + length;
            return true;
        }

        public void Stop() { m_end = -1f; }
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 1f;

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var go in GameObject.s_all)
                {
                    if (go.m_destroyed || !go.activeInHierarchy) continue;
                    var cam = go.GetComponent<Camera>();
                    if (cam == null || !cam.enabled) continue;
                    if (go.tag == "MainCamera") return cam;
                    // Unlike Unity, which gives null when no enabled camera is tagged MainCamera,
                    // this stub falls back to the first enabled camera it finds.
                    if (first == null) first = cam;
                }
                return first;
            }
        }

        /// <summary>An orthographic camera at the origin: the screen's height spans twice the
        /// orthographic size.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float s = 2f * orthographicSize / Screen.height;
            return new Vector3((position.x - Screen.width / 2f) * s, (position.y - Screen.height / 2f) * s, position.z);
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; } = 1f;

        /// <summary>A silent clip; a WAV file's header gives its length.</summary>
        internal static AudioClip FromFile(string file)
        {
            var clip = new AudioClip { name = Path.GetFileNameWithoutExtension(file) };
            byte[] b = File.ReadAllBytes(file);
            if (b.Length >= 44 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF")
            {
                int rate = BitConverter.ToInt32(b, 28);
                if (rate > 0) clip.length = (float)BitConverter.ToInt32(b, 40) / rate;
            }
            return clip;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float reverbZoneMix = 1f;
        float m_end = -1f;

        public bool isPlaying { get { return m_end >= 0 && (loop || Time.time < m_end); } }

        public void Play()
        {
            m_end = clip == null ? -1f : Time.time + clip.length;
        }

        /// <summary>
        /// PlayOneShot does nothing in this stub, while Unity plays the clip.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) { }

        public void Stop() { m_end = -1f; }
    }

    public class Texture : Object
    {
        internal int m_width, m_height;

        public virtual int width { get { return m_width; } }

        public virtual int height { get { return m_height; } }
    }

    public sealed class Texture2D : Texture
    {
        byte[] m_data;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width;
            m_height = height;
        }

        /// <summary>Keeps the image; a PNG's header gives the size.</summary>
        public bool LoadImage(byte[] data)
        {
            m_data = data;
            if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                m_width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                m_height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
            return true;
        }

        public byte[] EncodeToPNG() { return m_data ?? new byte[0]; }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public string text { get { return new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF'); } }
    }

    /// <summary>Reads file:// paths at once; other addresses answer with an error.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly byte[] m_bytes;
        readonly string m_url;

        /// <summary>
        /// Unlike Unity, which downloads in the background, this stub reads the file in the
        /// constructor, so the result or error is ready at once.
        /// </summary>
        public WWW(string url)
        {
            m_url = url;
            string path = url.StartsWith("file://") ? url.Substring(7) : url.Contains("://") ? null : url;
            try
            {
                if (path == null) error = "Cannot connect to destination host";
                else m_bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public bool isDone { get { return true; } }

        public string error { get; private set; }

        public override bool keepWaiting { get { return false; } }

        public string text { get { return m_bytes == null ? "" : new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF'); } }

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(8, 8, TextureFormat.RGBA32, false);
                if (m_bytes != null) tex.LoadImage(m_bytes);
                return tex;
            }
        }

        public AudioClip GetAudioClip()
        {
            // Unlike Unity, which decodes the downloaded audio, this stub ignores the bytes, and
            // the clip keeps the default length of one second.
            return new AudioClip { name = Path.GetFileNameWithoutExtension(m_url) };
        }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

        public void Dispose() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static string s_pending;

        /// <summary>Host: builds a scene by name once the old one is gone.</summary>
        public static Action<string> sceneLoader;

        public static void LoadScene(string sceneName)
        {
            s_pending = sceneName;
        }

        internal static void LoadPending()
        {
            if (s_pending == null) return;
            string name = s_pending;
            s_pending = null;
            Engine.DestroyScene();
            Debug.Log("LoadScene: " + name);
            if (sceneLoader != null) sceneLoader(name);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> m_calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_calls.Add(call); }

        public void RemoveAllListeners() { m_calls.Clear(); }

        /// <summary>Calls the listeners; as in Unity, one whose target is a destroyed object is skipped.</summary>
        public void Invoke()
        {
            foreach (var call in m_calls.ToArray())
            {
                if (!(call.Target is Object target) || target != null) call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>The game imports this namespace but uses nothing from it.</summary>
    internal static class NamespaceMarker { }
}
