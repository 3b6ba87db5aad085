// Stand-in for Unity's renderers, sprites, materials, particle systems and cameras: they hold what
// they are given and draw nothing.
namespace UnityEngine
{
    public class Sprite : Object
    {
        /// <summary>Size in world units.</summary>
        public Vector2 size = Vector2.one;

        public Bounds bounds => new Bounds(Vector3.zero, size);
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }

        public Material(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material _sharedMaterial;
        [System.NonSerialized] Material _material;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => _sharedMaterial;
            set { _sharedMaterial = value; _material = null; }
        }

        /// <summary>This renderer's own instance of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (_material == null && _sharedMaterial != null) _material = new Material(_sharedMaterial) { name = _sharedMaterial.name + " (Instance)" };
                return _material;
            }
            set { _sharedMaterial = value; _material = null; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite _sprite;
        [SerializeField] Color _color = Color.white;
        [SerializeField] bool _flipX, _flipY;

        public Sprite sprite { get => _sprite; set => _sprite = value; }
        public Color color { get => _color; set => _color = value; }
        public bool flipX { get => _flipX; set => _flipX = value; }
        public bool flipY { get => _flipY; set => _flipY = value; }

        public Bounds bounds
        {
            get
            {
                Vector2 size = _sprite == null ? Vector2.zero : _sprite.size;
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(size.x * Mathf.Abs(s.x), size.y * Mathf.Abs(s.y), 0f));
            }
        }
    }

    /// <summary>Only instantiated by the game (gibs, chunks); it emits nothing.</summary>
    public class ParticleSystem : Component
    {
        /// <summary>
        /// Does nothing in this stub, so no particle is ever emitted; Unity's Play starts the
        /// system emitting and Stop halts it.
        /// </summary>
        public void Play() { }
        public void Stop() { }
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;

        /// <summary>The enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in StandIn.Engine.AllObjects())
                {
                    if (!go.activeInHierarchy || !go.CompareTag("MainCamera")) continue;
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        /// <summary>Screen pixels, (0,0) bottom left, to world units for an orthographic camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            // Treats the camera as orthographic even when orthographic is false and ignores its
            // rotation; Unity projects through the camera's full transform and uses perspective
            // when orthographic is false.
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            Vector3 p = transform.position;
            return new Vector3(p.x + (screen.x - Screen.width / 2f) * unitsPerPixel,
                p.y + (screen.y - Screen.height / 2f) * unitsPerPixel, screen.z + p.z);
        }
    }
}
