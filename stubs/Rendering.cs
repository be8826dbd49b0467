// Stand-in of the Unity engine: renderers, sprites, textures, materials, Animator, Gizmos and Camera.
// They only hold values: nothing is drawn.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private static Texture2D white;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>The engine's shared small white texture (4×4).</summary>
        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4) { name = "UnityWhite" };
    }

    public class Material : Object
    {
        public Material(Material source)
        {
            color = source.color;
            name = source.name;
        }

        public Color color { get; set; } = Color.white;
    }

    public class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>The pivot in pixels from the rect's lower left corner.</summary>
        public Vector2 pivot { get; private set; }

        /// <summary>The sprite's box in its own space, in world units, around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        /// <summary>Makes a sprite of the given part of a texture; the pivot is given relative to the rect (0 to 1).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (pixelsPerUnit <= 0f) pixelsPerUnit = 100f;
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pixelsPerUnit = pixelsPerUnit,
                pivot = Vector2.Scale(pivot, rect.size),
                name = string.Empty,
            };
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public Material sharedMaterial { get; set; }

        public Material material
        {
            get => sharedMaterial;
            set => sharedMaterial = value;
        }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class SpriteRenderer : Renderer
    {
        private Sprite m_Sprite;
        private Vector2 m_Size;

        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                if (value != null && drawMode == SpriteDrawMode.Simple) m_Size = value.bounds.size;
            }
        }

        /// <summary>The drawn size in local units: the sprite's own size in Simple mode.</summary>
        public Vector2 size
        {
            get => drawMode == SpriteDrawMode.Simple && m_Sprite != null ? (Vector2)m_Sprite.bounds.size : m_Size;
            set => m_Size = value;
        }

        /// <summary>The world box of the sprite: its size times the object's scale, around the object's position.</summary>
        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = m_Sprite.bounds;
                Vector2 localSize = size;
                Vector3 scale = transform.lossyScale;
                Vector3 worldSize = new Vector3(Math.Abs(localSize.x * scale.x), Math.Abs(localSize.y * scale.y), 0f);
                Vector3 offset = drawMode == SpriteDrawMode.Simple ? Vector3.Scale(local.center, scale) : Vector3.zero;
                if (flipX) offset.x = -offset.x;
                if (flipY) offset.y = -offset.y;
                return new Bounds(transform.position + offset, worldSize);
            }
        }
    }

    public class Animator : Behaviour
    {
        public void SetBool(string name, bool value) { }
    }

    /// <summary>Editor drawing aids: no-ops here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        /// <summary>The first enabled camera of an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                {
                    if (camera != null && camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }
    }
}
