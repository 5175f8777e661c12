// Stands in for the LFS host: listens for one InSim client, answers IS_ISI and the TINY requests
// from the connections and players that it holds, sends the packets that its caller names and
// turns each packet that the client sends into one readable line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LfsHost
{
    public class LfsHost
    {
        private readonly TcpListener listener;
        private readonly object sendLock = new object();
        private readonly Dictionary<byte, (string UserName, string PlayerName, bool Admin)> connections = new();
        private readonly Dictionary<byte, byte> players = new();
        private NetworkStream stream;
        private char prefix;

        // Each packet received from the client as one line; completed when the client is gone
        public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();
        public int Port { get; }

        public LfsHost(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Run) { IsBackground = true, Name = "LFS host" }.Start();
        }

        public void NewConnection(byte ucid, string userName, string playerName, bool admin)
        {
            lock (connections)
            {
                connections[ucid] = (userName, playerName, admin);
            }
            Send(Ncn(ucid, 0));
        }

        public void ConnectionLeave(byte ucid)
        {
            lock (connections)
            {
                connections.Remove(ucid);
                foreach (byte plid in players.Where(p => p.Value == ucid).Select(p => p.Key).ToList())
                {
                    players.Remove(plid);
                }
            }
            // The reason and remaining connection count that LFS sets in IS_CNL stay zero here.
            Send(Packet(19, ucid, 8));
        }

        public void Rename(byte ucid, string playerName)
        {
            lock (connections)
            {
                connections[ucid] = (connections[ucid].UserName, playerName, connections[ucid].Admin);
            }
            byte[] p = Packet(20, ucid, 36);
            Put(p, 4, 24, playerName);
            Send(p);
        }

        // IS_MSO: user type 2 for a text typed with the prefix, else 1
        public void Chat(byte ucid, string text)
        {
            string name;
            byte plid;
            lock (connections)
            {
                name = connections[ucid].PlayerName + " : ";
                plid = players.Where(p => p.Value == ucid).Select(p => p.Key).FirstOrDefault();
            }
            byte[] p = Packet(11, 0, 136);
            p[4] = ucid;
            p[5] = plid;
            p[6] = (byte)(text.StartsWith(prefix) ? 2 : 1);
            p[7] = (byte)Math.Min(name.Length, 127);
            Put(p, 8, 128, name + text);
            Send(p);
        }

        public void Click(byte ucid, byte clickId)
        {
            byte[] p = Packet(46, ucid, 8);
            p[4] = clickId;
            Send(p);
        }

        public void Join(byte ucid, byte plid)
        {
            lock (connections)
            {
                players[plid] = connections.ContainsKey(ucid) ? ucid : throw new KeyNotFoundException("no connection " + ucid);
            }
            Send(Npl(plid, 0));
        }

        public void Pits(byte plid)
        {
            Send(Packet(22, plid, 4));
        }

        public void Spectate(byte plid)
        {
            lock (connections)
            {
                players.Remove(plid);
            }
            Send(Packet(23, plid, 4));
        }

        public void Pitlane(byte plid, byte fact)
        {
            byte[] p = Packet(28, plid, 8);
            p[4] = fact;
            Send(p);
        }

        public void Split(byte plid, byte split)
        {
            byte[] p = Packet(25, plid, 16);
            p[12] = split;
            Send(p);
        }

        public void Lap(byte plid)
        {
            // IS_LAP goes out with zero lap and race times, laps done and flags, which LFS fills
            // in.
            Send(Packet(24, plid, 20));
        }

        public void Flag(byte plid, bool on, byte flag)
        {
            byte[] p = Packet(32, plid, 8);
            p[4] = (byte)(on ? 1 : 0);
            p[5] = flag;
            Send(p);
        }

        public void Reorder()
        {
            byte[] p;
            lock (connections)
            {
                p = Packet(36, (byte)players.Count, 36);
                players.Keys.Take(32).ToArray().CopyTo(p, 4);
            }
            Send(p);
        }

        public void Close()
        {
            listener.Stop();
            stream?.Close();
        }

        private void Run()
        {
            try
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    stream = client.GetStream();
                    while (true)
                    {
                        byte[] head = new byte[4];
                        stream.ReadExactly(head);
                        byte[] p = new byte[Math.Max((int)head[0], 4)];
                        head.CopyTo(p, 0);
                        stream.ReadExactly(p, 4, p.Length - 4);
                        Received.Add(Answer(p));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            Received.CompleteAdding();
        }

        // Answers what asks for an answer and describes the packet
        private string Answer(byte[] p)
        {
            // LFS carries out the messages, commands and buttons that a client sends. This stub
            // only answers IS_ISI and the TINY requests for connections and players, and turns
            // every packet into a line, so a /msg or /p_dt command has no effect here.
            switch (p[1])
            {
                case 1:
                    prefix = (char)p[9];
                    if (p[2] != 0)
                    {
                        byte[] ver = Packet(2, 0, 20);
                        ver[2] = p[2];
                        // The IS_VER reply always gives this fixed version, product and InSim
                        // version, not those of a running host.
                        Put(ver, 4, 8, "0.6B");
                        Put(ver, 12, 6, "S2");
                        ver[18] = 5;
                        Send(ver);
                    }
                    return String.Format("ISI admin={0} prefix={1} name={2} flags={3} interval={4}",
                        Text(p, 12, 16), prefix, Text(p, 28, 16), BitConverter.ToUInt16(p, 6), BitConverter.ToUInt16(p, 10));
                case 3:
                    lock (connections)
                    {
                        if (p[3] == 13)
                        {
                            foreach (byte ucid in connections.Keys)
                            {
                                Send(Ncn(ucid, p[2]));
                            }
                        }
                        if (p[3] == 14)
                        {
                            foreach (byte plid in players.Keys)
                            {
                                Send(Npl(plid, p[2]));
                            }
                        }
                    }
                    return String.Format("TINY {0} reqi={1}", p[3], p[2]);
                case 13:
                    return "MST " + Text(p, 4, 64);
                case 39:
                    return "MSX " + Text(p, 4, 96);
                case 14:
                    return String.Format("MTC ucid={0} {1}", p[4], Text(p, 8, p.Length - 8));
                case 45:
                    return String.Format("BTN ucid={0} id={1} L={2} T={3} W={4} H={5} style={6} {7}",
                        p[3], p[4], p[8], p[9], p[10], p[11], p[6], Text(p, 12, p.Length - 12));
                case 42:
                    return String.Format("BFN ucid={0} id={1} subt={2}", p[4], p[5], p[3]);
                default:
                    return String.Format("packet type={0} size={1}", p[1], p[0]);
            }
        }

        private byte[] Ncn(byte ucid, byte reqi)
        {
            byte[] p = Packet(18, ucid, 56);
            p[2] = reqi;
            lock (connections)
            {
                Put(p, 4, 24, connections[ucid].UserName);
                Put(p, 28, 24, connections[ucid].PlayerName);
                p[52] = (byte)(connections[ucid].Admin ? 1 : 0);
                p[53] = (byte)connections.Count;
            }
            // Every connection is flagged as remote here, while LFS sets this bit only for
            // connections that are not local.
            p[54] = 4;
            return p;
        }

        private byte[] Npl(byte plid, byte reqi)
        {
            // Only the PLID, UCID, player name and player count are filled in; the car, plate and
            // other fields that LFS sends in IS_NPL stay zero.
            byte[] p = Packet(21, plid, 76);
            p[2] = reqi;
            lock (connections)
            {
                p[4] = players[plid];
                Put(p, 8, 24, connections[players[plid]].PlayerName);
                p[73] = (byte)players.Count;
            }
            return p;
        }

        private static byte[] Packet(byte type, byte data, int size)
        {
            byte[] p = new byte[size];
            p[0] = (byte)size;
            p[1] = type;
            p[3] = data;
            return p;
        }

        private void Send(byte[] p)
        {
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

        private static void Put(byte[] p, int at, int size, string text)
        {
            byte[] bytes = Encoding.Latin1.GetBytes(text);
            Array.Copy(bytes, 0, p, at, Math.Min(bytes.Length, size - 1));
        }

        private static string Text(byte[] p, int at, int size)
        {
            int end = Array.IndexOf(p, (byte)0, at, size);
            return Encoding.Latin1.GetString(p, at, end < 0 ? size : end - at);
        }
    }
}
