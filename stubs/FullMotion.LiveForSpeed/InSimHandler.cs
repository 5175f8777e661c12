// Replacement of the FullMotion.LiveForSpeed InSim library: the InSim connection to the LFS host over TCP,
// with only the members that OvalRaceControl uses.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FullMotion.LiveForSpeed.InSim.EventHandlers;

namespace FullMotion.LiveForSpeed.InSim
{
    public class Configuration
    {
        public string LFSHost { get; set; } = "127.0.0.1";
        public int LFSHostPort { get; set; } = 29999;
        public string AdminPass { get; set; } = "";
        public string ProgramName { get; set; } = "";
        public char Prefix { get; set; }
        public int TrackingInterval { get; set; }
        public bool MultiCarTracking { get; set; }
        public bool AutoReconnect { get; set; }
        public int ReconnectRetry { get; set; }
        public bool UseTCP { get; set; } = true;
        public bool UseSplitMessages { get; set; }
    }

    public class InSimHandler
    {
        public enum HandlerState
        {
            Uninitialized,
            Initialized,
            Closed
        }

        private readonly object sendLock = new object();
        private readonly ManualResetEventSlim version = new ManualResetEventSlim();
        private TcpClient client;
        private NetworkStream stream;

        public Configuration Configuration { get; } = new Configuration();
        public HandlerState State { get; private set; }

        public event RaceTrackNewConnectionHandler RaceTrackConnection;
        public event RaceTrackConnectionLeaveHandler RaceTrackConnectionLeave;
        public event RaceTrackPlayerRenameHandler RaceTrackPlayerRename;
        public event MessageEventHandler LFSMessage;
        public event ButtonClickHandler ButtonClick;
        public event RaceTrackPlayerHandler RaceTrackPlayer;
        public event RaceTrackPlayerLeaveHandler RaceTrackPlayerLeave;
        public event RaceTrackPlayerPitsHandler RaceTrackPlayerPits;
        public event RaceTrackPlayerLapHandler RaceTrackPlayerLap;
        public event RaceTrackPlayerSplitTimeHandler RaceTrackPlayerSplitTime;
        public event RaceTrackPlayerPitlaneHandler RaceTrackPlayerPitlane;
        public event RaceTrackPlayerFlagHandler RaceTrackPlayerFlag;
        public event RaceTrackReorderHandler RaceTrackReorder;

        // Connects, sends IS_ISI and waits for the IS_VER that answers it
        public void Initialize(int seconds)
        {
            Connect(seconds);
            State = HandlerState.Initialized;
        }

        public void RequestConnectionInfo()
        {
            Send(new byte[] { 4, 3, 1, 13 });
        }

        public void RequestPlayerInfo()
        {
            Send(new byte[] { 4, 3, 1, 14 });
        }

        // IS_MST, or IS_MSX for a longer text that is no command
        public void SendMessage(string text)
        {
            bool longer = text.Length > 63 && !text.StartsWith("/");
            byte[] p = new byte[longer ? 100 : 68];
            p[1] = (byte)(longer ? 39 : 13);
            Packet.Put(p, 4, p.Length - 4, text);
            Send(p);
        }

        public void SendMessageToConnection(string text, byte connectionId)
        {
            byte[] p = new byte[8 + Math.Min((text.Length + 4) / 4 * 4, 128)];
            p[1] = 14;
            p[4] = connectionId;
            Packet.Put(p, 8, p.Length - 8, text);
            Send(p);
        }

        public void ShowButton(LfsButton button, byte connectionId)
        {
            byte[] p = new byte[12 + Math.Min((button.Text.Length + 4) / 4 * 4, 240)];
            p[1] = 45;
            p[2] = 1;
            p[3] = connectionId;
            p[4] = button.Id;
            p[6] = button.Style;
            p[8] = button.Left;
            p[9] = button.Top;
            p[10] = button.Width;
            p[11] = button.Height;
            Packet.Put(p, 12, p.Length - 12, button.Text);
            Send(p);
        }

        // false: every connection; true: the local screen
        public void ShowButton(LfsButton button, bool local)
        {
            ShowButton(button, local ? (byte)0 : (byte)255);
        }

        public void DeleteButton(byte buttonId, byte connectionId)
        {
            Send(new byte[] { 8, 42, 0, 0, connectionId, buttonId, 0, 0 });
        }

        public void DeleteButton(LfsButton button, byte connectionId)
        {
            DeleteButton(button.Id, connectionId);
        }

        public void DeleteButton(LfsButton button, bool local)
        {
            DeleteButton(button.Id, local ? (byte)0 : (byte)255);
        }

