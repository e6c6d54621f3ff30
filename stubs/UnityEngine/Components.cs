// Part of the stand-in for the UnityEngine engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Rendering, lighting, physics, audio, animation and particle components: they hold the values
    // set on them and draw, simulate or play nothing.

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderingPath renderingPath { get; set; }
        public bool useOcclusionCulling { get; set; } = true;

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.FindObjects(typeof(Camera)))
                    if (o is Camera c && c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        /// <summary>
        /// The vertical view is fixed at 60 degrees and rect is ignored, where Unity uses
        /// fieldOfView and the viewport rect: a 600 pixel tall screen gives 300 / tan 30° ≈ 519.6
        /// pixels, so a point 1 right and 10 ahead lands about 52 pixels right of center.
        /// </summary>
        static float Focal => (float)(0.5 * Screen.height / System.Math.Tan(System.Math.PI / 6));

        // Perspective camera with a 60 degree vertical view over the whole screen.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            float f = Focal;
            if (p.z == 0f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            return new Vector3(Screen.width * 0.5f + p.x * f / p.z, Screen.height * 0.5f + p.y * f / p.z, p.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float f = Focal;
            var local = new Vector3(position.x - Screen.width * 0.5f, position.y - Screen.height * 0.5f, f);
            return new Ray(transform.position, transform.TransformDirection(local));
        }
    }

    public class Light : Behaviour
    {
        public int cullingMask { get; set; } = -1;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
    }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];

        public bool enabled { get; set; } = true;
        public bool castShadows { get; set; }
        public bool receiveShadows { get; set; }
        /// <summary>
        /// Unity asks whether any camera sees the renderer; here it stays true off screen while the
        /// renderer is enabled and its object active.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Bounds bounds => new Bounds { center = transform.position };

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { m_materials = value == null ? new Material[0] : new[] { value }; }
        }

        public Material[] sharedMaterials { get { return (Material[])m_materials.Clone(); } set { m_materials = (Material[])(value ?? new Material[0]).Clone(); } }

        // The renderer's own copy of its first material (made on first use).
        public Material material
        {
            // Unlike Unity, which returns a new copy of the shared material, this returns the
            // shared one itself, so edits reach sharedMaterial; only with no material does it make
            // one without a shader.
            get
            {
                if (m_materials.Length == 0) m_materials = new[] { new Material((Shader)null) };
                return m_materials[0];
            }
            set { sharedMaterial = value; }
        }

        /// <summary>
        /// Unity's materials getter copies each material; here only the array is new and it holds
        /// the shared materials.
        /// </summary>
        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Mesh sharedMesh { get; set; }
        public Bounds localBounds { get; set; }
        public bool updateWhenOffscreen { get; set; }
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> m_positions = new List<Vector3>();
        internal Color m_startColor, m_endColor;
        internal float m_startWidth, m_endWidth;

        public void SetVertexCount(int count)
        {
            while (m_positions.Count < count) m_positions.Add(Vector3.zero);
            if (m_positions.Count > count) m_positions.RemoveRange(count, m_positions.Count - count);
        }

        public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
        public void SetColors(Color start, Color end) { m_startColor = start; m_endColor = end; }
        public void SetWidth(float start, float end) { m_startWidth = start; m_endWidth = end; }
    }

    // A collider's shape is taken as a box in its object's space (see Physics).
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // The box's center and half size in the object's space; false when the collider has no shape.
        internal virtual bool LocalBox(out Vector3 center, out Vector3 half)
        {
            center = half = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool LocalBox(out Vector3 c, out Vector3 half)
        {
            c = center;
            half = size * 0.5f;
            return true;
        }
    }

    // Upright capsule: its bounding box.
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override bool LocalBox(out Vector3 c, out Vector3 half)
        {
            c = center;
            half = new Vector3(radius, Mathf.Max(height * 0.5f, radius), radius);
            return true;
        }
    }

    // The bounds of its mesh.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override bool LocalBox(out Vector3 c, out Vector3 half)
        {
            c = sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero;
            half = sharedMesh != null ? sharedMesh.bounds.extents : Vector3.zero;
            return sharedMesh != null;
        }
    }

    // An upright capsule (its bounding box) moved by the asked motion: solid colliders in the way stop
    // it, one axis at a time (up or down first, so it slides along what it meets), and its scripts hear
    // OnControllerColliderHit for each; stopped going down, it is grounded.
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public bool isGrounded { get; private set; }

        internal override bool LocalBox(out Vector3 c, out Vector3 half)
        {
            c = center;
            half = new Vector3(radius, Mathf.Max(height * 0.5f, radius), radius);
            return true;
        }

        /// <summary>
        /// slopeLimit and stepOffset are never read, and unlike Unity's Move this returns no
        /// CollisionFlags.
        /// </summary>
        public void Move(Vector3 motion)
        {
            var hits = new List<Collider>();
            bool grounded = false;
            foreach (int axis in new[] { 1, 0, 2 })
            {
                float d = axis == 0 ? motion.x : axis == 1 ? motion.y : motion.z;
                if (d == 0f) continue;
                Collider hit = Physics.Sweep(this, axis, ref d);
                Vector3 step = axis == 0 ? new Vector3(d, 0f, 0f) : axis == 1 ? new Vector3(0f, d, 0f) : new Vector3(0f, 0f, d);
                transform.position = transform.position + step;
                if (hit == null) continue;
                if (!hits.Contains(hit)) hits.Add(hit);
                if (axis == 1 && motion.y < 0f) grounded = true;
            }
            isGrounded = grounded;
            foreach (Collider hit in hits)
                gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { collider = hit }, SendMessageOptions.DontRequireReceiver);
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    // Plays nothing: a started clip counts as playing until Stop.
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }

    public class AnimationClip : Object
    {
        public float length { get; internal set; }
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        internal AnimationClip m_clip;
        public float length => m_clip != null ? m_clip.length : 0f;
        public float time { get; set; }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
        public float speed { get; set; } = 1f;
        internal string name;
    }

    // Holds clips by name and which one is playing; no pose is computed.
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_states = new List<AnimationState>();
        string m_playing;

        public bool playAutomatically { get; set; } = true;
        public AnimationCullingType cullingType { get; set; }
        public bool isPlaying => m_playing != null;

        public AnimationState this[string name] => m_states.Find(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            m_states.RemoveAll(s => s.name == newName);
            m_states.Add(new AnimationState { m_clip = clip, name = newName });
        }

        public AnimationClip GetClip(string name) => this[name]?.m_clip;
        public bool IsPlaying(string name) => m_playing == name;

        /// <summary>
        /// Unity plays the default clip; this picks the first clip added and, unlike Play(string),
        /// leaves its time as it was.
        /// </summary>
        public bool Play()
        {
            if (m_states.Count == 0) return false;
            m_playing = m_states[0].name;
            return true;
        }

        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null) return false;
            s.time = 0f;
            m_playing = animation;
            return true;
        }

        /// <summary>
        /// Nothing fades: this just plays; CrossFadeQueued starts its clip only when none plays and
        /// otherwise drops it rather than queue it, and Blend does nothing.
        /// </summary>
        public void CrossFade(string animation) => Play(animation);
        public void CrossFadeQueued(string animation) { if (m_playing == null) Play(animation); }
        public void Blend(string animation) { }
        public void Stop() => m_playing = null;

        public void Rewind()
        {
            foreach (AnimationState s in m_states) s.time = 0f;
        }

        public IEnumerator GetEnumerator() => m_states.ToArray().GetEnumerator();
    }

    public class ParticleSystem : Component
    {
        public float duration { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float startSpeed { get; set; } = 5f;

        public void Simulate(float t) { }
        public void Stop() { }
    }

    // A picture drawn over the screen at a pixel rectangle.
    public class GUITexture : Behaviour
    {
        public Rect pixelInset { get; set; }
    }

    // A text line drawn over the screen; the text is held.
    public class GUIText : Behaviour
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
        public Material material { get; set; } = new Material((Shader)null);
    }
}
