// Stand-in for UnityEngine's rendering types: renderers, materials and property blocks, render textures, sorting layers, cameras, the animator (all hold what is set, nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs.Engine;

namespace UnityEngine
{
    /// <summary>Material properties are held by name; `color` is "_Color" (white until set).</summary>
    public class Material : Object
    {
        /// <summary>
        /// Renderers, materials, cameras and the animator only keep the values assigned to them.
        /// The sorting layer list goes back to its single "Default" entry on EngineLoop.OnReset,
        /// once anything has read it.
        /// </summary>
        [SerializeField] private Shader _shader;
        [SerializeField] private Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        [SerializeField] private Dictionary<int, float> _floats = new Dictionary<int, float>();
        [SerializeField] private Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
        [SerializeField] private Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        [SerializeField] private List<string> _keywords = new List<string>();
        [SerializeField] private int _renderQueue = -1;

        private static readonly int ColorId = Shader.PropertyToID("_Color");

        internal Material() { }

        public Material(Shader shader)
        {
            _shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Color color
        {
            get { return _colors.TryGetValue(ColorId, out Color c) ? c : Color.white; }
            set { _colors[ColorId] = value; }
        }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { _colors[nameID] = value; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            _shader = mat._shader;
            _colors = new Dictionary<int, Color>(mat._colors);
            _floats = new Dictionary<int, float>(mat._floats);
            _vectors = new Dictionary<int, Vector4>(mat._vectors);
            _textures = new Dictionary<int, Texture>(mat._textures);
            _keywords = new List<string>(mat._keywords);
            _renderQueue = mat._renderQueue;
        }
    }

    /// <summary>Per-renderer property overrides, held by name.</summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _values.Clear();
            if (other == null) return;
            foreach (var pair in other._values) _values[pair.Key] = pair.Value;
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { _values[nameID] = value; }
    }

