/*
 * Timeline clip asset that copies the operation and all four value fields into a new
 * SetVariableBehaviour. Only the field that matches setType is used.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline
{
    public class SetVariableAsset : PlayableAsset, ITimelineClipAsset
    {
        public SetType setType;

        public int intValue;
        public float floatValue;
        public string stringValue;
        public Object objectValue;

        /// <summary>
        /// Marks the clip as blendable in the Timeline editor.
        /// </summary>
        public ClipCaps clipCaps => ClipCaps.Blending;

        
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<SetVariableBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.setType = setType;
            behaviour.intValue = intValue;
            behaviour.floatValue = floatValue;
            behaviour.stringValue = stringValue;
            behaviour.objectValue = objectValue;

            return playable;
        }
    }
}
