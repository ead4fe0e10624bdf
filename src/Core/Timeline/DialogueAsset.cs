/*
 * Timeline dialogue clips. Each clip carries a speaker, a list of lines that each have a jumpTo
 * string, and a player flag, and turns them into a DialogueBehaviour when the graph is built.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline
{
    [Serializable]
    public class Dialogue
    {
        public string dialogueText;
        public string jumpTo;
    }
    [Serializable]
    public class DialogueAsset : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// One template instance is reused. Each CreatePlayable call overwrites its fields before
        /// passing it to ScriptPlayable.Create.
        /// </summary>
        private DialogueBehaviour template = new DialogueBehaviour();
        public string speaker;
        public Dialogue[] dialogues;
        public bool isPlayer;
        public ClipCaps clipCaps
        {
            get { return ClipCaps.None; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            template.speaker = speaker;
            template.dialogues = dialogues;
            template.isPlayer = isPlayer;

            return ScriptPlayable<DialogueBehaviour>.Create(graph, template);
        }
    }
}
