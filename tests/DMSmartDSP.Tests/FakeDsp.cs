using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

// Plays the DSP (a DM-810 unless the test answers otherwise) on a loopback socket that DM_DEVICE_ENDPOINT points the
// FTDI stand-in at. What the app sent is read when the test pumps; the replies and the status stream are written by
// the device's own thread, on its own timing, as a device does.
// Frames both ways: 0x12, payload (0x12, 0x13, 0x7d escaped by 0x7d), checksum = sum / length, 0x13.
public sealed class FakeDsp : IDisposable
{
    /// <summary>
    /// Port 0: the system picks a free port, passed on through DM_DEVICE_ENDPOINT.
    /// </summary>
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    volatile Socket socket;
    volatile bool disposed;
    readonly ConcurrentQueue<byte[]> outgoing = new ConcurrentQueue<byte[]>();
    readonly Thread writer;
    readonly List<byte> frame = new List<byte>();
    bool inFrame, escaped;

    public readonly List<byte[]> received = new List<byte[]>();   // payloads the app sent, checksum removed
    public readonly List<byte> raw = new List<byte>();            // every byte the app sent
    public Func<byte[], byte[][]> answer;                         // the DSP's replies to each frame
    public volatile byte[] status;                                // the status frame streamed every 10 ms while connected (null: none)
    public string pin = "4321";

    public FakeDsp()
    {
        answer = Dm810;
        listener.Start();
        // The app reads the endpoint when it connects, so it must be set before that.
        Environment.SetEnvironmentVariable("DM_DEVICE_ENDPOINT", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        writer = new Thread(Write) { IsBackground = true };
        writer.Start();
    }

    public static byte[] Frame(params byte[] payload)
    {
        List<byte> f = new List<byte> { 0x12 };
        // The checksum is the integer mean of the payload: { 13, 2, 1 } sums to 16, 16 / 3 = 5. It
        // is escaped like the payload.
        foreach (byte b in payload.Append((byte)(payload.Sum(x => (int)x) / payload.Length)))
        {
            if (b == 0x12 || b == 0x13 || b == 0x7d)
                f.Add(0x7d);
            f.Add(b);
        }
        f.Add(0x13);
        return f.ToArray();
    }

    public void Send(params byte[] payload) => outgoing.Enqueue(Frame(payload));

    // The device's own timing: what is queued as soon as it is there, the status frame every 10 ms.
    void Write()
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!disposed)
        {
            // Read once, so a socket that Pump replaces or nulls meanwhile is not used halfway.
            Socket s = socket;
            try
            {
                // Queued replies go out before the status frame. With no socket they are dropped.
                while (outgoing.TryDequeue(out byte[] bytes))
                    s?.Send(bytes);
                byte[] stream = status;
                if (stream != null && s != null && clock.ElapsedMilliseconds >= 10)
                {
                    s.Send(Frame(stream));
                    clock.Restart();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
            Thread.Sleep(1);
        }
    }

    // Accepts the app's connection and reads what it sent, answering each whole frame.
    public void Pump()
    {
        // A new connection replaces the old one, as after a reconnect.
        if (listener.Pending())
        {
            socket?.Dispose();
            Socket accepted = listener.AcceptSocket();
            accepted.NoDelay = true;
            socket = accepted;
        }
        while (socket != null && socket.Connected && socket.Poll(0, SelectMode.SelectRead))
        {
            byte[] buf = new byte[4096];
            int n;
            try { n = socket.Receive(buf); } catch (SocketException) { n = 0; }
            // 0 bytes or an error means the app closed; Connected turns false.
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
        // 0x7d escapes only inside a frame.
        if (!escaped && b == 0x7d && inFrame) { escaped = true; return; }
        // An unescaped 0x12 starts over, dropping any partial frame.
        if (!escaped && b == 0x12) { inFrame = true; frame.Clear(); return; }
        if (!escaped && b == 0x13 && inFrame)
        {
            inFrame = false;
            // A frame needs at least one payload byte besides the checksum.
            if (frame.Count < 2)
                return;
            // The last byte, the checksum, is dropped without being checked.
            byte[] payload = frame.Take(frame.Count - 1).ToArray();
            received.Add(payload);
            // Replies are queued for the writer thread, not sent from here.
            foreach (byte[] reply in answer(payload))
                Send(reply);
            return;
        }
        escaped = false;
        if (inFrame)
            frame.Add(b);
    }

    // Runs frames until the condition holds (real time bound: the app and the reading run in one thread).
    public void Until(Func<bool> done, int ms = 5000)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            if (watch.ElapsedMilliseconds > ms)
                throw new TimeoutException("condition not met in " + ms + " ms");
            // The app's frame runs first, then whatever it sent is read and answered.
            Player.Frame();
            Pump();
            Thread.Sleep(1);
        }
    }

