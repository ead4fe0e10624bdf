/*
 * Runtime side of an override clip. When the clip starts, it looks up the named scene object,
 * saves the timeline its director is using and installs the override.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline
{
    public class ClipOverrideBehaviour : PlayableBehaviour
    {
        public TimelineAsset asset;
        public string reference;
        public PlayableDirector director;

        private TimelineAsset resetAsset;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            director = GameObject.Find(reference).GetComponent<PlayableDirector>();
            resetAsset = director.playableAsset as TimelineAsset;
            director.playableAsset = asset;
        }
        public override void ProcessFrame(Playable playable, FrameData info,
            object playerData)
        {

        }
        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            // The saved timeline is restored only if the clip ends while its graph is still
            // running. If the whole graph is stopped or paused, the override stays in place.
            if (playable.GetGraph().IsPlaying())
            {
                director.playableAsset = resetAsset;
            }
        }
    }
}
