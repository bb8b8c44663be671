// Stand-in for the Koreographer demo classes that the project's demos name but do not hold: the
// rhythm game's lane (its colour and keyboard key) and the MIDI note payload.
using UnityEngine;

namespace SonicBloom.Koreo.Demos {
    public class LaneController : MonoBehaviour {
        public Color color;
        public KeyCode keyboardButton;
    }

    public class MIDIPayload : IPayload {
        public int NoteVal;
        public int VelocityVal;

        public IPayload GetCopy() {
            return new MIDIPayload { NoteVal = NoteVal, VelocityVal = VelocityVal };
        }
    }
}
