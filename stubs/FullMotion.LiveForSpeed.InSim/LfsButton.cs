// Replacement for the InSim client library: a button shown on a connection's screen.
using FullMotion.LiveForSpeed.InSim.Enums;

namespace FullMotion.LiveForSpeed.InSim
{
    public class LfsButton
    {
        public LfsButton(byte id)
        {
            Id = id;
        }

        public byte Id { get; private set; }
        public byte Left { get; set; }
        public byte Top { get; set; }
        public byte Width { get; set; }
        public byte Height { get; set; }
        public ButtonColor Color { get; set; }
        public string Text { get; set; }
    }
}
