// Replacement of the FullMotion.LiveForSpeed InSim library: buttons, their enums and LFS text colours.
namespace FullMotion.LiveForSpeed.InSim
{
    public class LfsButton
    {
        public LfsButton(byte id)
        {
            Id = id;
        }

        internal byte Id { get; }
        public string Text { get; set; } = "";
        public byte Left { get; set; }
        public byte Top { get; set; }
        public byte Width { get; set; }
        public byte Height { get; set; }
        public Enums.ButtonTextAlignment TextAlignment { get; set; }
        public Enums.ButtonColor Color { get; set; }
        public Enums.ButtonTextColor TextColor { get; set; }
        public bool Clickable { get; set; }

        // IS_BTN BStyle: colour in bits 0-2, then clickable, light / dark and alignment bits
        internal byte Style
        {
            get { return (byte)((int)TextColor | (Clickable ? 8 : 0) | (int)Color | (int)TextAlignment); }
        }
    }

    public static class TextColor
    {
        public const string Red = "^1";
        public const string Green = "^2";
        public const string Yellow = "^3";
        public const string White = "^7";
    }
}

namespace FullMotion.LiveForSpeed.InSim.Enums
{
    public enum ButtonTextAlignment
    {
        Center = 0,
        Left = 64
    }

    public enum ButtonColor
    {
        LightGray = 16,
        DarkGray = 32
    }

    public enum ButtonTextColor
    {
        Yellow = 1,
        Black = 2,
        White = 3,
        Green = 4,
        Red = 5
    }

    public enum Pitlane
    {
        ExitBegin = 0
    }

    public enum UserType
    {
        PCConsole = 2
    }

    public enum RaceFlag
    {
        BlueFlag = 1,
        YellowFlag = 2
    }
}
