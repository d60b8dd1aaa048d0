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
        [SerializeField] private Shader _shader;
        [SerializeField] private Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        [SerializeField] private Dictionary<int, float> _floats = new Dictionary<int, float>();
        [SerializeField] private Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
        [SerializeField] private Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        [SerializeField] private List<string> _keywords = new List<string>();
        [SerializeField] private int _renderQueue = -1;

        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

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

        public Shader shader { get { return _shader; } set { _shader = value; } }
        public int renderQueue { get { return _renderQueue; } set { _renderQueue = value; } }
        public string[] shaderKeywords { get { return _keywords.ToArray(); } set { _keywords = new List<string>(value ?? new string[0]); } }

        public Color color
        {
            get { return _colors.TryGetValue(ColorId, out Color c) ? c : Color.white; }
            set { _colors[ColorId] = value; }
        }

        public Texture mainTexture { get { return GetTexture(MainTexId); } set { SetTexture(MainTexId, value); } }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }

        public bool HasProperty(int nameID)
        {
            return _colors.ContainsKey(nameID) || _floats.ContainsKey(nameID) || _vectors.ContainsKey(nameID) || _textures.ContainsKey(nameID) || nameID == ColorId;
        }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { _colors[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return nameID == ColorId ? color : _colors.TryGetValue(nameID, out Color c) ? c : Color.clear; }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { _floats[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return _floats.TryGetValue(nameID, out float f) ? f : 0f; }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetInteger(string name, int value) { SetFloat(name, value); }
        public int GetInteger(string name) { return (int)GetFloat(name); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { _vectors[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return _vectors.TryGetValue(nameID, out Vector4 v) ? v : Vector4.zero; }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { _textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return _textures.TryGetValue(nameID, out Texture t) ? t : null; }

        public void EnableKeyword(string keyword) { if (!_keywords.Contains(keyword)) _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }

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

        public bool isEmpty { get { return _values.Count == 0; } }

        public void Clear() { _values.Clear(); }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _values.Clear();
            if (other == null) return;
            foreach (var pair in other._values) _values[pair.Key] = pair.Value;
        }

        private T Get<T>(int id, T fallback) { return _values.TryGetValue(id, out object v) && v is T t ? t : fallback; }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { _values[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public bool HasFloat(string name) { return _values.TryGetValue(Shader.PropertyToID(name), out object v) && v is float; }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { _values[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get(nameID, Color.clear); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { _values[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { _values[nameID] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name), null); }
    }

    /// <summary>
    /// A renderer holds its materials, sorting and property block. `material` gives this renderer's
    /// own copy of the first material, as Unity does (a blank one when none was assigned).
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Material[] _materials = new Material[1];
        [SerializeField] private int _sortingLayerID;
        [SerializeField] private int _sortingOrder;
        [SerializeField] private MaterialPropertyBlock _propertyBlock;

        private Material _instance;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public bool isVisible { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }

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

        public Material[] sharedMaterials { get { return (Material[])_materials.Clone(); } set { _materials = (Material[])(value ?? new Material[0]).Clone(); } }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++)
                {
                    if (i == 0) { _ = material; continue; }
                    if (_materials[i] != null) _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
                }
                return (Material[])_materials.Clone();
            }
            set { sharedMaterials = value; _instance = _materials.Length > 0 ? _materials[0] : null; }
        }

        public int sortingLayerID { get { return _sortingLayerID; } set { _sortingLayerID = value; } }
        public string sortingLayerName { get { return SortingLayer.IDToName(_sortingLayerID); } set { _sortingLayerID = SortingLayer.IdForName(value); } }
        public int sortingOrder { get { return _sortingOrder; } set { _sortingOrder = value; } }

        public virtual Bounds bounds { get { return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero); } }

        public bool HasPropertyBlock() { return _propertyBlock != null && !_propertyBlock.isEmpty; }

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

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private bool _flipX;
        [SerializeField] private bool _flipY;
        [SerializeField] private SpriteDrawMode _drawMode;
        [SerializeField] private Vector2 _size = Vector2.one;

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
        public Color color { get { return _color; } set { _color = value; } }
        public bool flipX { get { return _flipX; } set { _flipX = value; } }
        public bool flipY { get { return _flipY; } set { _flipY = value; } }
        public SpriteDrawMode drawMode { get { return _drawMode; } set { _drawMode = value; } }
        public Vector2 size { get { return _size; } set { _size = value; } }

        public override Bounds bounds
        {
            get
            {
                Vector3 position = transform != null ? transform.position : Vector3.zero;
                if (_sprite == null) return new Bounds(position, Vector3.zero);
                Bounds local = _sprite.bounds;
                Vector3 scale = transform != null ? transform.lossyScale : Vector3.one;
                return new Bounds(position + Vector3.Scale(local.center, scale), Vector3.Scale(local.size, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z))));
            }
        }
    }

    public enum LineAlignment { View = 0, TransformZ = 1 }

    /// <summary>A line of positions; Unity's new line has two, (0,0,0) and (0,0,1).</summary>
    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] _positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        [SerializeField] private bool _useWorldSpace = true;
        [SerializeField] private bool _loop;
        [SerializeField] private float _startWidth = 1f;
        [SerializeField] private float _endWidth = 1f;
        [SerializeField] private float _widthMultiplier = 1f;
        [SerializeField] private Color _startColor = Color.white;
        [SerializeField] private Color _endColor = Color.white;
        [SerializeField] private LineAlignment _alignment;

        public int positionCount
        {
            get { return _positions.Length; }
            set { Array.Resize(ref _positions, Math.Max(0, value)); }
        }

        public bool useWorldSpace { get { return _useWorldSpace; } set { _useWorldSpace = value; } }
        public bool loop { get { return _loop; } set { _loop = value; } }
        public float startWidth { get { return _startWidth; } set { _startWidth = value; } }
        public float endWidth { get { return _endWidth; } set { _endWidth = value; } }
        public float widthMultiplier { get { return _widthMultiplier; } set { _widthMultiplier = value; } }
        public Color startColor { get { return _startColor; } set { _startColor = value; } }
        public Color endColor { get { return _endColor; } set { _endColor = value; } }
        public LineAlignment alignment { get { return _alignment; } set { _alignment = value; } }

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

        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy._depth) { }

        public int depth { get { return _depth; } set { _depth = value; } }
        public static RenderTexture active { get; set; }

        public bool Create() { _created = true; return true; }
        public bool IsCreated() { return _created; }
        public void Release() { _created = false; }
        public void DiscardContents() { }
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

        public int id { get { return m_Id; } }
        public string name { get { return IDToName(m_Id); } }
        public int value { get { return GetLayerValueFromID(m_Id); } }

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

        /// <summary>Stand-in only: sets the project's sorting layers in order, back to front ("Default" is kept).</summary>
        public static void Define(params string[] names)
        {
            foreach (string n in names) IdForName(n);
        }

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

        public static int NameToID(string name)
        {
            foreach (var l in Registry)
            {
                if (l.name == name) return l.id;
            }
            return 0;
        }

        public static string IDToName(int id)
        {
            foreach (var l in Registry)
            {
                if (l.id == id) return l.name;
            }
            return "<unknown layer>";
        }

        public static bool IsValid(int id) { return Registry.Any(l => l.id == id); }

        public static int GetLayerValueFromID(int id)
        {
            int index = Registry.FindIndex(l => l.id == id);
            return index < 0 ? 0 : index;
        }

        public static int GetLayerValueFromName(string name) { return GetLayerValueFromID(NameToID(name)); }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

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
        [SerializeField] private float _farClipPlane = 1000f;
        [SerializeField] private float _depth;
        [SerializeField] private Color _backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] private CameraClearFlags _clearFlags = CameraClearFlags.Skybox;
        [SerializeField] private int _cullingMask = -1;
        [SerializeField] private RenderTexture _targetTexture;
        [SerializeField] private Rect _rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera[] cameras = allCameras;
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        public static Camera[] allCameras
        {
            get { return EngineLoop.FindObjects(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled).ToArray(); }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        public bool orthographic { get { return _orthographic; } set { _orthographic = value; } }
        public float orthographicSize { get { return _orthographicSize; } set { _orthographicSize = value; } }
        public float fieldOfView { get { return _fieldOfView; } set { _fieldOfView = value; } }
        public float nearClipPlane { get { return _nearClipPlane; } set { _nearClipPlane = value; } }
        public float farClipPlane { get { return _farClipPlane; } set { _farClipPlane = value; } }
        public float depth { get { return _depth; } set { _depth = value; } }
        public Color backgroundColor { get { return _backgroundColor; } set { _backgroundColor = value; } }
        public CameraClearFlags clearFlags { get { return _clearFlags; } set { _clearFlags = value; } }
        public int cullingMask { get { return _cullingMask; } set { _cullingMask = value; } }
        public RenderTexture targetTexture { get { return _targetTexture; } set { _targetTexture = value; } }
        public Rect rect { get { return _rect; } set { _rect = value; } }

        public int pixelWidth { get { return Math.Max(1, (int)((_targetTexture != null ? _targetTexture.width : Screen.width) * _rect.width)); } }
        public int pixelHeight { get { return Math.Max(1, (int)((_targetTexture != null ? _targetTexture.height : Screen.height) * _rect.height)); } }
        public Rect pixelRect { get { return new Rect(0f, 0f, pixelWidth, pixelHeight); } }
        public float aspect { get { return pixelWidth / (float)pixelHeight; } }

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

        public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z); }
        public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z); }
        public Vector3 ViewportToWorldPoint(Vector3 position) { return ScreenToWorldPoint(ViewportToScreenPoint(position)); }
        public Vector3 WorldToViewportPoint(Vector3 position) { return ScreenToViewportPoint(WorldToScreenPoint(position)); }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, _nearClipPlane));
            Vector3 direction = _orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        public Ray ViewportPointToRay(Vector3 pos) { return ScreenPointToRay(ViewportToScreenPoint(pos)); }

        public void Render() { }
    }

    public class RuntimeAnimatorController : Object { }

    /// <summary>An animator without a state machine: parameters and triggers are held, Play records the state.</summary>
    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController _runtimeAnimatorController;
        [SerializeField] private float _speed = 1f;
        [SerializeField] private bool _applyRootMotion;

        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();

        /// <summary>Stand-in only: the triggers set so far, in order (a trigger is never consumed here).</summary>
        public readonly List<string> TriggersSet = new List<string>();

        /// <summary>Stand-in only: the last state named in Play.</summary>
        public string CurrentStateName { get; private set; }

        public RuntimeAnimatorController runtimeAnimatorController { get { return _runtimeAnimatorController; } set { _runtimeAnimatorController = value; } }
        public float speed { get { return _speed; } set { _speed = value; } }
        public bool applyRootMotion { get { return _applyRootMotion; } set { _applyRootMotion = value; } }
        public bool isInitialized { get { return isActiveAndEnabled; } }

        public static int StringToHash(string name) { return (name ?? "").GetHashCode(); }

        public void SetTrigger(string name)
        {
            TriggersSet.Add(name);
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id) { _bools[id] = true; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { _bools[id] = false; }

        public void SetBool(string name, bool value) { _bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { _bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return _bools.TryGetValue(id, out bool v) && v; }

        public void SetFloat(string name, float value) { _floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { _floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return _floats.TryGetValue(id, out float v) ? v : 0f; }

        public void SetInteger(string name, int value) { _ints[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { _ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return _ints.TryGetValue(id, out int v) ? v : 0; }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { CurrentStateName = stateName; }
        public void Rebind() { _bools.Clear(); _floats.Clear(); _ints.Clear(); }
        public void Update(float deltaTime) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    /// <summary>Groups renderers for sorting; the sorting values are held.</summary>
    public sealed class SortingGroup : Behaviour
    {
        [SerializeField] private int _sortingLayerID;
        [SerializeField] private int _sortingOrder;

        public int sortingLayerID { get { return _sortingLayerID; } set { _sortingLayerID = value; } }
        public string sortingLayerName { get { return SortingLayer.IDToName(_sortingLayerID); } set { _sortingLayerID = SortingLayer.IdForName(value); } }
        public int sortingOrder { get { return _sortingOrder; } set { _sortingOrder = value; } }
    }
}
