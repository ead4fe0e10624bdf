/*
 * Plays a timeline asset through a PlayableDirector on the frame loop and checks the custom
 * tracks: dialogue shown by PlotUIManager, whose selectable lines jump to position markers, jump
 * and signal markers, clip overrides that swap another director's timeline, and variable setters.
 * Each test instance builds its own timeline with a marker track and a director bound to it.
 * Helpers add clips by start and duration, place position markers by id, build the dialogue UI and
 * send navigation input followed by one frame. Times are checked against frames of 0.02 s.
 */
using System.Linq;
using Regret.Core.Timeline;
using Regret.Core.Timeline.Markers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;

namespace Regret.Tests
{
    public class TimelineTests : Scene
    {
        // Clip edges sit between frames (one every 0.02 s) or on jump targets, so rounding never decides a frame.
        private readonly TimelineAsset timeline;
        private readonly PlayableDirector director;

        public TimelineTests()
        {
            timeline = Asset<TimelineAsset>("Plot");
            // The marker track has to exist before Mark places position markers on it.
            timeline.CreateMarkerTrack();
            director = Make("Plot").AddComponent<PlayableDirector>();
            director.playableAsset = timeline;
        }

        /// <summary>
        /// Creates a clip with the given start and a duration of 0.1 by default, five 0.02 s
        /// frames, and returns its asset for setting up.
        /// </summary>
        private static T Clip<T>(TrackAsset track, double start, double duration = 0.1) where T : PlayableAsset
        {
            var clip = track.CreateClip<T>();
            clip.start = start;
            clip.duration = duration;
            return (T)clip.asset;
        }

        /// <summary>
        /// Position markers are the jump targets, found by their id.
        /// </summary>
        private void Mark(string id, double time) => timeline.markerTrack.CreateMarker<PositionMarker>(time).id = id;

        private void Play(int frames)
        {
            // Play starts the director, then runs the frames, so the first frame already evaluates
            // the timeline.
            director.Play();
            Frames(frames);
        }

        private static PlotUIManager UI()
        {
            var ui = Make("Plot UI").AddComponent<PlotUIManager>();
            ui.dialogueBase = Make("Dialogue", ui.transform);
            ui.speaker = Make("Speaker", ui.transform).AddComponent<Text>();
            ui.dialogue = Make("Lines", ui.transform).AddComponent<Text>();
            return ui;
        }

        /// <summary>
        /// Each line pairs text with the id of the marker its choice jumps to, or with null for no
        /// jump.
        /// </summary>
        private static void Say(TrackAsset track, double start, double duration, string speaker, bool player, params (string text, string jumpTo)[] lines)
        {
            var asset = Clip<DialogueAsset>(track, start, duration);
            asset.speaker = speaker;
            asset.isPlayer = player;
            asset.dialogues = lines.Select(l => new Dialogue { dialogueText = l.text, jumpTo = l.jumpTo }).ToArray();
        }

        /// <summary>
        /// Positive y moves the selection up and negative y down; one frame follows all the inputs,
        /// so the UI redraws once.
        /// </summary>
        private static void Navigate(PlotUIManager ui, float y, int times = 1)
        {
            for (int i = 0; i < times; i++) ui.OnNavigate(new InputAction.CallbackContext(new Vector2(0, y)));
            Frames(1);
        }

        [Fact]
        public void DialogueShowsTheLinesAndJumpsToTheChosenLinesMarker()
        {
            var ui = UI();
            var track = timeline.CreateTrack<DialogueTrack>();
            // Guard says Halt! until 0.11; then the player chooses until 0.31 between Yes, jumping
            // to 0.51, and No, jumping to 1.01; Leave! starts at 1.01.
            Say(track, 0, 0.11, "Guard", false, ("Halt!", null));
            Say(track, 0.11, 0.2, "Me", true, ("Yes", "yes"), ("No", "no"));
            Say(track, 1.01, 0.11, "Guard", false, ("Leave!", null));
            Mark("yes", 0.51);
            Mark("no", 1.01);
            Play(1);
            Assert.Equal(("Guard", "Halt!"), (ui.speaker.text, ui.dialogue.text));
            Frames(6);
            // Choices list every line with the selected one wrapped in colour markup, and the
            // first is selected by default.
            Assert.Equal(("Me", "<color=#000066>Yes</color>\nNo\n"), (ui.speaker.text, ui.dialogue.text));
            Navigate(ui, -1);
            Assert.Equal("Yes\n<color=#000066>No</color>\n", ui.dialogue.text);
            // When the choice clip ends, the selected No is followed to its marker at 1.01; the
            // asserted 1.03 is that plus one 0.02 s frame.
            Frames(10);
            Assert.Equal(1.03, director.time, 6);
            Assert.Equal("Leave!", ui.dialogue.text);
            Assert.True(ui.dialogueBase.activeSelf);
            // Past the end of Leave! at 1.12 the dialogue panel hides.
            Frames(10);
            Assert.False(ui.dialogueBase.activeSelf);
            // Clips are renamed to the speaker, the line count in brackets and the first line.
            Assert.Equal(new[] { "Guard(1):Halt!", "Me(2):Yes", "Guard(1):Leave!" }, track.GetClips().Select(c => c.displayName));
        }

