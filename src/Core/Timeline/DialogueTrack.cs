/*
 * Timeline track for dialogue clips. When the mixer is built, it labels each clip as speaker(line
 * count):first line, for example "Guard(2):Halt", or with nothing after the colon when there are
 * no lines.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline
{
    [TrackClipType(typeof(DialogueAsset))]
    [TrackColor(0.1f, 0.1f, 0.6f)]
    public class DialogueTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            foreach (var clip in GetClips())
            {
                if (clip.asset is DialogueAsset)
                {
                    var da = clip.asset as DialogueAsset;
                    clip.displayName = string.Format("{0}({1}):{2}", da.speaker, da.dialogues.Length
                        , da.dialogues.Length == 0 ? "" : da.dialogues[0].dialogueText);
                }
            }

            return base.CreateTrackMixer(graph, go, inputCount);
        }
    }
}
