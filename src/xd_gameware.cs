using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Device and platform helpers.
/// </summary>
public static class xd_gameware
{
    // The app's data path, under which the packaged assets lie ("!assets/").
    public static string dataPath
    {
        get { return Application.dataPath; }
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

    static readonly long s_StartTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    // The current time in seconds: the Unix time of the start, advanced by the game clock.
    public static int GetCurTime()
    {
        return (int)(s_StartTime + (long)Time.unscaledTime);
    }

    // A writable folder, with a trailing separator.
    public static string GetCachePath()
    {
        return Application.temporaryCachePath + "/";
    }

    public static string GetDeviceID()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    // The device id in the form AdMob names test devices: the MD5 of the device id, in upper-case hex.
    public static string DeviceIdForAdmob
    {
        get { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(GetDeviceID()))); }
    }

    // The language of the system, as the texts' folder names it.
    public static string GetCurLang()
    {
        return GameUpdater.IsCN() == 1 ? "zh_cn" : "en_us";
    }

    // Bills (purchase receipts) not yet confirmed, one file each, named by the bill's id.
    static string BillDir
    {
        get { return Application.persistentDataPath + "/bills/"; }
    }

    // Keeps the receipt until it is deleted; returns the bill's id (the MD5 of the receipt).
    public static string AddBill(string receipt)
    {
        string id = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(receipt))).ToLowerInvariant();
        Directory.CreateDirectory(BillDir);
        File.WriteAllText(BillDir + id, receipt);
        return id;
    }

    public static void DeleteBill(string bill)
    {
        if (!string.IsNullOrEmpty(bill) && File.Exists(BillDir + bill))
        {
            File.Delete(BillDir + bill);
        }
    }

    // Sends every kept bill again as the event of a purchase (IAP_RST_OK with its id and receipt).
    public static void CheckBill()
    {
        if (!Directory.Exists(BillDir))
        {
            return;
        }
        foreach (string file in Directory.GetFiles(BillDir))
        {
            M5UI2DParent.CallOnEvent("IAP_RST_OK", Path.GetFileName(file), File.ReadAllText(file));
        }
    }
}
