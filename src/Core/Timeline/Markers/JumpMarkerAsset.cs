/*
 * Timeline clip asset that creates a JumpMarkerBehaviour carrying its target marker id, with a
 * default length of 3 seconds.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline.Markers
{
    public class JumpMarkerAsset : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// Id of the PositionMarker to jump to; it must match a marker's id exactly.
        /// </summary>
        public string targetMarker = "[Enter Id]";

        private JumpMarkerBehaviour template
            = new JumpMarkerBehaviour();

        public ClipCaps clipCaps => ClipCaps.Blending;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            // The template is updated on every call, and ScriptPlayable.Create copies it, so each
            // playable gets the id that was current when it was created.
            template.targetMarker = targetMarker;

            return ScriptPlayable<JumpMarkerBehaviour>.Create(graph, template);
        }

        public override double duration => 3;
    }
}
