/*
 * Mixer for the control marker track. In play mode each frame, it finds active inputs whose
 * playable is a JumpMarkerBehaviour and moves the director to the PositionMarker named by that
 * behaviour's target. A missing marker leaves time unchanged.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline.Markers
{
    public class ControlMarkerTrackMixer : PlayableBehaviour
    {
        private PlayableDirector director;

        public override void OnPlayableCreate(Playable playable)
        {
            // Resolved once from the graph's resolver; the jump needs it to be a PlayableDirector.
            director = playable.GetGraph().GetResolver() as PlayableDirector;
        }

        public override void OnGraphStart(Playable playable)
        {
        }

        public override void OnGraphStop(Playable playable)
        {
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (!Application.isPlaying) return;

            var inputCount = playable.GetInputCount();
            for(var i = 0;i < inputCount; i++)
            {
                // A weight above zero means the clip covers the current time.
                if(playable.GetInputWeight(i) > 0)
                {
                    var clip = playable.GetInput(i);
                    // Logs the type of every active input on every frame.
                    Debug.Log(clip.GetPlayableType());
                    if(clip.GetPlayableType() == typeof(JumpMarkerBehaviour))
                    {
                        var scriptClip = (ScriptPlayable<JumpMarkerBehaviour>)clip;
                        var behaviour = scriptClip.GetBehaviour();

                        var target = GetPositionMarker(behaviour.targetMarker);
                        if (target >= 0)
                        {
                            // Moving the time takes playback off the jump clip; when several jump
                            // clips are active at once, the last one handled sets the final time.
                            director.time = target;
                        }
                    }
                }
            }
        }

        public double GetPositionMarker(string id)
        {
            // The empty-array fallback makes a timeline with no marker track return -1 instead of
            // failing.
            foreach (var marker in (director.playableAsset as TimelineAsset)
                .markerTrack?.GetMarkers() ?? new IMarker[0])
            {
                if (marker is PositionMarker
                    && (marker as PositionMarker).id == id)
                {
                    return marker.time;
                }
            }

            return -1;
        }
    }
}
