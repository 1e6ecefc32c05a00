// Stand-in of the Unity engine (not the game's code): renderers, meshes, materials, sprites,
// textures, 2D lights and gizmos kept as plain state (nothing is drawn); the orthographic camera
// with its real conversions, the screen size, and Rigidbody2D integrated in the fixed step.
using System;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Rendering types hold their values without drawing. The camera maps points through an
    /// orthographic projection sized by Screen. Rigidbody2D moves its transform when Integrar is
    /// called.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public enum LightType { Parametric, Freeform, Sprite, Point, Global }
        public LightType lightType { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float pointLightInnerRadius { get; set; }
        public float pointLightOuterRadius { get; set; } = 1f;
    }
}

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// The new size applies at once, whereas Unity applies it at the end of the current frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public class Shader
    {
        public string name { get; private set; }
        /// <summary>
        /// Any name yields a shader here, whereas Unity returns null for one it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Object
    {
        readonly Color[] _pixeles;
        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode { get; set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            _pixeles = new Color[width * height];
        }
        public void SetPixels(Color[] colors) => Array.Copy(colors, _pixeles, Math.Min(colors.Length, _pixeles.Length));
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds => new Bounds(
            new Vector3((0.5f * rect.width - pivot.x) / pixelsPerUnit, (0.5f * rect.height - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        /// <summary>El pivote llega normalizado (0..1), como en Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; private set; }
        public void Clear() { vertices = new Vector3[0]; colors = new Color[0]; triangles = new int[0]; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        /// <summary>
        /// MeshRenderer keeps this zero-size box at the position, unlike Unity, which uses the
        /// mesh's bounds.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds b = sprite.bounds;
                return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale));
            }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>La primera cámara activa con la etiqueta "MainCamera".</summary>
        public static Camera main => Motor.Buscar<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        Vector3 Semiejes => new Vector3(orthographicSize * aspect, orthographicSize, 1f);

        /// <summary>
        /// The projection stays orthographic even when orthographic is false, whereas Unity
        /// switches to perspective.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 d = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(d.x / (2f * Semiejes.x) + 0.5f, d.y / (2f * Semiejes.y) + 0.5f, d.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 d = new Vector3((v.x - 0.5f) * 2f * Semiejes.x, (v.y - 0.5f) * 2f * Semiejes.y, v.z);
            return transform.position + transform.rotation * d;
        }
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
    }

    public enum ForceMode2D { Force, Impulse }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
    }

    /// <summary>Cuerpo 2D integrado en el paso fijo (fuerzas, impulsos, par, gravedad); sin colisiones.</summary>
    public class Rigidbody2D : Component
    {
        Vector2 _fuerza;
        float _par;
        public bool simulated { get; set; } = true;
        public float gravityScale { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public Vector2 linearVelocity { get; set; }
        public float angularVelocity { get; set; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }

        /// <summary>
        /// Bodies never sleep here, so waking one does nothing.
        /// </summary>
        public void WakeUp() { }
        /// <summary>
        /// With no mass property, forces and impulses act as on a mass of 1, whereas Unity divides
        /// them by the body's mass.
        /// </summary>
        public void AddForce(Vector2 fuerza, ForceMode2D modo = ForceMode2D.Force)
        {
            if (modo == ForceMode2D.Impulse) linearVelocity += fuerza;
            else _fuerza += fuerza;
        }
        public void AddTorque(float par, ForceMode2D modo = ForceMode2D.Force)
        {
            // Masa 1 e inercia de un disco unidad; la velocidad angular va en grados/s.
            if (modo == ForceMode2D.Impulse) angularVelocity += par / 0.5f * Mathf.Rad2Deg;
            else _par += par;
        }

        internal void Integrar(float dt)
        {
            if (!simulated) { _fuerza = Vector2.zero; _par = 0f; return; }
            linearVelocity += (Physics2D.gravity * gravityScale + _fuerza) * dt;
            linearVelocity *= 1f / (1f + linearDamping * dt);
            angularVelocity += _par / 0.5f * Mathf.Rad2Deg * dt;
            angularVelocity *= 1f / (1f + angularDamping * dt);
            position += linearVelocity * dt;
            transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z + angularVelocity * dt);
            _fuerza = Vector2.zero; _par = 0f;
        }
    }
}
