/*
 * Tests a rhythm-event engine end to end. Each test builds a Koreography whose tracks are keyed by
 * event ID, wires demo components or Fabric visors to it, advances simulated frames of fixed
 * length, and then checks what the components show or which event starts were reported. Music
 * resets the engine and creates the Koreographer, and Load then loads the scene and hands the
 * Koreography over, so Music must run before Load. Audio attaches a mono clip whose sample count
 * and rate decide which samples each frame covers. The last two tests check the delay readout,
 * lane-button colours and payload accessors without playing audio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fabric;
using SonicBloom.Koreo;
using SonicBloom.Koreo.Demos;
using SonicBloom.Koreo.Players.Fabric;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class KoreographerTests {
    /// <summary>
    /// Music sets this field and Load and the delay test read it; each call to Music replaces it,
    /// so it always holds the Koreographer made at the latest reset.
    /// </summary>
    static Koreographer koreographer;

    // A fresh engine with a Koreographer, and a Koreography for the named clip with one track per event ID.
    static Koreography Music(string clip, params (string id, KoreographyEvent[] events)[] tracks) {
        Game.Reset();
        koreographer = new GameObject("Koreographer").AddComponent<Koreographer>();
        var koreo = ScriptableObject.CreateInstance<Koreography>();
        koreo.SourceClipName = clip;
        // Each tuple becomes its own track, with events added in the order given; a tuple with an
        // empty array still adds a track.
        foreach (var (id, events) in tracks) {
            var track = ScriptableObject.CreateInstance<KoreographyTrack>();
            track.EventID = id;
            foreach (var e in events) track.AddEvent(e);
            koreo.Tracks.Add(track);
        }
        return koreo;
    }

    /// <summary>
    /// Start and end are sample positions; equal values mark a single point, and a null payload
    /// gives the bare event the payload test relies on.
    /// </summary>
    static KoreographyEvent Event(int start, int end, IPayload payload = null) {
        return new KoreographyEvent { StartSample = start, EndSample = end, Payload = payload };
    }

    static AudioComponent Audio(GameObject go, string clip, int samples, int frequency = 44100, bool loop = false) {
        // Reusing an existing component means a second call swaps the clip instead of adding
        // another component; clip length in seconds is samples over frequency, so 44100 at 44100
        // Hz lasts one second.
        var audio = go.GetComponent<AudioComponent>() ?? go.AddComponent<AudioComponent>();
        audio.AudioClip = AudioClip.Create(clip, samples, 1, frequency, false);
        audio.Loop = loop;
        return audio;
    }

    // Loads the scene, hands the Koreography to the Koreographer and lists the start of each event reported.
    static List<int> Load(Koreography koreo, string counted = null) {
        Game.Load();
        koreographer.LoadKoreography(koreo);
        var seen = new List<int>();
        // Only starts of the counted ID are recorded; with no ID the list stays empty.
        if (counted != null) koreographer.RegisterForEvents(counted, e => seen.Add(e.StartSample));
        return seen;
    }

    [Fact]
    public void APlayingFabricClipDrivesTheCubeTheJumpAndTheCaption() {
        // The curve runs linearly from 0 to 1 across the one-second event, so the cube's scale
        // should climb steadily over the five frames.
        var curve = new CurvePayload { CurveData = AnimationCurve.Linear(0, 0, 1, 1) };
        var koreo = Music("song",
            ("scale", new[] { Event(0, 44100, curve) }),
            ("jump", new[] { Event(8000, 8000) }),
            ("text", new[] { Event(0, 20000, new TextPayload { TextVal = "hello" }), Event(6000, 15000, new TextPayload { TextVal = "world" }) }));
        var cube = new GameObject("cube").AddComponent<CubeScaler>();
        cube.eventID = "scale";
        var ball = new GameObject("ball").AddComponent<MusicalImpulse>();
        ball.eventID = "jump";
        var caption = new GameObject("caption").AddComponent<UIMessageSetter>();
        caption.eventID = "text";
        var player = new GameObject("music", typeof(FabricSimpleVisor));
        AudioComponent audio = Audio(player, "song", 44100);
        Load(koreo);
        audio.Play();

        var scales = new List<float>();
        var jumps = new List<float>();
        var texts = new List<string>();
        // Each 0.1 s frame advances 4410 samples. The jump at 8000 falls in the second frame (4410
        // to 8820), so vertical velocity reads 3 from then on. 'world' (6000 to 15000) replaces
        // 'hello' from the second frame, and after it ends in the fourth frame (13230 to 17640)
        // the caption is empty even though 'hello' runs to 20000.
        for (int i = 0; i < 5; i++) {
            Engine.Frame(0.1f);
            scales.Add(cube.transform.localScale.x);
            jumps.Add(ball.GetComponent<Rigidbody>().velocity.y);
            texts.Add(string.Join("|", GUI.drawn));
        }
        // Rounding to three places keeps float noise out of the comparison.
        Assert.Equal(new[] { 0.6f, 0.7f, 0.8f, 0.9f, 1.0f }, scales.ConvertAll(s => (float)Math.Round(s, 3)));
        Assert.Equal(new[] { 0f, 3f, 3f, 3f, 3f }, jumps);
        Assert.Equal(new[] { "hello", "world", "world", "", "" }, texts);
    }

    [Fact]
    public void TheSuperVisorReportsEachSourceOnceAndStandsDownWhereItHasNothingToDo() {
        var koreo = Music("song", ("beat", new[] { Event(100, 100) }));
        var mixer = new GameObject("mixer", typeof(FabricSuperVisor));
        var simple = new GameObject("simple", typeof(FabricSimpleVisor));
        var plain = new GameObject("plain");
        var inner = new GameObject("inner", typeof(FabricSuperVisor));
        var deep = new GameObject("deep");
        simple.transform.SetParent(mixer.transform);
        plain.transform.SetParent(mixer.transform);
        inner.transform.SetParent(mixer.transform);
        deep.transform.SetParent(inner.transform);
        // This supervisor has no children, so it has nothing to watch.
        var empty = new GameObject("empty").AddComponent<FabricSuperVisor>();
        var sources = new[] { Audio(simple, "song", 44100), Audio(plain, "song", 44100), Audio(deep, "song", 44100) };
        List<int> seen = Load(koreo, "beat");
        foreach (var source in sources) source.Play();
        Engine.Frames(3, 0.1f);
        // Each of the three sources reports the event once, whether it sits directly under the
        // mixer, has its own simple visor, or is nested under the inner supervisor.
        Assert.Equal(new[] { 100, 100, 100 }, seen);
        Assert.True(mixer.GetComponent<FabricSuperVisor>().enabled);
        Assert.False(inner.GetComponent<FabricSuperVisor>().enabled);
        Assert.False(empty.enabled);
    }

    [Fact]
    public void LoopsReportTailAndHeadAndAWholeLoopOnlyOnTheBufferLengthAndScheduledStartsWait() {
        var koreo = Music("loop", ("beat", new[] { Event(1000, 1000), Event(40000, 40000) }));
        AudioComponent audio = Audio(new GameObject("music", typeof(FabricSimpleVisor)), "loop", 44100, loop: true);
        List<int> seen = Load(koreo, "beat");
        audio.Play();
        // Frames of 17640 samples cover 0 to 17640 (the 1000), then 17640 to 35280 (nothing), then
        // wrap from 35280 past 44100 to 8820, giving the tail event 40000 and then the head event
        // 1000.
        Engine.Frames(3, 0.4f);
        Assert.Equal(new[] { 1000, 40000, 1000 }, seen);
        // Until a scheduled start comes, the visor reports nothing.
        audio.PlayScheduled(AudioSettings.dspTime + 0.5);
        Engine.Frame(0.4f);
        Assert.Equal(3, seen.Count);

        // A frame that plays the clip exactly once leaves the time where it was: a loop only on a
        // whole number of DSP buffers (1024 samples).
        foreach (int samples in new[] { 1024, 1000 }) {
            koreo = Music("short", ("beat", new[] { Event(500, 500) }));
            // Frequency equals the sample count, so each clip lasts exactly one second and each 1
            // s frame plays it once; the event at 500 is reported every frame only for the
            // 1024-sample clip.
            audio = Audio(new GameObject("music", typeof(FabricSimpleVisor)), "short", samples, samples, true);
            seen = Load(koreo, "beat");
            audio.Play();
            Engine.Frames(3, 1f);
            Assert.Equal(samples == 1024 ? 3 : 0, seen.Count);
        }
    }

    [Fact]
    public void TheRhythmDemoShowsTheClampedDelayAndColoursTheLaneButtons() {
        // The return value is dropped; the call is here only to reset the engine and create a
        // Koreographer.
        Music("song");
        // This value is above the slider maximum of 0.5, so the load is expected to clamp the
        // delay down to 0.5.
        koreographer.EventDelayInSeconds = 2f;
        var ui = new GameObject("delay");
        var display = ui.AddComponent<DemoDelayDisplayUI>();
        display.readoutText = ui.AddComponent<Text>();
        display.slider = ui.AddComponent<Slider>();
        display.slider.maxValue = 0.5f;
        display.slider.onValueChanged.AddListener(display.SetNewDelay);
        var lane = new GameObject("lane").AddComponent<LaneController>();
        lane.color = new Color(0.8f, 0.8f, 0.8f, 0.3f);
        lane.keyboardButton = KeyCode.D;
        var button = new GameObject("button").AddComponent<ButtonController>();
        button.laneController = lane;
        button.imageCom = new GameObject("image").AddComponent<Image>();
        button.imageCom.color = new Color(1, 1, 1, 0.6f);
        button.textCom = new GameObject("text").AddComponent<Text>();
        Game.Load();
        Engine.Frame();
        Assert.Equal(0.5f, koreographer.EventDelayInSeconds);
        Assert.Equal("0.5s", display.readoutText.text);
        // Setting the value fires onValueChanged, which calls SetNewDelay.
        display.slider.value = 0.123456f;
        Assert.Equal(0.123456f, koreographer.EventDelayInSeconds);
        // The delay keeps the full value while the readout shows it rounded to four decimals.
        Assert.Equal("0.1235s", display.readoutText.text);

        // The button takes the lane's RGB but keeps its own alpha of 0.6, dropping the lane's 0.3.
        Assert.Equal(new Color(0.8f, 0.8f, 0.8f, 0.6f), button.imageCom.color);
        Assert.Equal("D", button.textCom.text);
        Color text = button.textCom.color;
        // The label is expected to be dark grey at 0.2 with full alpha, rounded to three places.
        Assert.Equal(new[] { 0.2f, 0.2f, 0.2f, 1f }, new[] { text.r, text.g, text.b, text.a }.Select(v => (float)Math.Round(v, 3)));
    }

    [Fact]
    public void PayloadExtensionsReadTheirOwnPayloadAndLeaveOthersAlone() {
        Game.Reset();
        var material = new Material(Shader.Find("Sprites/Default"));
        var withMaterial = Event(0, 10, new MaterialPayload { MaterialVal = material });
        var withNote = Event(0, 10, new MIDIPayload { NoteVal = 60, VelocityVal = 90 });
        var withText = Event(0, 10, new TextPayload { TextVal = "x" });
        var bare = Event(0, 10);
        Assert.True(withMaterial.HasMaterialPayload());
        Assert.Same(material, withMaterial.GetMaterialValue());
        Assert.True(withNote.HasMIDIPayload());
        int note = -1, velocity = -1;
        withNote.GetMIDIValues(ref note, ref velocity);
        Assert.Equal((60, 90), (note, velocity));
        // withNote is included to show that a MIDI payload is not read as a material, and
        // GetMaterialValue gives null for anything without one.
        foreach (var other in new[] { withText, bare, withNote }) {
            Assert.False(other.HasMaterialPayload());
            Assert.Null(other.GetMaterialValue());
        }
        foreach (var other in new[] { withText, bare, withMaterial }) {
            Assert.False(other.HasMIDIPayload());
            // Both values are reset to -1 on each pass, so events without a MIDI payload must
            // leave the ref arguments untouched.
            note = velocity = -1;
            other.GetMIDIValues(ref note, ref velocity);
            Assert.Equal((-1, -1), (note, velocity));
        }
    }
}