        private void Connect(int seconds)
        {
            client = new TcpClient(Configuration.LFSHost, Configuration.LFSHostPort);
            NetworkStream s = client.GetStream();
            stream = s;
            version.Reset();
            new Thread(() => Receive(s)) { IsBackground = true, Name = "InSim" }.Start();

            byte[] isi = new byte[44];
            isi[0] = 44;
            isi[1] = 1;
            isi[2] = 1;
            isi[6] = (byte)(Configuration.MultiCarTracking ? 32 : 16);
            isi[9] = (byte)Configuration.Prefix;
            BitConverter.TryWriteBytes(new Span<byte>(isi, 10, 2), (ushort)Configuration.TrackingInterval);
            Packet.Put(isi, 12, 16, Configuration.AdminPass);
            Packet.Put(isi, 28, 16, Configuration.ProgramName);
            Send(isi);
            if (!version.Wait(seconds * 1000))
            {
                stream = null;
                client.Close();
                throw new TimeoutException("No IS_VER came from the LFS host");
            }
        }

        private void Receive(NetworkStream s)
        {
            try
            {
                while (true)
                {
                    byte[] head = new byte[4];
                    s.ReadExactly(head);
                    byte[] p = new byte[Math.Max((int)head[0], 4)];
                    head.CopyTo(p, 0);
                    s.ReadExactly(p, 4, p.Length - 4);
                    Dispatch(p);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            if (s == stream && State == HandlerState.Initialized)
            {
                Reconnect();
            }
        }

        private void Reconnect()
        {
            stream = null;
            for (int i = 0; Configuration.AutoReconnect && i < Configuration.ReconnectRetry; i++)
            {
                Thread.Sleep(1000);
                try
                {
                    Connect(10);
                    return;
                }
                catch (Exception e) when (e is SocketException || e is TimeoutException)
                {
                }
            }
            State = HandlerState.Closed;
        }

        private void Dispatch(byte[] p)
        {
            switch (p[1])
            {
                case 2: version.Set(); break;
                case 3: if (p[3] == 0) Send(new byte[] { 4, 3, 0, 0 }); break;
                case 11: LFSMessage?.Invoke(this, new Events.Message(p)); break;
                case 18: RaceTrackConnection?.Invoke(this, new Events.RaceTrackConnection(p)); break;
                case 19: RaceTrackConnectionLeave?.Invoke(this, new Events.RaceTrackConnectionLeave(p)); break;
                case 20: RaceTrackPlayerRename?.Invoke(this, new Events.RaceTrackPlayerRename(p)); break;
                case 21: RaceTrackPlayer?.Invoke(this, new Events.RaceTrackPlayer(p)); break;
                case 22: RaceTrackPlayerPits?.Invoke(this, new Events.RaceTrackPlayerPits(p)); break;
                case 23: RaceTrackPlayerLeave?.Invoke(this, new Events.RaceTrackPlayerLeave(p)); break;
                case 24: RaceTrackPlayerLap?.Invoke(this, new Events.RaceTrackPlayerLap(p)); break;
                case 25: RaceTrackPlayerSplitTime?.Invoke(this, new Events.RaceTrackPlayerSplitTime(p)); break;
                case 28: RaceTrackPlayerPitlane?.Invoke(this, new Events.RaceTrackPlayerPitlane(p)); break;
                case 32: RaceTrackPlayerFlag?.Invoke(this, new Events.RaceTrackPlayerFlag(p)); break;
                case 36: RaceTrackReorder?.Invoke(this, new Events.RaceTrackReorder()); break;
                case 46: ButtonClick?.Invoke(this, new Events.ButtonClick(p)); break;
            }
        }

        // Packets sent from several threads must not interleave
        private void Send(byte[] p)
        {
            p[0] = (byte)p.Length;
            lock (sendLock)
            {
                try
                {
                    stream?.Write(p, 0, p.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
            }
        }
    }

    // Fixed-size, zero-padded single-byte text fields
    internal static class Packet
    {
        public static void Put(byte[] p, int at, int size, string text)
        {
            byte[] bytes = Encoding.Latin1.GetBytes(text);
            Array.Copy(bytes, 0, p, at, Math.Min(bytes.Length, size - 1));
        }

        public static string Text(byte[] p, int at, int size)
        {
            int end = Array.IndexOf(p, (byte)0, at, Math.Min(size, p.Length - at));
            return Encoding.Latin1.GetString(p, at, (end < 0 ? Math.Min(size, p.Length - at) : end - at));
        }
    }
}
