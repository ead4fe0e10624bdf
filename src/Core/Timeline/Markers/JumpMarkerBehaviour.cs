/*
 * Timeline behaviour that carries a target marker id. ControlMarkerTrackMixer reads the id and
 * performs the jump with its own director, so this class only stores data. It resolves a director
 * when created, but none of its callbacks use it.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline.Markers
{
    public class JumpMarkerBehaviour : PlayableBehaviour
    {
        public string targetMarker;

        public PlayableDirector director;

        public override void OnPlayableCreate(Playable playable)
        {
            director = playable.GetGraph().GetResolver() as PlayableDirector;
        }

        public override void OnGraphStart(Playable playable)
        {
        }

        public override void OnGraphStop(Playable playable)
        {
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {

        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
        }
    }
}
