// Stand-in for UnityEngine.Playables, written from this project's calls: playables with inputs and weights,
// script playables around a behaviour, the graph, and a PlayableDirector that plays a timeline once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public interface IExposedPropertyTable
    {
        Object GetReferenceValue(string name);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public string exposedName;
        public T defaultValue;
        public T Resolve(IExposedPropertyTable resolver) => (resolver?.GetReferenceValue(exposedName) as T) ?? defaultValue;
    }

    /// <summary>
    /// Has no fields here; Unity's FrameData gives the frame's delta time, weight and evaluation
    /// type, among others.
    /// </summary>
    public struct FrameData { }

    public class PlayableGraph
    {
        internal readonly PlayableDirector director;
        internal bool playing;
        internal PlayableGraph(PlayableDirector director) { this.director = director; }
        public IExposedPropertyTable GetResolver() => director;
        public bool IsPlaying() => playing;
    }

    internal class PlayableNode
    {
        internal PlayableGraph graph;
        internal PlayableBehaviour behaviour;
        internal readonly List<Playable> inputs = new List<Playable>();
        internal readonly List<float> weights = new List<float>();
    }

    public struct Playable
    {
        internal PlayableNode node;
        /// <summary>
        /// inputCount is ignored, so the playable starts with no inputs until AddInput, whereas
        /// Unity creates that many empty input ports.
        /// </summary>
        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable { node = new PlayableNode { graph = graph } };
        public PlayableGraph GetGraph() => node.graph;
        public int GetInputCount() => node.inputs.Count;
        public Playable GetInput(int inputPort) => node.inputs[inputPort];
        public float GetInputWeight(int inputIndex) => node.weights[inputIndex];
        public Type GetPlayableType() => node.behaviour?.GetType() ?? typeof(Playable);
        internal void AddInput(Playable input) { node.inputs.Add(input); node.weights.Add(0); }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private PlayableNode node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, new T(), inputCount);

        /// <summary>The behaviour is a copy of the template.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var playable = new ScriptPlayable<T> { node = new PlayableNode { graph = graph, behaviour = Serializer.CopyObject(template ?? new T()) } };
            playable.node.behaviour.OnPlayableCreate(playable);
            return playable;
        }

        public T GetBehaviour() => (T)node.behaviour;
        public static implicit operator Playable(ScriptPlayable<T> p) => new Playable { node = p.node };
        public static explicit operator ScriptPlayable<T>(Playable p) => new ScriptPlayable<T> { node = p.node };
    }

    public abstract class PlayableBehaviour
    {
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration => double.PositiveInfinity;
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        public PlayableAsset playableAsset;
        public double time;
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        private readonly Dictionary<string, Object> references = new Dictionary<string, Object>();
        private PlayableGraph graph;
        private TimelineAsset graphTimeline;
        private List<(TrackAsset track, Playable mixer, List<(TimelineClip clip, Playable playable)> clips)> tracks;

        public void SetGenericBinding(Object key, Object value) => bindings[key] = value;
        public Object GetGenericBinding(Object key) => bindings.TryGetValue(key, out var v) ? v : null;
        public void SetReferenceValue(string name, Object value) => references[name] = value;
        public Object GetReferenceValue(string name) => name != null && references.TryGetValue(name, out var v) ? v : null;

        /// <summary>Builds the graph: a mixer for each track, the clips' playables as its inputs.</summary>
        public void Play()
        {
            var timeline = graphTimeline = (TimelineAsset)playableAsset;
            graph = new PlayableGraph(this);
            tracks = new List<(TrackAsset, Playable, List<(TimelineClip, Playable)>)>();
            foreach (var track in timeline.GetOutputTracks())
            {
                var clips = track.GetClips().ToList();
                var mixer = track.CreateTrackMixer(graph, gameObject, clips.Count);
                var made = clips.Select(c => (c, ((PlayableAsset)c.asset).CreatePlayable(graph, gameObject))).ToList();
                foreach (var m in made) mixer.AddInput(m.Item2);
                tracks.Add((track, mixer, made));
            }
            graph.playing = true;
            foreach (var p in Playing()) p.node.behaviour?.OnGraphStart(p);
        }

        public void Stop()
        {
            if (graph == null || !graph.playing) return;
            graph.playing = false;
            foreach (var t in tracks)
                for (int i = 0; i < t.clips.Count; i++)
                    if (t.mixer.node.weights[i] > 0) t.clips[i].playable.node.behaviour?.OnBehaviourPause(t.clips[i].playable, default);
            foreach (var p in Playing()) p.node.behaviour?.OnGraphStop(p);
        }

        public PlayState state => graph != null && graph.playing ? PlayState.Playing : PlayState.Paused;

        private IEnumerable<Playable> Playing() => tracks.SelectMany(t => t.clips.Select(c => c.playable).Prepend(t.mixer));

        /// <summary>One evaluation at the current time; a time set during it counts from the next one.</summary>
        private void Evaluate()
        {
            var t0 = time;
            var info = new FrameData();
            if (t0 >= graphTimeline.duration) { Stop(); return; }
            foreach (var (track, mixer, clips) in tracks)
            {
                var binding = GetGenericBinding(track);
                mixer.node.behaviour?.PrepareFrame(mixer, info);
                for (int i = 0; i < clips.Count; i++)
                {
                    var (clip, p) = clips[i];
                    bool inside = t0 >= clip.start && t0 < clip.end;
                    bool was = mixer.node.weights[i] > 0;
                    // Weights are only 1 inside a clip and 0 outside, so ease-in, ease-out and
                    // blends between overlapping clips never give partial weights as Unity's
                    // timeline does.
                    mixer.node.weights[i] = inside ? 1 : 0;
                    if (inside && !was) p.node.behaviour?.OnBehaviourPlay(p, info);
                    if (!inside && was) p.node.behaviour?.OnBehaviourPause(p, info);
                    if (inside)
                    {
                        p.node.behaviour?.PrepareFrame(p, info);
                        p.node.behaviour?.ProcessFrame(p, info, binding);
                    }
                }
                mixer.node.behaviour?.ProcessFrame(mixer, info, binding);
            }
            if (time == t0) time += Time.deltaTime;
        }

        internal static void Step()
        {
            foreach (var d in Loop.Live().OfType<PlayableDirector>().Where(d => d.enabled && d.state == PlayState.Playing).ToList())
                d.Evaluate();
        }
    }

    public enum PlayState { Paused, Playing }
}