    /// <summary>
    /// A renderer holds its materials, sorting and property block. `material` gives this renderer's
    /// own copy of the first material, as Unity does (a blank one when none was assigned).
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] private Material[] _materials = new Material[1];
        [SerializeField] private int _sortingLayerID;
        [SerializeField] private int _sortingOrder;
        [SerializeField] private MaterialPropertyBlock _propertyBlock;

        private Material _instance;

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set
            {
                if (_materials.Length == 0) _materials = new Material[1];
                _materials[0] = value;
            }
        }

        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (_instance != null && ReferenceEquals(shared, _instance)) return _instance;
                _instance = shared != null ? new Material(shared) { name = shared.name + " (Instance)" } : new Material((Shader)null) { name = "Default-Material (Instance)" };
                sharedMaterial = _instance;
                return _instance;
            }
            set
            {
                sharedMaterial = value;
                _instance = value;
            }
        }

        public int sortingLayerID { get { return _sortingLayerID; } set { _sortingLayerID = value; } }
        public string sortingLayerName { get { return SortingLayer.IDToName(_sortingLayerID); } set { _sortingLayerID = SortingLayer.IdForName(value); } }
        public int sortingOrder { get { return _sortingOrder; } set { _sortingOrder = value; } }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            properties.CopyFrom(_propertyBlock);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                _propertyBlock = null;
                return;
            }
            _propertyBlock = new MaterialPropertyBlock();
            _propertyBlock.CopyFrom(properties);
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private Color _color = Color.white;

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
        public Color color { get { return _color; } set { _color = value; } }
    }

    /// <summary>A line of positions; Unity's new line has two, (0,0,0) and (0,0,1).</summary>
    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] _positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        [SerializeField] private bool _useWorldSpace = true;

        public int positionCount
        {
            get { return _positions.Length; }
            set { Array.Resize(ref _positions, Math.Max(0, value)); }
        }

        public bool useWorldSpace { get { return _useWorldSpace; } set { _useWorldSpace = value; } }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return _positions[index];
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            _positions[index] = position;
        }

        public int GetPositions(Vector3[] positions)
        {
            if (positions == null) throw new ArgumentNullException(nameof(positions));
            int count = Math.Min(positions.Length, _positions.Length);
            Array.Copy(_positions, positions, count);
            return count;
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) throw new ArgumentNullException(nameof(positions));
            Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class ParticleSystemRenderer : Renderer { }

    public class RenderTexture : Texture
    {
        [SerializeField] private int _depth;
        private bool _created;

        internal RenderTexture() { }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            _depth = depth;
        }

        /// <summary>
        /// This only clears a flag here. Unity's Release also frees the texture's GPU memory.
        /// </summary>
        public void Release() { _created = false; }
    }

    /// <summary>
    /// The project's sorting layers. "Default" (id 0) always exists; a layer named through a
    /// renderer's sortingLayerName is added after the known ones (the project's list is not here).
    /// </summary>
    public struct SortingLayer
    {
        private static readonly List<(int id, string name)> Layers = new List<(int, string)> { (0, "Default") };
        private static int _nextId = 1;
        private static bool _hooked;

        private readonly int m_Id;

        private SortingLayer(int id) { m_Id = id; }

        public string name { get { return IDToName(m_Id); } }

        private static List<(int id, string name)> Registry
        {
            get
            {
                if (!_hooked)
                {
                    _hooked = true;
                    EngineLoop.OnReset += () =>
                    {
                        Layers.Clear();
                        Layers.Add((0, "Default"));
                        _nextId = 1;
                    };
                }
                return Layers;
            }
        }

        public static SortingLayer[] layers { get { return Registry.Select(l => new SortingLayer(l.id)).ToArray(); } }

        internal static int IdForName(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            foreach (var l in Registry)
            {
                if (l.name == name) return l.id;
            }
            int newId = _nextId++;
            Registry.Add((newId, name));
            return newId;
        }

        public static string IDToName(int id)
        {
            foreach (var l in Registry)
            {
                if (l.id == id) return l.name;
            }
            return "<unknown layer>";
        }

        public static int GetLayerValueFromID(int id)
        {
            int index = Registry.FindIndex(l => l.id == id);
            return index < 0 ? 0 : index;
        }
    }

    /// <summary>
    /// A camera maps screen pixels to world points: orthographic (the default here) by
    /// orthographicSize, perspective by fieldOfView, about the camera's position and rotation.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        [SerializeField] private bool _orthographic = true;
        [SerializeField] private float _orthographicSize = 5f;
        [SerializeField] private float _fieldOfView = 60f;
        [SerializeField] private float _nearClipPlane = 0.3f;
        [SerializeField] private RenderTexture _targetTexture;
        [SerializeField] private Rect _rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera[] cameras = allCameras;
                // Unity gives null when no enabled camera carries the MainCamera tag. This stub
                // falls back to the first enabled camera instead.
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        public static Camera[] allCameras
        {
            get { return EngineLoop.FindObjects(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled).ToArray(); }
        }

        public bool orthographic { get { return _orthographic; } set { _orthographic = value; } }
        public float orthographicSize { get { return _orthographicSize; } set { _orthographicSize = value; } }
        public float nearClipPlane { get { return _nearClipPlane; } set { _nearClipPlane = value; } }

        public int pixelWidth { get { return Math.Max(1, (int)((_targetTexture != null ? _targetTexture.width : Screen.width) * _rect.width)); } }
        public int pixelHeight { get { return Math.Max(1, (int)((_targetTexture != null ? _targetTexture.height : Screen.height) * _rect.height)); } }

        /// <summary>World units per pixel at the given distance in front of the camera.</summary>
        private float UnitsPerPixel(float distance)
        {
            float halfHeight = _orthographic ? _orthographicSize : Math.Abs(distance) * (float)Math.Tan(_fieldOfView * Mathf.Deg2Rad * 0.5f);
            return 2f * halfHeight / pixelHeight;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float upp = UnitsPerPixel(position.z);
            var local = new Vector3((position.x - pixelWidth * 0.5f) * upp, (position.y - pixelHeight * 0.5f) * upp, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float upp = UnitsPerPixel(local.z);
            if (upp == 0f) return new Vector3(pixelWidth * 0.5f, pixelHeight * 0.5f, local.z);
            return new Vector3(local.x / upp + pixelWidth * 0.5f, local.y / upp + pixelHeight * 0.5f, local.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, _nearClipPlane));
            Vector3 direction = _orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
    }

    /// <summary>An animator without a state machine: triggers are held.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();

        /// <summary>Stand-in only: the triggers set so far, in order (a trigger is never consumed here).</summary>
        public readonly List<string> TriggersSet = new List<string>();

        /// <summary>
        /// Unity uses its own fixed hash. Here it is string.GetHashCode, so ids differ from Unity's
        /// and, where string hashing is randomized per process, from one run to the next.
        /// </summary>
        public static int StringToHash(string name) { return (name ?? "").GetHashCode(); }

        public void SetTrigger(string name)
        {
            TriggersSet.Add(name);
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id) { _bools[id] = true; }

        /// <summary>
        /// This is empty in this stub, so nothing is evaluated. Unity's Animator.Update advances
        /// the animator's state machine by the given time.
        /// </summary>
        public void Update(float deltaTime) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