    public bool Connected => socket != null;

    public static byte[] Ascii(byte cmd, string text, params byte[] tail) => new[] { cmd }.Concat(Encoding.ASCII.GetBytes(text)).Concat(tail).ToArray();

    // A DM-810 on firmware v1.4.00: alive, PIN, its data for the load sequence, [0] for every other command.
    public byte[][] Dm810(byte[] p) => new[] { p[0] switch
    {
        0 => new byte[] { 3, 128 },
        17 => Ascii(1, pin.PadRight(StaticVars.cMaxPINLength, (char)0)),
        158 => Ascii(8, "DM-810/v1.4.00", 1),
        160 => Preset(p[1]),
        162 => new byte[] { 11 }.Concat(Enumerable.Range(0, 60).Select(i => (byte)(i % 15 == 6 ? 1 : 0))).ToArray(),
        159 => new byte[] { 3, 0 },
        15 => new byte[] { 13 },
        156 => Ascii(6, (p[1] == 0 ? "Src " : "Spk ") + (p[2] + 1)),
        157 => Ascii(7, "Mem " + (char)('A' + p[1])),
        _ => new byte[] { 0 },
    } };

    /// <summary>
    /// GainByte(2, 3) = 80 + 60 + 3 = 143.
    /// </summary>
    public static byte GainByte(int preset, int ch) => (byte)(80 + 30 * preset + ch);

    static byte[] Preset(int preset)
    {
        List<byte> d = new List<byte> { 9 };
        for (int ch = 0; ch < 5; ch++)
            d.AddRange(new byte[] { GainByte(preset, ch), 0, 0, 0, 0, 0, 0, 0 });
        for (int ch = 0; ch < 6; ch++)
        {
            d.AddRange(new byte[] { 255, 255, 0, 0, 0, 0, 0, 0, 0, 0 });
            d.AddRange(Enumerable.Range(0, 5).Select(i => (byte)(i == ch % 5 ? 1 : 0)));
            d.AddRange(ch == 1 ? new byte[] { 0, 0, 24, 24, 26, 0, 0, 0, 30, 0, 0, 0, 0, 0 } : new byte[] { 0, 0, 24, 24, 20, 0, 0, 0, 0x20, 0x4e, 0, 0, 0, 0 });   // output 2: 26-30 Hz crossover
            d.AddRange(Enumerable.Repeat((byte)128, 60));
            d.AddRange(new byte[] { 1, 0, 0, 0 });
            for (int i = 0; i < 2; i++)
                d.AddRange(new byte[] { 0xe8, 3, 0xe8, 3, 0, 0, 0, 0, 0, 0 });
            d.AddRange(Enumerable.Repeat((byte)0, 40));
            for (int i = 0; i < 20; i++)
                d.AddRange(new byte[] { 0xe8, 3 });
            d.AddRange(Enumerable.Repeat((byte)128, 20));
        }
        // Preset 3 carries three more bytes.
        if (preset == 3)
            d.AddRange(new byte[] { 0, 0, 0 });
        return d.ToArray();
    }

    // Status stream [5, input RTA x30, output RTA x30, ADS online, preset, AccuBass LEDs x6, MILC, levels x6 (L, R), last cmd ok, autoconnect, -, AC-BT24].
    public static byte[] Status(byte rta, byte preset, byte level, bool led, Func<int, byte> outputRta = null, bool ads = false)
    {
        List<byte> d = new List<byte> { 5 };
        d.AddRange(Enumerable.Repeat(rta, StaticVars.cMaxNumRTABands));
        d.AddRange(Enumerable.Range(0, StaticVars.cMaxNumRTABands).Select(outputRta ?? (i => rta)));
        d.AddRange(new byte[] { (byte)(ads ? 1 : 0), preset });
        // One flag fills all six AccuBass LEDs and the MILC byte.
        d.AddRange(Enumerable.Repeat((byte)(led ? 1 : 0), 7));
        d.AddRange(Enumerable.Repeat(level, 12));
        d.AddRange(new byte[] { 0, 0, 0, 0 });
        return d.ToArray();
    }

    public void Dispose()
    {
        disposed = true;
        // The writer stops before the socket closes under it.
        writer.Join();
        socket?.Dispose();
        listener.Stop();
        // Cleared so a later test doesn't reach the closed listener.
        Environment.SetEnvironmentVariable("DM_DEVICE_ENDPOINT", null);
    }
}
