/*
 * Timeline track type that holds only ClipOverrideAsset clips, is drawn in a pink tint and uses
 * the default track mixer.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline
{
    [TrackColor(1f, 0.5f, 0.5f)]
    [TrackClipType(typeof(ClipOverrideAsset))]
    public class ClipOverrideTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            return base.CreateTrackMixer(graph, go, inputCount);
        }
    }
}
