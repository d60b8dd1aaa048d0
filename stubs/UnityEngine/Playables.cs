// Stand-in for UnityEngine.Playables and the Timeline package: a PlayableDirector plays its asset's clips for the asset's duration in loop time, calling each clip's behaviour, then raises stopped.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace UnityEngine
{
    /// <summary>Scene objects that exposed references resolve against (a PlayableDirector is one).</summary>
    public interface IExposedPropertyTable
    {
        Object GetReferenceValue(PropertyName id, out bool idValid);
    }

    /// <summary>A reference from an asset to a scene object, looked up by name in the resolver (defaultValue when not found).</summary>
    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        [SerializeField] public PropertyName exposedName;
        [SerializeField] public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                Object value = resolver.GetReferenceValue(exposedName, out bool idValid);
                if (idValid) return value as T;
            }
            return defaultValue as T;
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }
    public enum DirectorUpdateMode { GameTime = 1, Manual = 3 }

    public interface IPlayable { }

    public interface IPlayableAsset
    {
    }

    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    public struct FrameData
    {
        public ulong frameId { get; internal set; }
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
        public float effectiveSpeed { get; internal set; }
        public PlayState effectivePlayState { get; internal set; }
    }

    /// <summary>The node a playable stands for: its behaviour, time and graph.</summary>
    internal sealed class PlayableNode
    {
        public IPlayableBehaviour Behaviour;
        public PlayableGraph Graph;
        public double Time;
        public bool Destroyed;
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        internal readonly PlayableNode Node;

        internal Playable(PlayableNode node) { Node = node; }

        /// <summary>
        /// inputCount is ignored and no inputs are made, unlike Unity, which creates that many
        /// input ports.
        /// </summary>
        public static Playable Create(PlayableGraph graph, int inputCount = 0)
        {
            var node = new PlayableNode { Graph = graph };
            graph.Add(node);
            return new Playable(node);
        }

        public bool Equals(Playable other) { return ReferenceEquals(Node, other.Node); }
        public override bool Equals(object obj) { return obj is Playable p && Equals(p); }
        public override int GetHashCode() { return Node != null ? Node.GetHashCode() : 0; }
    }

    public struct ScriptPlayable<T> : IPlayable, IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
    {
        private readonly PlayableNode _node;

        private ScriptPlayable(PlayableNode node) { _node = node; }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) { return Create(graph, new T(), inputCount); }

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            // The template instance itself becomes the behaviour, so all playables made from one
            // template share its state. Unity gives each playable its own copy of the template.
            T behaviour = template ?? new T();
            var node = new PlayableNode { Graph = graph, Behaviour = behaviour };
            graph.Add(node);
            behaviour.OnPlayableCreate(new Playable(node));
            return new ScriptPlayable<T>(node);
        }

        public T GetBehaviour() { return _node?.Behaviour as T; }

        public static implicit operator Playable(ScriptPlayable<T> playable) { return new Playable(playable._node); }

        public bool Equals(ScriptPlayable<T> other) { return ReferenceEquals(_node, other._node); }
        public override bool Equals(object obj) { return obj is ScriptPlayable<T> p && Equals(p); }
        public override int GetHashCode() { return _node != null ? _node.GetHashCode() : 0; }
    }

    /// <summary>The graph: the playables made for one playback, and the table exposed references resolve against.</summary>
    public struct PlayableGraph
    {
        internal sealed class Data
        {
            public readonly List<PlayableNode> Nodes = new List<PlayableNode>();
            public IExposedPropertyTable Resolver;
            public bool Destroyed;
        }

        private readonly Data _data;

        internal PlayableGraph(Data data) { _data = data; }

        internal void Add(PlayableNode node) { _data?.Nodes.Add(node); }

        internal static PlayableGraph Create(IExposedPropertyTable resolver) { return new PlayableGraph(new Data { Resolver = resolver }); }

        public IExposedPropertyTable GetResolver() { return _data?.Resolver; }

        public void Destroy()
        {
            if (_data == null || _data.Destroyed) return;
            _data.Destroyed = true;
            foreach (PlayableNode node in _data.Nodes.ToArray())
            {
                if (node.Destroyed) continue;
                node.Destroyed = true;
                node.Behaviour?.OnPlayableDestroy(new Playable(node));
            }
        }
    }

    /// <summary>An asset that makes playables (a timeline clip's asset, or a timeline). Its duration is unbounded unless overridden.</summary>
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration { get { return double.PositiveInfinity; } }
    }

    public abstract class PlayableBehaviour : IPlayableBehaviour, ICloneable
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual object Clone() { return MemberwiseClone(); }
    }

    /// <summary>
    /// Plays its playableAsset: each clip's playable is made when the time first reaches it, its
    /// behaviour gets OnBehaviourPlay, ProcessFrame every evaluated frame while the time is inside
    /// the clip, and OnBehaviourPause when it leaves. At the end (duration) it loops, holds, or
    /// (extrapolationMode None, the default here) stops and raises stopped.
    /// </summary>
    public class PlayableDirector : Behaviour, IExposedPropertyTable, ITimedPlayback
    {
        private sealed class ClipState
        {
            public double Start;
            public double End;
            public PlayableAsset Asset;
            public Object Binding;
            public Playable Playable;
            public bool Created;
            public bool Active;
        }

        [SerializeField] private PlayableAsset _playableAsset;
        [SerializeField] private DirectorWrapMode _extrapolationMode = DirectorWrapMode.None;
        [SerializeField] private DirectorUpdateMode _timeUpdateMode = DirectorUpdateMode.GameTime;
        [SerializeField] private double _initialTime;
        [SerializeField] private List<string> _referenceNames = new List<string>();
        [SerializeField] private List<Object> _referenceValues = new List<Object>();

        private readonly Dictionary<Object, Object> _bindings = new Dictionary<Object, Object>();
        private PlayState _state = PlayState.Paused;
        private double _time;
        private bool _graphBuilt;
        private PlayableGraph _graph;
        private List<ClipState> _clips = new List<ClipState>();
        private ulong _frameId;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> stopped;

        public double duration { get { return _playableAsset != null ? _playableAsset.duration : 0.0; } }

        public double time
        {
            get { return _time; }
            set { _time = Math.Max(0.0, value); }
        }

        public void Play()
        {
            if (_playableAsset == null) return;
            if (!_graphBuilt)
            {
                BuildGraph();
                _time = _initialTime;
            }
            if (_state == PlayState.Playing) return;
            _state = PlayState.Playing;
            PlaybackTicker.Add(this);
            played?.Invoke(this);
        }

        public void Stop()
        {
            bool wasBuilt = _graphBuilt;
            _state = PlayState.Paused;
            DestroyGraph();
            _time = _initialTime;
            if (wasBuilt) stopped?.Invoke(this);
        }

        /// <summary>Evaluates the clips at the current time (building the graph first if needed).</summary>
        public void Evaluate()
        {
            if (_playableAsset == null) return;
            if (!_graphBuilt) BuildGraph();
            EvaluateAt(_time, 0f);
        }

        public Object GetGenericBinding(Object key) { return key != null && _bindings.TryGetValue(key, out Object v) ? v : null; }

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            int i = _referenceNames.IndexOf(id.ToString());
            idValid = i >= 0;
            return i >= 0 ? _referenceValues[i] : null;
        }

        private void BuildGraph()
        {
            _graph = PlayableGraph.Create(this);
            _clips = new List<ClipState>();
            if (_playableAsset is TimelineAsset timeline)
            {
                foreach (TrackAsset track in timeline.GetOutputTracks())
                {
                    if (track.muted) continue;
                    foreach (TimelineClip clip in track.ClipList)
                    {
                        if (clip.asset is PlayableAsset clipAsset)
                        {
                            _clips.Add(new ClipState { Start = clip.start, End = clip.end, Asset = clipAsset, Binding = GetGenericBinding(track) });
                        }
                    }
                }
            }
            else if (_playableAsset != null)
            {
                _clips.Add(new ClipState { Start = 0.0, End = _playableAsset.duration, Asset = _playableAsset });
            }
            _graphBuilt = true;
        }

        private void DestroyGraph()
        {
            if (!_graphBuilt) return;
            foreach (ClipState clip in _clips.Where(c => c.Active)) Leave(clip);
            foreach (ClipState clip in _clips.Where(c => c.Created))
            {
                clip.Playable.Node?.Behaviour?.OnGraphStop(clip.Playable);
            }
            _graph.Destroy();
            _clips = new List<ClipState>();
            _graphBuilt = false;
        }

        private FrameData Frame(float deltaTime)
        {
            // weight and effectiveSpeed are fixed at 1 here. Each call also takes a fresh frameId,
            // so clips evaluated in the same step get different ids. In Unity these values come
            // from the graph's mixing and speed, and one evaluation shares one frame id.
            return new FrameData { frameId = ++_frameId, deltaTime = deltaTime, weight = 1f, effectiveSpeed = 1f, effectivePlayState = _state };
        }

        private void Leave(ClipState clip)
        {
            clip.Active = false;
            clip.Playable.Node?.Behaviour?.OnBehaviourPause(clip.Playable, Frame(0f));
        }

        private void EvaluateAt(double t, float deltaTime)
        {
            foreach (ClipState clip in _clips)
            {
                bool inside = t >= clip.Start && (t < clip.End || (clip.End >= duration && t <= clip.End));
                if (!inside)
                {
                    if (clip.Active) Leave(clip);
                    continue;
                }
                if (!clip.Created)
                {
                    clip.Created = true;
                    // A clip's playable, and its OnGraphStart call, are made only when the time
                    // first reaches that clip. Unity's Timeline builds every clip's playable when
                    // the graph is built and starts them together on play.
                    clip.Playable = clip.Asset.CreatePlayable(_graph, gameObject);
                    clip.Playable.Node?.Behaviour?.OnGraphStart(clip.Playable);
                }
                IPlayableBehaviour behaviour = clip.Playable.Node?.Behaviour;
                if (clip.Playable.Node != null) clip.Playable.Node.Time = t - clip.Start;
                FrameData info = Frame(deltaTime);
                if (!clip.Active)
                {
                    clip.Active = true;
                    behaviour?.OnBehaviourPlay(clip.Playable, info);
                }
                behaviour?.PrepareFrame(clip.Playable, info);
                behaviour?.ProcessFrame(clip.Playable, info, clip.Binding);
            }
        }

        bool ITimedPlayback.Advance()
        {
            if (_destroyed)
            {
                DestroyGraph();
                return false;
            }
            if (!isActiveAndEnabled)
            {
                if (_state == PlayState.Playing) Stop();
                return false;
            }
            if (_state != PlayState.Playing) return false;
            float dt;
            switch (_timeUpdateMode)
            {
                case DirectorUpdateMode.Manual: dt = 0f; break;
                case DirectorUpdateMode.GameTime: dt = Time.deltaTime; break;
                default: dt = Time.unscaledDeltaTime; break;
            }
            _time += dt;
            double end = duration;
            if (_time >= end)
            {
                switch (_extrapolationMode)
                {
                    case DirectorWrapMode.Loop:
                        _time = end > 0.0 ? _time % end : 0.0;
                        break;
                    case DirectorWrapMode.Hold:
                        _time = end;
                        break;
                    default:
                        EvaluateAt(end, dt);
                        Stop();
                        return false;
                }
            }
            EvaluateAt(_time, dt);
            return _state == PlayState.Playing;
        }
    }
}

