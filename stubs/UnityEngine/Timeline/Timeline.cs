// Stand-in for UnityEngine.Timeline, written from this project's calls: a timeline of tracks with clips and a
// marker track of markers, with the members a host needs to build one, and signals.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// Only None and Blending are defined, Blending at the value 16 that Timeline gives it; the
    /// package's other clip caps are absent here.
    /// </summary>
    [Flags]
    public enum ClipCaps { None = 0, Blending = 16 }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    /// <summary>
    /// These attribute constructors drop their arguments, so nothing can read back the color, clip
    /// type or binding type that Timeline's attributes store.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute { public TrackColorAttribute(float r, float g, float b) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute { public TrackClipTypeAttribute(Type clipClass) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute { public TrackBindingTypeAttribute(Type type) { } }

    [Serializable]
    public class TimelineClip
    {
        public Object asset;
        public string displayName;
        public double start;
        public double duration;
        public double end => start + duration;
    }

    public interface IMarker
    {
        double time { get; }
    }

    public class Marker : ScriptableObject, IMarker
    {
        public double time { get; set; }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        public List<TimelineClip> clips = new List<TimelineClip>();
        private readonly List<IMarker> markers = new List<IMarker>();

        public IEnumerable<TimelineClip> GetClips() => clips;
        public IEnumerable<IMarker> GetMarkers() => markers;

        /// <summary>A clip of a new T asset, its duration the asset's own when it has one (else 5 s).</summary>
        public TimelineClip CreateClip<T>() where T : PlayableAsset
        {
            var asset = CreateInstance<T>();
            var end = clips.Count == 0 ? 0 : clips.Max(c => c.end);
            var clip = new TimelineClip { asset = asset, displayName = typeof(T).Name, start = end, duration = double.IsInfinity(asset.duration) ? 5 : asset.duration };
            clips.Add(clip);
            return clip;
        }

        public T CreateMarker<T>(double time) where T : Marker
        {
            var marker = CreateInstance<T>();
            marker.time = time;
            markers.Add(marker);
            return marker;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => CreateTrackMixer(graph, owner, clips.Count);
    }

    public class MarkerTrack : TrackAsset { }

    public class TimelineAsset : PlayableAsset
    {
        public List<TrackAsset> tracks = new List<TrackAsset>();
        public MarkerTrack markerTrack { get; private set; }

        public T CreateTrack<T>() where T : TrackAsset, new()
        {
            var track = CreateInstance<T>();
            tracks.Add(track);
            return track;
        }

        public void CreateMarkerTrack() => markerTrack ??= CreateInstance<MarkerTrack>();

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks;

        public override double duration => tracks.SelectMany(t => t.clips).Select(c => c.end).DefaultIfEmpty(0).Max();

        /// <summary>
        /// The timeline's playable here has no inputs and ignores the tracks, where Timeline builds
        /// a graph that mixes them.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph);
    }

    public class SignalAsset : ScriptableObject { }

    public class SignalReceiver : MonoBehaviour
    {
        private readonly Dictionary<SignalAsset, UnityEvent> reactions = new Dictionary<SignalAsset, UnityEvent>();
        public void AddReaction(SignalAsset asset, UnityEvent reaction) => reactions[asset] = reaction;
        public UnityEvent GetReaction(SignalAsset key) => reactions.TryGetValue(key, out var r) ? r : null;
    }
}
