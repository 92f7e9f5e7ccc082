/*
 * Connects to a GM server over TCP, sends engine log messages to it, and turns the newline-ended
 * lines it sends back into Lua events. Load adds the Pump component to a host object and
 * reconnects to the saved ip. ReconnectServer opens the socket, saves the ip and subscribes OnLog;
 * DisconnectServer unsubscribes and closes. mSocket is the shared state: Pump polls it each frame
 * and OnLog writes to it, and either one drops it through DisconnectServer on an exception.
 */
using System;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace GM_TOOL
{
    public enum LOG_TYPE
    {
        None,
        Error,
        Warning,
        Note,
    }

    /// <summary>
    /// The GM tool's client: a TCP connection to the developer's GM server, at the address Lua
    /// gives and the port of the "port" setting. While connected, every log line goes to the
    /// server as "type TAB text" and each line the server sends, "eventId text", is raised as
    /// that Lua event. The settings are kept in PlayerPrefs; the last server is reconnected on Load.
    /// </summary>
    public static class TcpClient
    {
        public const int DefaultPort = 7999;

        static System.Net.Sockets.TcpClient mSocket;
        static Pump mPump;

        class Pump : MonoBehaviour
        {
            readonly StringBuilder mLine = new StringBuilder();

            void Update()
            {
                if (mSocket == null)
                {
                    return;
                }
                try
                {
                    // A read poll is true both when data waits and when the peer has closed, so
                    // true with nothing Available is taken as a closed connection.
                    if (mSocket.Client.Poll(0, SelectMode.SelectRead) && mSocket.Available == 0)
                    {
                        DisconnectServer();
                        return;
                    }
                    if (mSocket.Available == 0)
                    {
                        return;
                    }
                    // Reads only what has arrived so far, so a line may come over several frames;
                    // mLine keeps the unfinished part between Updates.
                    var buf = new byte[mSocket.Available];
                    int n = mSocket.GetStream().Read(buf, 0, buf.Length);
                    foreach (char c in Encoding.UTF8.GetString(buf, 0, n))
                    {
                        if (c != '\n')
                        {
                            mLine.Append(c);
                            continue;
                        }
                        // Example: "12 hello\r\n" fires event 12 with "hello"; "7" fires event 7
                        // with ""; a line whose first word is not an integer is dropped.
                        string line = mLine.ToString().TrimEnd('\r');
                        mLine.Length = 0;
                        int sp = line.IndexOf(' ');
                        int id;
                        if (int.TryParse(sp < 0 ? line : line.Substring(0, sp), out id))
                        {
                            LuaRgsEvent.Fire(id, sp < 0 ? "" : line.Substring(sp + 1));
                        }
                    }
                }
                catch (Exception e)
                {
                    DisconnectServer();
                    FWDebugUtil.Exception(e);
                }
            }
        }

        public static bool Connected
        {
            get { return mSocket != null && mSocket.Connected; }
        }

        public static void Load(GameObject host)
        {
            // Unity's null check also lets a destroyed Pump be replaced by a new one.
            if (!mPump)
            {
                mPump = host.AddComponent<Pump>();
            }
            string ip = LoadConfig("ip");
            if (!Connected && !string.IsNullOrEmpty(ip))
            {
                ReconnectServer(ip);
            }
        }

        public static void ReconnectServer(string ip)
        {
            // Closing any old connection first keeps OnLog subscribed at most once.
            DisconnectServer();
            int port;
            // A missing or non-numeric "port" setting falls back to DefaultPort.
            if (!int.TryParse(LoadConfig("port"), out port))
            {
                port = DefaultPort;
            }
            var socket = new System.Net.Sockets.TcpClient();
            try
            {
                // Waits up to 3000 ms; a timeout or refusal closes the new socket, logs the base
                // exception's message and leaves mSocket null.
                if (!socket.ConnectAsync(ip, port).Wait(3000))
                {
                    throw new TimeoutException("connect timed out");
                }
            }
            catch (Exception e)
            {
                socket.Close();
                FWDebugUtil.LogWarning("[GM] connect {0}:{1} failed: {2}", ip, port, e.GetBaseException().Message);
                return;
            }
            mSocket = socket;
            // The ip is saved only after a connection succeeds, so Load retries the last server
            // that worked.
            SaveConfig("ip", ip);
            Application.logMessageReceived += OnLog;
        }

        public static void DisconnectServer()
        {
            if (mSocket == null)
            {
                return;
            }
            Application.logMessageReceived -= OnLog;
            mSocket.Close();
            mSocket = null;
        }

        public static string LoadConfig(string key)
        {
            return PlayerPrefs.GetString("GM_" + key, null);
        }

        public static void SaveConfig(string key, string value)
        {
            PlayerPrefs.SetString("GM_" + key, value);
        }

        static void OnLog(string message, string stack, LogType type)
        {
            try
            {
                // Example: a warning gives "Warning\tsound not found: x\n", the LogType name, a
                // tab, the message.
                byte[] line = Encoding.UTF8.GetBytes(type + "\t" + message + "\n");
                mSocket.GetStream().Write(line, 0, line.Length);
            }
            catch (Exception)
            {
                // A failed write drops the connection.
                DisconnectServer();
            }
        }
    }
}
