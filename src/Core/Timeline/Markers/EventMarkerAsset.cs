/*
 * Timeline clip asset that creates an EventMarkerBehaviour and gives it the signal asset plus the
 * SignalReceiver resolved from the exposed reference through the graph's resolver.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline.Markers
{
    [System.Serializable]
    public class EventMarkerAsset : PlayableAsset, ITimelineClipAsset
    {
        public SignalAsset asset;
        public ExposedReference<SignalReceiver> receiver;

        /// <summary>
        /// Marks the clip as blendable in the Timeline editor.
        /// </summary>
        public ClipCaps clipCaps => ClipCaps.Blending;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var playable = ScriptPlayable<EventMarkerBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.asset = asset;
            behaviour.receiver = receiver.Resolve(graph.GetResolver());
            return playable;
        }
    }
}
