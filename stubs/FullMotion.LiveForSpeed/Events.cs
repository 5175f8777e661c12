// Replacement of the FullMotion.LiveForSpeed InSim library: the events raised from received packets
// (laid out as in IS_NCN, IS_MSO and the others) and their handler delegates.
using FullMotion.LiveForSpeed.InSim.Enums;

namespace FullMotion.LiveForSpeed.InSim.Events
{
    public class RaceTrackConnection
    {
        internal RaceTrackConnection(byte[] p)
        {
            ConnectionId = p[3];
            UserName = Packet.Text(p, 4, 24);
            PlayerName = Packet.Text(p, 28, 24);
            IsAdmin = p[52] == 1;
            IsRemote = (p[54] & 4) != 0;
        }

        public byte ConnectionId { get; }
        public string UserName { get; }
        public string PlayerName { get; }
        public bool IsAdmin { get; }
        public bool IsRemote { get; }
    }

    public class RaceTrackConnectionLeave
    {
        internal RaceTrackConnectionLeave(byte[] p)
        {
            ConnectionId = p[3];
        }

        public byte ConnectionId { get; }
    }

    public class RaceTrackPlayerRename
    {
        internal RaceTrackPlayerRename(byte[] p)
        {
            ConnectionId = p[3];
            PlayerName = Packet.Text(p, 4, 24);
        }

        public byte ConnectionId { get; }
        public string PlayerName { get; }
    }

    public class Message
    {
        internal Message(byte[] p)
        {
            ConnectionId = p[4];
            UserType = (UserType)p[6];
            MessageText = Packet.Text(p, 8 + p[7], 128 - p[7]);
        }

        public byte ConnectionId { get; }
        public UserType UserType { get; }
        public string MessageText { get; }
    }

    public class ButtonClick
    {
        internal ButtonClick(byte[] p)
        {
            ConnectionId = p[3];
            ButtonId = p[4];
        }

        public byte ConnectionId { get; }
        public byte ButtonId { get; }
    }

    /// <summary>
    /// Only the PLID and UCID are read from IS_NPL into this event; the player name, car and other
    /// fields that the packet carries are not read.
    /// </summary>
    public class RaceTrackPlayer
    {
        internal RaceTrackPlayer(byte[] p)
        {
            PlayerId = p[3];
            ConnectionId = p[4];
        }

        public byte PlayerId { get; }
        public byte ConnectionId { get; }
    }

    // IS_PLL, IS_PLP, IS_LAP, IS_SPX, IS_PLA and IS_FLG all start with the PLID
    public class PlayerEvent
    {
        internal PlayerEvent(byte[] p)
        {
            PlayerId = p[3];
        }

        public byte PlayerId { get; }
    }

    public class RaceTrackPlayerLeave : PlayerEvent
    {
        internal RaceTrackPlayerLeave(byte[] p) : base(p)
        {
        }
    }

    public class RaceTrackPlayerPits : PlayerEvent
    {
        internal RaceTrackPlayerPits(byte[] p) : base(p)
        {
        }
    }

    public class RaceTrackPlayerLap : PlayerEvent
    {
        internal RaceTrackPlayerLap(byte[] p) : base(p)
        {
        }
    }

    public class RaceTrackPlayerSplitTime : PlayerEvent
    {
        internal RaceTrackPlayerSplitTime(byte[] p) : base(p)
        {
            Split = p[12];
        }

        public int Split { get; }
    }

    public class RaceTrackPlayerPitlane : PlayerEvent
    {
        internal RaceTrackPlayerPitlane(byte[] p) : base(p)
        {
            EventType = (Pitlane)p[4];
        }

        public Pitlane EventType { get; }
    }

    public class RaceTrackPlayerFlag : PlayerEvent
    {
        internal RaceTrackPlayerFlag(byte[] p) : base(p)
        {
            Active = p[4] == 1;
            Flag = (RaceFlag)p[5];
        }

        public bool Active { get; }
        public RaceFlag Flag { get; }
    }

    /// <summary>
    /// This stub's reorder event carries no data, so handlers get nothing from the player count and
    /// order that IS_REO holds.
    /// </summary>
    public class RaceTrackReorder
    {
    }

    public class State
    {
    }
}

namespace FullMotion.LiveForSpeed.InSim.EventHandlers
{
    using FullMotion.LiveForSpeed.InSim.Events;

    public delegate void RaceTrackNewConnectionHandler(InSimHandler sender, RaceTrackConnection e);
    public delegate void RaceTrackConnectionLeaveHandler(InSimHandler sender, RaceTrackConnectionLeave e);
    public delegate void RaceTrackPlayerRenameHandler(InSimHandler sender, RaceTrackPlayerRename e);
    public delegate void MessageEventHandler(InSimHandler sender, Message e);
    public delegate void ButtonClickHandler(InSimHandler sender, ButtonClick e);
    public delegate void RaceTrackPlayerHandler(InSimHandler sender, RaceTrackPlayer e);
    public delegate void RaceTrackPlayerLeaveHandler(InSimHandler sender, RaceTrackPlayerLeave e);
    public delegate void RaceTrackPlayerPitsHandler(InSimHandler sender, RaceTrackPlayerPits e);
    public delegate void RaceTrackPlayerLapHandler(InSimHandler sender, RaceTrackPlayerLap e);
    public delegate void RaceTrackPlayerSplitTimeHandler(InSimHandler sender, RaceTrackPlayerSplitTime e);
    public delegate void RaceTrackPlayerPitlaneHandler(InSimHandler sender, RaceTrackPlayerPitlane e);
    public delegate void RaceTrackPlayerFlagHandler(InSimHandler sender, RaceTrackPlayerFlag e);
    public delegate void RaceTrackReorderHandler(InSimHandler sender, RaceTrackReorder e);
}
