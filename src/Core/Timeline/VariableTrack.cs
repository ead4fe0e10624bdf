/*
 * Timeline track that binds to a Variable asset and holds SetVariableAsset clips, which receive
 * the Variable as playerData.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline
{
    [TrackColor(0, 0, 1)]
    [TrackBindingType(typeof(Variable))]
    [TrackClipType(typeof(SetVariableAsset))]
    public class VariableTrack : TrackAsset
    {
        
    }
}
