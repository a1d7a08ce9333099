// Stand-in for Unity's engine API: Camera (orthographic screen/world conversion), Renderer,
// SpriteRenderer, MeshFilter, MeshRenderer, Collider, BoxCollider. Nothing is drawn or
// collided: they keep their values.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        /// <summary>The first enabled camera of an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Object o in UnityHost.FindLive(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.gameObject.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        private float PixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

        /// <summary>Orthographic view along z centred on the camera: world units to pixels.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float k = PixelsPerUnit;
            return new Vector3((position.x - cam.x) * k + Screen.width / 2f, (position.y - cam.y) * k + Screen.height / 2f, position.z - cam.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float k = PixelsPerUnit;
            return new Vector3((position.x - Screen.width / 2f) / k + cam.x, (position.y - Screen.height / 2f) / k + cam.y, position.z + cam.z);
        }
    }

    public class Renderer : Component
    {
        private Material _material;

        /// <summary>The renderer's own material (made on first use).</summary>
        public Material material
        {
            get
            {
                if (_material == null) _material = new Material((Shader)null);
                return _material;
            }
            set { _material = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public class MeshFilter : Component
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }
}
