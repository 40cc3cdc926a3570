using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

/// <summary>
/// One stand-in of stubs/devices on the far end of a socat pair; Port is the driver's end. With no
/// args the test itself plays the device on the far end, through Read and Write.
/// </summary>
public sealed class Device : IDisposable
{
    public readonly string Port;
    readonly Process socat, stub;
    readonly FileStream wire;
    readonly BlockingCollection<string> lines = new BlockingCollection<string>();

    public Device(string dir, string name, string args)
    {
        Port = Path.Combine(dir, name);
        string far = Port + "-far";
        socat = Process.Start("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={far}");
        for (int i = 0; i < 100 && !File.Exists(far); i++)
            Thread.Sleep(20);
        if (args == null)
        {
            wire = new FileStream(far, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
            return;
        }
        var info = new ProcessStartInfo("dotnet", $"{AppContext.BaseDirectory}devices.dll {args.Replace("PORT", far)}")
        { RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.UTF8 };
        stub = Process.Start(info);
        stub.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
        stub.BeginOutputReadLine();
        Assert.StartsWith("ready on", Next());
    }

    /// <summary>The next line the stand-in printed, or null after the wait (5 s).</summary>
    public string Next(int wait = 5000) => lines.TryTake(out string line, wait) ? line : null;

    /// <summary>The lines printed from now on, up to the one that holds the text.</summary>
    public List<string> Until(string text)
    {
        var got = new List<string>();
        for (string line; !(got.Count > 0 && got[^1].Contains(text)) && (line = Next()) != null;)
            got.Add(line);
        return got;
    }

    public byte[] Read(int count)
    {
        byte[] data = new byte[count];
        for (int n = 0; n < count;)
            n += wire.Read(data, n, count - n);
        return data;
    }

    public void Write(params byte[] data) => wire.Write(data, 0, data.Length);

    /// <summary>Reads on until a line holds the text; false if none does within 5 s of the last.</summary>
    public bool Saw(string text)
    {
        List<string> got = Until(text);
        return got.Count > 0 && got[^1].Contains(text);
    }

    public void Dispose()
    {
        wire?.Dispose();
        socat.Kill();   // the stand-in ends by itself when its port goes away
        if (stub != null && !stub.WaitForExit(2000))
            stub.Kill();
    }
}

/// <summary>The board and the printers, started once for all tests of the "devices" collection.</summary>
public sealed class Devices : IDisposable
{
    public const string Slots = "1-10 3";   // slots 1-10 are fitted, and 3 of them is empty
    readonly string dir = Directory.CreateTempSubdirectory("devices").FullName;
    public readonly Device Board, Printer, NoPaper, Wire;

    public Devices()
    {
        // The drivers' serial events run on the thread pool while their callers poll with fixed
        // timeouts; with other tests running beside them, a pool that grows slowly misses those.
        ThreadPool.SetMinThreads(16, 16);
        Board = new Device(dir, "board", "board PORT " + Slots);
        Printer = new Device(dir, "printer", "printer PORT");
        NoPaper = new Device(dir, "nopaper", "printer PORT no-paper");
        Wire = new Device(dir, "wire", null);
    }

    public void Dispose()
    {
        Board.Dispose();
        Printer.Dispose();
        NoPaper.Dispose();
        Wire.Dispose();
        Directory.Delete(dir, true);
    }
}

[CollectionDefinition("devices")]
public class DevicesCollection : ICollectionFixture<Devices> { }
