/*
 * Timeline behaviour that applies a single assignment or addition to the Variable bound to its
 * track, on its first processed frame only. The isPlayed flag makes the write happen once per
 * playable instance, however many frames the clip covers. Additions read the current value with
 * Get<T>, which treats a value of another type as zero.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Regret.Core.Timeline
{
    public class SetVariableBehaviour : PlayableBehaviour
    {
        public SetType setType;

        public int intValue;
        public float floatValue;
        public string stringValue;
        public Object objectValue;

        private bool isPlayed = false;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if(!isPlayed)
            {
                // The track binding arrives as playerData, and VariableTrack declares Variable as
                // its binding type.
                var v = playerData as Variable;
                switch (setType)
                {
                    case SetType.AssignInt:
                        v.Set(intValue);
                        break;
                    case SetType.AddInt:
                        // A value that is not an int counts as 0: a stored string plus 3 becomes
                        // the int 3.
                        v.Set(v.Get<int>() + intValue);
                        break;
                    case SetType.AssignFloat:
                        v.Set(floatValue);
                        break;
                    case SetType.AddFloat:
                        v.Set(v.Get<float>() + floatValue);
                        break;
                    case SetType.AssignString:
                        v.Set(stringValue);
                        break;
                    case SetType.AssignObject:
                        // Replaces the value whatever type it held before.
                        v.Set(objectValue);
                        break;
                    default:
                        break;
                }

                isPlayed = true;
            }
        }
    }

    /// <summary>
    /// Unity stores enum fields as their numbers, so reordering these members changes what saved
    /// clips do.
    /// </summary>
    public enum SetType
    {
        AssignInt, AddInt, AssignFloat, AddFloat, AssignString, AssignObject
    }
}
