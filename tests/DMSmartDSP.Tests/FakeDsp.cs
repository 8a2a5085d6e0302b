using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

// Plays the DSP on a loopback socket that DM_DEVICE_ENDPOINT points the FTDI stand-in at.
// Frames both ways: 0x12, payload (0x12, 0x13, 0x7d escaped by 0x7d), checksum = sum / length, 0x13.
public sealed class FakeDsp : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    Socket socket;
    readonly List<byte> frame = new List<byte>();
    bool inFrame, escaped;

    public readonly List<byte[]> received = new List<byte[]>();   // payloads the app sent, checksum removed
    public readonly List<byte> raw = new List<byte>();            // every byte the app sent
    public Func<byte[], byte[][]> answer = p => new byte[0][];     // the DSP's replies to each frame

    public FakeDsp()
    {
        listener.Start();
        Environment.SetEnvironmentVariable("DM_DEVICE_ENDPOINT", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
    }

    public static byte[] Frame(params byte[] payload)
    {
        List<byte> f = new List<byte> { 0x12 };
        foreach (byte b in payload.Append((byte)(payload.Sum(x => (int)x) / payload.Length)))
        {
            if (b == 0x12 || b == 0x13 || b == 0x7d)
                f.Add(0x7d);
            f.Add(b);
        }
        f.Add(0x13);
        return f.ToArray();
    }

    public void Send(params byte[] payload) => socket.Send(Frame(payload));

    public void SendRaw(params byte[] bytes) => socket.Send(bytes);

    // Accepts the app's connection and reads what it sent, answering each whole frame.
    public void Pump()
    {
        if (listener.Pending())
        {
            socket?.Dispose();
            socket = listener.AcceptSocket();
            socket.NoDelay = true;
        }
        while (socket != null && socket.Connected && socket.Poll(0, SelectMode.SelectRead))
        {
            byte[] buf = new byte[4096];
            int n;
            try { n = socket.Receive(buf); } catch (SocketException) { n = 0; }
            if (n == 0)
            {
                socket.Dispose();
                socket = null;
                return;
            }
            for (int i = 0; i < n; i++)
                Take(buf[i]);
        }
    }

    void Take(byte b)
    {
        raw.Add(b);
        if (!escaped && b == 0x7d && inFrame) { escaped = true; return; }
        if (!escaped && b == 0x12) { inFrame = true; frame.Clear(); return; }
        if (!escaped && b == 0x13 && inFrame)
        {
            inFrame = false;
            if (frame.Count < 2)
                return;
            byte[] payload = frame.Take(frame.Count - 1).ToArray();
            received.Add(payload);
            foreach (byte[] reply in answer(payload))
                Send(reply);
            return;
        }
        escaped = false;
        if (inFrame)
            frame.Add(b);
    }

    // Runs frames until the condition holds (real time bound: the app and this socket run in one thread).
    public void Until(Func<bool> done, int ms = 5000)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            if (watch.ElapsedMilliseconds > ms)
                throw new TimeoutException("condition not met in " + ms + " ms");
            Player.Frame();
            Pump();
            Thread.Sleep(1);
        }
    }

    public bool Connected => socket != null;

    public void Dispose()
    {
        socket?.Dispose();
        listener.Stop();
        Environment.SetEnvironmentVariable("DM_DEVICE_ENDPOINT", null);
    }
}
