global using peltatro = xd_gameware;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// Device and platform helpers. The code reaches them under two names, xd_gameware and
/// peltatro; both are this class, so the two share one clock and one set of paths.
/// </summary>
public static class xd_gameware
{
    // The app's data path, under which the packaged assets lie ("!assets/").
    public static string dataPath
    {
        get { return Application.dataPath; }
    }

    // The device clock in whole seconds (Unix time).
    public static int GetCurTime()
    {
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>
    /// Sends a UDP probe to "ip:port" and waits up to timeoutMs for the reply; returns the
    /// round-trip time in ms (at least 1), or 0 when nothing came back.
    /// </summary>
    public static int MyPingByUDP(string ipPort, int timeoutMs)
    {
        try
        {
            var ss = ipPort.Split(new char[] { ':' }, 2);
            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = timeoutMs;
                udp.Connect(ss[0], int.Parse(ss[1]));
                byte[] probe = BitConverter.GetBytes(Environment.TickCount);
                var sw = Stopwatch.StartNew();
                udp.Send(probe, probe.Length);
                IPEndPoint from = null;
                udp.Receive(ref from);
                return Math.Max(1, (int)sw.ElapsedMilliseconds);
            }
        }
        catch (Exception)
        {
            return 0;
        }
    }
}
