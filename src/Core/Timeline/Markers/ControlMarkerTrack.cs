/*
 * Timeline track that takes jump and event clips. It builds a ControlMarkerTrackMixer with one
 * input per clip and labels each jump clip with a pointer symbol followed by its target marker id.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline.Markers
{
    [TrackColor(0.5f, 0, 0.5f)]
    [TrackClipType(typeof(JumpMarkerAsset))]
    [TrackClipType(typeof(EventMarkerAsset))]
    public class ControlMarkerTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var scriptPlayable = ScriptPlayable<ControlMarkerTrackMixer>.Create(graph, inputCount);
            var mixer = scriptPlayable.GetBehaviour();

            foreach (var c in GetClips())
            {
                if(c.asset is JumpMarkerAsset)
                {
                    c.displayName = "☛" + (c.asset as JumpMarkerAsset).targetMarker;
                }
            }

            return scriptPlayable;
        }
    }
}
