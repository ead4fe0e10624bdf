/*
 * Timeline clip that, while it plays, swaps the timeline of a PlayableDirector found by GameObject
 * name for another timeline. CreatePlayable copies the clip's asset and reference into the new
 * ClipOverrideBehaviour, which does the swap and the restore.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline
{
    public class ClipOverrideAsset : PlayableAsset, ITimelineClipAsset
    {
        public TimelineAsset asset;
        [Tooltip("A reference name to the playable(usually talkableNPC) in the scene. ")]
        public string reference;

        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            ScriptPlayable<ClipOverrideBehaviour> playable = ScriptPlayable<ClipOverrideBehaviour>.Create(graph);
            ClipOverrideBehaviour clone = playable.GetBehaviour();
            clone.asset = asset;
            clone.reference = reference;

            return playable;
        }
    }
}
