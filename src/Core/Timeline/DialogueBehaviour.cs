/*
 * Timeline clip behaviour for a dialogue line or choice. While the clip plays, PrepareFrame
 * redraws it through PlotUIManager each frame and stores the returned selection. When the clip
 * pauses after having played, the director jumps to the PositionMarker named by the selected
 * dialogue's jumpTo. Play-mode checks keep editor scrubbing from touching the UI or moving the
 * director.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline
{
    public class DialogueBehaviour : PlayableBehaviour
    {
        // 台词
        public string speaker;

        /// <summary>
        /// Lines of the clip; a player clip shows them all as choices, and any other clip shows
        /// only the selected one.
        /// </summary>
        public Dialogue[] dialogues;

        public bool isPlayer = false;

        // 导演
        public PlayableDirector director;


        /// <summary>
        /// Set on play and cleared on the next pause, so a pause with no play before it does not
        /// jump.
        /// </summary>
        private bool hasPlayed = false;

        // 当前对话
        private int selectedDialogue = 0;

        public override void OnPlayableCreate(Playable playable)
        {
             // Found through the graph's resolver; stays null if the resolver is not a
             // PlayableDirector.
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
            hasPlayed = true;
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (!Application.isPlaying || !hasPlayed) return;
            hasPlayed = false;

            // With no lines, or no marker matching jumpTo, the target is -1 and playback continues
            // in place.
            var target = dialogues.Length > 0 ? GetPositionMarker(dialogues[selectedDialogue].jumpTo) : -1;
            if(target >= 0)
            {
                director.time = target;
            }
        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            if (!Application.isPlaying) return;
            selectedDialogue = PlotUIManager.instance.SetDialogue(speaker, dialogues, isPlayer);
        }

        public double GetPositionMarker(string id)
        {
            // Uses the timeline's marker track; a timeline without one yields no markers.
            var markers = (director.playableAsset as TimelineAsset)
                .markerTrack?.GetMarkers();
            
            if(markers != null)
            {
                foreach (var marker in markers)
                {
                    if(marker is Markers.PositionMarker 
                        && (marker as Markers.PositionMarker).id == id)
                    {
                        // Returns the first matching marker's time in seconds; -1 means none was
                        // found.
                        return marker.time;
                    }
                }
            }
            
            return -1;
        }
    }
}
