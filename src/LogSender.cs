/*
 * Keeps at most one TCP connection to a log monitor and writes log lines to it. Init parses the
 * saved ip and port and reconnects only when they changed or no stream is open; Reconnect closes
 * any old connection first and waits up to one second. Send, which _l calls for each line, writes
 * under the lock that guards the connection; a failed write closes it, and later lines are dropped
 * until Init or Reconnect connects again.
 */
using System;
using System.Net.Sockets;
using System.Text;
using LitJson;
using UnityEngine;

// Sends the log's lines over TCP to the monitor saved in PlayerPrefs "monitor" ({"ip","port"}).
public class LogSender
{
    public static readonly LogSender Instance = new LogSender();
    private readonly object sync = new object();
    private TcpClient client;
    private NetworkStream stream;
    private string ip;
    private int port;

    public void Init()
    {
        string json = PlayerPrefs.GetString("monitor", "");
        if (_v.isEmpty(json))
        {
            return;
        }
        string newIp;
        int newPort;
        try
        {
            JsonData data = JsonMapper.ToObject(json);
            newIp = (string)data["ip"];
            newPort = (int)data["port"];
        }
        catch (Exception e)
        {
            // A bad or incomplete setting leaves the previous endpoint and connection as they
            // were.
            _l.e("monitor error:" + e.Message);
            return;
        }
        if (stream != null && newIp == ip && newPort == port)
        {
            return;
        }
        ip = newIp;
        port = newPort;
        Reconnect();
    }

    public void Reconnect()
    {
        Dispose();
        if (_v.isEmpty(ip))
        {
            return;
        }
        TcpClient c = new TcpClient();
        try
        {
            // A timeout makes Wait return false and becomes an exception, so every failure,
            // refused connections included, closes the new client in the catch.
            if (!c.ConnectAsync(ip, port).Wait(1000) || !c.Connected)
            {
                throw new TimeoutException();
            }
            lock (sync)
            {
                client = c;
                stream = c.GetStream();
            }
            _l.l("LogSender connected {0}:{1}", ip, port);
        }
        catch (Exception)
        {
            c.Close();
            _l.w("LogSender connect fail " + ip + ":" + port);
        }
    }

    internal void Send(string line)
    {
        lock (sync)
        {
            if (stream == null)
            {
                return;
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
                stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                Close();
            }
        }
    }

    private void Close()
    {
        stream = null;
        if (client != null)
        {
            client.Close();
            client = null;
        }
    }

    public void Dispose()
    {
        lock (sync)
        {
            Close();
        }
    }
}