namespace UnityEngine.Timeline
{
    /// <summary>A clip on a track: its asset plays from start for duration seconds.</summary>
    [Serializable]
    public class TimelineClip
    {
        public const double kDefaultClipDurationInSeconds = 5.0;

        [SerializeField] private double _start;
        [SerializeField] private double _duration = kDefaultClipDurationInSeconds;
        [SerializeField] private Object _asset;

        public double start { get { return _start; } set { _start = Math.Max(0.0, value); } }
        public double end { get { return _start + _duration; } }
        public Object asset { get { return _asset; } set { _asset = value; } }
    }

    /// <summary>A track of clips (clips are added one after the other).</summary>
    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] private List<TimelineClip> _clips = new List<TimelineClip>();
        [SerializeField] private bool _muted;

        internal List<TimelineClip> ClipList { get { return _clips; } }

        public bool muted { get { return _muted; } set { _muted = value; } }
        public double end { get { return _clips.Count == 0 ? 0.0 : _clips.Max(c => c.end); } }
        public override double duration { get { return end; } }

        /// <summary>
        /// Gives an empty playable with no behaviour and no track mixer, unlike Unity's tracks.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return Playable.Create(graph); }
    }

    /// <summary>A timeline: tracks of clips; its duration is the end of the last clip, or fixedDuration.</summary>
    public class TimelineAsset : PlayableAsset
    {
        public enum DurationMode { BasedOnClips = 0, FixedLength = 1 }

        [SerializeField] private List<TrackAsset> _tracks = new List<TrackAsset>();
        [SerializeField] private DurationMode _durationMode;
        [SerializeField] private double _fixedDuration;

        public override double duration
        {
            get { return _durationMode == DurationMode.FixedLength ? _fixedDuration : (_tracks.Count == 0 ? 0.0 : _tracks.Max(t => t.end)); }
        }

        public IEnumerable<TrackAsset> GetOutputTracks() { return _tracks.ToArray(); }

        /// <summary>
        /// Gives an empty playable with no behaviour. In Unity, a timeline's CreatePlayable builds
        /// the mixing playables for all its tracks and clips, while here PlayableDirector makes the
        /// clip playables itself.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) { return Playable.Create(graph); }
    }
}
