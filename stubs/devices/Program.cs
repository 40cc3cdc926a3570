// Stand-ins for the two devices that the drivers talk to: the dispensing board and the receipt
// printer. Each runs on the far end of a socat pseudo-terminal pair, computes every reply from what
// it receives and prints each frame or command it gets. Not the real devices.
//
//   devices board PORT FITTED [EMPTY]   FITTED and EMPTY are slot lists such as 1-8,12
//   devices printer PORT [no-paper]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

static class Program
{
    static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        if (args.Length >= 3 && args[0] == "board")
            Board(Open(args[1]), Slots(args[2]), Slots(args.Length > 3 ? args[3] : ""));
        else if (args.Length >= 2 && args[0] == "printer")
            Printer(Open(args[1]), args.Length > 2 && args[2] == "no-paper");
        else
        {
            Console.Error.WriteLine("usage: devices board PORT FITTED [EMPTY] | devices printer PORT [no-paper]");
            return 2;
        }
        return 0;
    }

    static FileStream Open(string port)
    {
        var stream = new FileStream(port, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
        Console.WriteLine("ready on " + port);
        return stream;
    }

    static HashSet<int> Slots(string list)
    {
        var slots = new HashSet<int>();
        foreach (string part in list.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] ends = part.Split('-');
            for (int n = int.Parse(ends[0]); n <= int.Parse(ends[^1]); n++)
                slots.Add(n);
        }
        return slots;
    }

    static string Hex(IEnumerable<byte> bytes) => string.Join(" ", bytes.Select(b => b.ToString("X2")));

    static void Send(FileStream port, params byte[] data)
    {
        port.Write(data, 0, data.Length);
        port.Flush();
    }

    // Reads one byte; the program ends when the pair goes away.
    static int Next(FileStream port)
    {
        byte[] one = new byte[1];
        try { return port.Read(one, 0, 1) == 1 ? one[0] : -1; }
        catch (IOException) { return -1; }
    }

    // Frames are [board, 255-board, cmd, 255-cmd, a, b]; replies [board, 5D|5C, fault, drop, 00].
    static void Board(FileStream port, HashSet<int> fitted, HashSet<int> empty)
    {
        var frame = new List<byte>();
        for (int b; (b = Next(port)) >= 0;)
        {
            frame.Add((byte)b);
            if (frame.Count == 2 && frame[1] != 255 - frame[0] || frame.Count == 4 && frame[3] != 255 - frame[2])
            {
                Console.WriteLine("board: dropped " + Hex(frame.Take(1)));
                frame.RemoveAt(0);
                continue;
            }
            if (frame.Count < 6)
                continue;
            byte board = frame[0], cmd = frame[2];
            bool sensing = frame[4] == 0xAA && frame[5] == 0x55;
            byte[] reply = { board, 0x5D, 0x00, 0x00, 0x00 };
            if (cmd >= 1 && cmd <= 80)
            {
                if (!fitted.Contains(cmd))
                    reply[1] = 0x5C;
                else if (sensing && !empty.Contains(cmd))
                    reply[3] = 0xAA;
            }
            else if (cmd > 120 && cmd <= 200 && !fitted.Contains(cmd - 120))
                reply[1] = 0x5C;
            if (reply[1] == 0x5C)
                reply[2] = 0x40;  // motor open circuit, photo switch fine
            // 0x66 from board 0 with sensing on is the host's acknowledgement (SelectionManguage.resend).
            bool ack = cmd == 0x66 && board == 0 && sensing;
            bool known = cmd >= 1 && cmd <= 80 || cmd >= 100 && cmd <= 200;
            Console.WriteLine("board: got " + Hex(frame) + (ack ? " (acknowledgement)" : known ? " -> " + Hex(reply) : " (unknown)"));
            if (known && !ack)
                Send(port, reply);
            frame.Clear();
        }
    }

    // Prints text lines as decoded from GB2312, and each command in brackets.
    static void Printer(FileStream port, bool noPaper)
    {
        Encoding gb2312 = CodePagesEncodingProvider.Instance.GetEncoding("GB2312");
        var text = new List<byte>();
        for (int b; (b = Next(port)) >= 0;)
        {
            bool command = b == 0x1D || b == 0x10 || b == 0x1B;
            if (!command && b != '\n')
            {
                text.Add((byte)b);
                continue;
            }
            if (text.Count > 0 || b == '\n')
                Console.WriteLine(gb2312.GetString(text.ToArray()));
            text.Clear();
            if (!command)
                continue;
            switch (b.ToString("X2") + " " + Next(port).ToString("X2"))
            {
                case "1D 0C": Console.WriteLine("[black mark feed]"); break;
                case "1B 69": Console.WriteLine("[cut]"); break;
                case "1B 33": Console.WriteLine("[line spacing " + Next(port) + "]"); break;
                case "1D 72" when Next(port) == 0x31:
                    Console.WriteLine("[status -> 00]");
                    Send(port, 0x00);
                    break;
                case "10 04" when Next(port) == 0x04:
                    byte paper = noPaper ? (byte)0x72 : (byte)0x12;
                    Console.WriteLine("[paper -> " + paper.ToString("X2") + "]");
                    Send(port, paper);
                    break;
                case "1D 76" when Next(port) == 0x01: Band(port); break;
                case var other: Console.WriteLine("[unknown " + other + "]"); break;
            }
        }
    }

    // One band of a picture: wL wH, then w column bytes (bit 7 the top row), then 0A.
    static void Band(FileStream port)
    {
        int width = Next(port) + 256 * Next(port);
        byte[] columns = new byte[width];
        for (int i = 0; i < width; i++)
            columns[i] = (byte)Next(port);
        for (int row = 0; row < 8; row++)
            Console.WriteLine(new string(columns.Select(c => (c & (0x80 >> row)) != 0 ? '#' : '.').ToArray()));
        if (Next(port) != '\n')
            Console.WriteLine("[band without line feed]");
    }
}
