/*
 * Timeline behaviour that, when its clip starts playing in play mode, invokes the reaction its
 * receiver has set up for the signal asset. It does nothing when there is no receiver or no
 * reaction for that signal.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline.Markers
{
    public class EventMarkerBehaviour : PlayableBehaviour
    {
        public SignalAsset asset;
        public SignalReceiver receiver;

        private bool emitted = false;

        public override void OnGraphStart(Playable playable)
        {
        }

        public override void OnGraphStop(Playable playable)
        {
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (!Application.isPlaying) return;
            // Fires once each time the clip begins to play, not on every frame.
            receiver?.GetReaction(asset)?.Invoke();
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
        }
    }
}
