// Stand-in for Unity's renderers, meshes, materials and particles: plain state, nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material mat;
        bool owned;
        public bool enabled = true;
        public Material sharedMaterial { get => mat; set { mat = value; owned = false; } }
        public Material material
        {
            get
            {
                if (!owned)
                {
                    mat = mat == null ? new Material() : new Material(mat);
                    owned = true;
                }
                return mat;
            }
            set => sharedMaterial = value;
        }
        protected internal override void OnCloned(Component original) => owned = false;
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
        public Vector2 size = new Vector2(1, 1);
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public float widthMultiplier = 1, startWidth = 1;
        public bool loop;
        public int numCapVertices;
        public Color startColor = Color.white, endColor = Color.white;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material()
        {
        }
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public void Clear()
        {
            verts = new Vector3[0];
            triangles = new int[0];
        }
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) => this.text = text;
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            public float duration;
        }
        public MainModule main = new MainModule { duration = 1 };
        /// <summary>
        /// Starts false and changes only through Play and Stop, while in Unity a system plays from
        /// the start when playOnAwake is set, which is the default.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear()
        {
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }
}