        [Fact]
        public void JumpMarkerJumpsAndEventMarkerReactsOnceAsItStarts()
        {
            var track = timeline.CreateTrack<ControlMarkerTrack>();
            // A jump clip at time 0 targets the end marker at 1.01, so the first frame lands
            // there.
            Clip<JumpMarkerAsset>(track, 0).targetMarker = "end";
            var signal = Asset<SignalAsset>("Signal");
            var reaction = new UnityEvent();
            int calls = 0;
            reaction.AddListener(() => calls++);
            var receiver = Make("Receiver").AddComponent<SignalReceiver>();
            // The event clip reaches its receiver through an exposed reference named receiver,
            // which the director resolves.
            receiver.AddReaction(signal, reaction);
            director.SetReferenceValue("receiver", receiver);
            var marker = Clip<EventMarkerAsset>(track, 1.01, 0.2);
            marker.asset = signal;
            marker.receiver.exposedName = "receiver";
            Mark("end", 1.01);
            Play(1);
            // The jump alone fires nothing; over the next frames the event clip starting at 1.01
            // fires the signal exactly once, not once per frame.
            Assert.Equal((1.01, 0), (director.time, calls));
            Frames(5);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void ClipOverrideSwapsTheNamedTimelineAndRestoresItUnlessTheGraphStops()
        {
            // The NPC director keeps its own timeline outside the override clips at 0.01 to 0.21
            // and 0.51 to 0.71, both of which name it by its object name NPC.
            var own = Asset<TimelineAsset>("Talk");
            var npc = Make("NPC").AddComponent<PlayableDirector>();
            npc.playableAsset = own;
            var track = timeline.CreateTrack<ClipOverrideTrack>();
            var first = Clip<ClipOverrideAsset>(track, 0.01, 0.2);
            var last = Clip<ClipOverrideAsset>(track, 0.51, 0.2);
            (first.reference, first.asset) = ("NPC", Asset<TimelineAsset>("Talk 1"));
            (last.reference, last.asset) = ("NPC", Asset<TimelineAsset>("Talk 2"));
            Play(1);
            // At the first frame neither clip has started.
            Assert.Same(own, npc.playableAsset);
            Frames(1);
            Assert.Same(first.asset, npc.playableAsset);
            Frames(10);
            // Past the first clip its own timeline is back, and inside the second clip the second
            // asset is set.
            Assert.Same(own, npc.playableAsset);
            Frames(20);
            Assert.Same(last.asset, npc.playableAsset);
            Frames(10);
            // At the end the director is paused with the last asset still set: when the graph
            // stops, the override is not restored.
            Assert.Equal(PlayState.Paused, director.state);
            Assert.Same(last.asset, npc.playableAsset);
        }

        [Fact]
        public void SetVariableClipsAssignOrAddOnceOnTheBoundVariable()
        {
            // Each variable track is bound through the director to a Variable asset of its own.
            Variable Bound(out TrackAsset track)
            {
                track = timeline.CreateTrack<VariableTrack>();
                var variable = Asset<Variable>("Variable");
                director.SetGenericBinding(track, variable);
                return variable;
            }
            SetVariableAsset Set(TrackAsset track, SetType type, double start)
            {
                var asset = Clip<SetVariableAsset>(track, start);
                asset.setType = type;
                return asset;
            }
            var i = Bound(out var ints);
            var f = Bound(out var floats);
            var s = Bound(out var strings);
            var o = Bound(out var objects);
            // Assign at 0 and add at 0.11 give 2 + 3 = 5 and 1.5 + 0.25 = 1.75, each applied once
            // although each clip spans five frames.
            Set(ints, SetType.AssignInt, 0).intValue = 2;
            Set(ints, SetType.AddInt, 0.11).intValue = 3;
            Set(floats, SetType.AssignFloat, 0).floatValue = 1.5f;
            Set(floats, SetType.AddFloat, 0.11).floatValue = 0.25f;
            Set(strings, SetType.AssignString, 0).stringValue = "met";
            Set(objects, SetType.AssignObject, 0).objectValue = director;
            Play(15);
            Assert.Equal((5, 1.75f, "met"), (i.Get<int>(), f.Get<float>(), s.Get<string>()));
            Assert.Same(director, o.Get());
        }

        [Fact]
        public void SelectionStaysWithinTheLinesAndTheClampedOneIsFollowed()
        {
            var ui = UI();
            // One choice clip until 0.31, with A jumping to 0.51 and B to 1.01.
            Say(timeline.CreateTrack<DialogueTrack>(), 0, 0.31, "Me", true, ("A", "a"), ("B", "b"));
            Mark("a", 0.51);
            Mark("b", 1.01);
            Play(1);
            // Moving up from A keeps A, and three moves down still stop at B, so the selection
            // stays within the lines.
            Navigate(ui, 1);
            Assert.Equal("<color=#000066>A</color>\nB\n", ui.dialogue.text);
            Navigate(ui, -1, 3);
            Assert.Equal("A\n<color=#000066>B</color>\n", ui.dialogue.text);
            Navigate(ui, 1);
            Assert.Equal("<color=#000066>A</color>\nB\n", ui.dialogue.text);
            // The last selection, held at B, is followed when the clip ends, so time lands on
            // 1.01.
            Navigate(ui, -1, 3);
            Frames(14);
            Assert.Equal(1.01, director.time);
        }

        [Fact]
        public void JumpsToAMissingMarkerLeaveTheTimeAlone()
        {
            UI();
            // The lines and the jump clip target a marker that does not exist, and one dialogue
            // clip has no lines at all.
            Say(timeline.CreateTrack<DialogueTrack>(), 0, 0.11, "Guard", false, ("Halt!", "nowhere"));
            Say(timeline.CreateTrack<DialogueTrack>(), 0, 0.11, "Guard", false);
            Clip<JumpMarkerAsset>(timeline.CreateTrack<ControlMarkerTrack>(), 0.11, 1).targetMarker = "nowhere";
            Mark("elsewhere", 0.01);
            Play(15);
            // 15 frames of 0.02 s give 0.3, so neither jump moved the time.
            Assert.Equal(0.3, director.time, 6);
        }
    }
}
