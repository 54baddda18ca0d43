// Stand-in for Unity (not Unity): textures keep their pixels; cameras, lights, meshes and materials
// hold their values so the game's preview building runs (nothing is rendered).
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>
    /// Each texture keeps a Color array with the bottom row first, and LoadImage decodes through
    /// StbImageSharp and flips the rows into that array. Material and Mesh override CloneObject to
    /// copy their property dictionary and arrays. Mesh works out its bounds from its vertices each
    /// time they are read, and its normals from the triangles when RecalculateNormals is called.
    /// </summary>
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum LightType { Spot, Directional, Point }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Pixels are stored bottom row first, as in Unity.</summary>
    public class Texture2D : Texture
    {
        private static Texture2D s_white;
        private Color[] _pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// textureFormat and mipChain are ignored here, so every texture keeps one Color per pixel
        /// and no mip levels; Unity allocates storage in the given format, with a mip chain when
        /// one is asked for.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_white == null)
                {
                    s_white = new Texture2D(4, 4);
                    s_white.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
                }

                return s_white;
            }
        }

        /// <summary>
        /// Coordinates out of range are always clamped to the edge here, whatever wrapMode says;
        /// Unity repeats them when wrapMode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y)
            => _pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                _pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors) => Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));

        /// <summary>There is no GPU copy to upload to; the pixels are already in place.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        /// <summary>Decodes PNG or JPEG bytes and takes the image's size, as Unity's LoadImage does.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }

            width = image.Width;
            height = image.Height;
            _pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    _pixels[y * width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            }

            return true;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// depth and format are ignored in this stub, while Unity uses them for the depth buffer
        /// and the colour format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public int antiAliasing { get; set; } = 1;

        public bool Create() => true;
    }

    /// <summary>Rendering is not rebuilt: Render leaves the target texture blank.</summary>
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public bool allowHDR { get; set; }

        public void Render()
        {
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public int cullingMask { get; set; } = -1;
    }

    public class Shader : Object
    {
        /// <summary>Any named shader is taken to exist; it only carries its name here.</summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Keeps the properties set on it; a property exists once it has a value.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            foreach (KeyValuePair<string, object> p in source._properties)
                _properties[p.Key] = p.Value;
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public bool HasProperty(string name) => _properties.ContainsKey(name);

        public void SetFloat(string name, float value) => _properties[name] = value;

        public void SetColor(string name, Color value) => _properties[name] = value;

        public Color GetColor(string name) => _properties.TryGetValue(name, out object v) && v is Color c ? c : Color.black;

        /// <summary>No shader keyword is ever on in the stand-in, so there is nothing to turn off.</summary>
        public void DisableKeyword(string keyword)
        {
        }

        protected override Object CloneObject() => new Material(this);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();

        /// <summary>
        /// Triangles are stored as given, with no check here; Unity rejects indices that point past
        /// the vertex array.
        /// </summary>
        public int[] triangles { get; set; } = Array.Empty<int>();

        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();

        public Bounds bounds => vertices.Length == 0 ? default : new Bounds
        {
            min = new Vector3(vertices.Min(v => v.x), vertices.Min(v => v.y), vertices.Min(v => v.z)),
            max = new Vector3(vertices.Max(v => v.x), vertices.Max(v => v.y), vertices.Max(v => v.z)),
        };

        /// <summary>Each vertex gets the normalized sum of the face normals around it.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
                Vector3 face = Vector3.Cross(b - a, c - a);
                sums[triangles[i]] += face;
                sums[triangles[i + 1]] += face;
                sums[triangles[i + 2]] += face;
            }

            normals = sums.Select(n => n.normalized).ToArray();
        }

        /// <summary>Tangents only serve rendering, which the stand-in does not do.</summary>
        public void RecalculateTangents()
        {
        }

        /// <summary>Bounds are worked out from the vertices whenever they are read.</summary>
        public void RecalculateBounds()
        {
        }

        protected override Object CloneObject()
        {
            var copy = (Mesh)base.CloneObject();
            copy.vertices = (Vector3[])vertices.Clone();
            copy.triangles = (int[])triangles.Clone();
            copy.normals = (Vector3[])normals.Clone();
            return copy;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public struct Bounds
    {
        public Vector3 min { get; set; }

        public Vector3 max { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
    }
}
