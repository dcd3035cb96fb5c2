using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>A port knocking sequence to send to a host: its knocks, the pause between them, how much to log.</summary>
    public class PortKnockInfo
    {
        public string Host { get; set; }

        public PortKnock[] Knocks { get; set; }

        /// <summary>Pause between two knocks, in milliseconds.</summary>
        public int Interval { get; set; }

        public InternetProtocol Protocol { get; set; }

        /// <summary>0: nothing logged; 1: the sequence; 2 and more: each knock.</summary>
        public int VerboseLevel { get; set; }
    }

    /// <summary>
    /// Sends port knocking sequences: a TCP knock is a connection attempt (its SYN), a UDP knock an empty datagram,
    /// sent in the knocks' order with the sequence's pause between them. The sequence runs in the background;
    /// <see cref="SequenceCompleted"/> tells when the last one is sent (the waiting window watches it).
    /// </summary>
    public static class PortKnockManager
    {
        private const int TcpKnockTimeout = 200;
        private static int running;

        public static bool SequenceCompleted => Volatile.Read(ref running) == 0;

        public static void Knock(PortKnockInfo info)
        {
            if (info == null || string.IsNullOrWhiteSpace(info.Host) || info.Knocks == null || info.Knocks.Length == 0)
            {
                return;
            }

            Interlocked.Increment(ref running);
            var thread = new Thread(() =>
            {
                try
                {
                    Run(info);
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug("Port knocking on " + info.Host + " failed: " + ex.Message);
                }
                finally
                {
                    Interlocked.Decrement(ref running);
                }
            })
            {
                IsBackground = true,
                Name = "PortKnock",
            };
            thread.Start();
        }

        private static void Run(PortKnockInfo info)
        {
            string host = info.Host.Trim();
            PortKnock[] knocks = info.Knocks.Where(k => k != null && k.Port > 0 && k.Port <= 65535).OrderBy(k => k.SortPriority).ToArray();
            if (info.VerboseLevel > 0)
            {
                LogManager.LogDebug("Port knocking on " + host + ": " + string.Join(", ", knocks.Select(k => k.ToString())));
            }

            for (int i = 0; i < knocks.Length; i++)
            {
                if (i > 0 && info.Interval > 0)
                {
                    Thread.Sleep(info.Interval);
                }

                PortKnock knock = knocks[i];
                if (knock.ProtocolType == PortKnockProtocolType.Udp)
                {
                    KnockUdp(host, knock.Port);
                }
                else
                {
                    KnockTcp(host, knock.Port);
                }

                if (info.VerboseLevel > 1)
                {
                    LogManager.LogDebug("Port knock sent to " + host + " " + knock);
                }
            }
        }

        private static void KnockTcp(string host, int port)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    IAsyncResult result = client.BeginConnect(host, port, null, null);
                    if (result.AsyncWaitHandle.WaitOne(TcpKnockTimeout) && client.Client != null)
                    {
                        client.EndConnect(result);
                    }
                }
                catch (SocketException)
                {
                    // A knocked port is normally closed: the attempt itself is the knock.
                }
            }
        }

        private static void KnockUdp(string host, int port)
        {
            using (var client = new UdpClient())
            {
                try
                {
                    client.Send(new byte[0], 0, host, port);
                }
                catch (SocketException)
                {
                }
            }
        }
    }
}
