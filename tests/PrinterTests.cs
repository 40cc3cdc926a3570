using System.Drawing;
using System.IO;
using System.Linq;
using EvveDex;
using Xunit;

[Collection("devices")]
public class PrinterTests
{
    readonly Devices devices;
    public PrinterTests(Devices devices) { this.devices = devices; }

    static readonly string[] Lines = { "订单 001", "可乐 3.00元", "谢谢惠顾" };

    // A 5 x 10 picture; PrintImg pads it to 6 columns and 16 rows, two bands of 8.
    static readonly string[] Picture = { "#....", ".#...", "....#", "..#..", ".....", "###..", ".....", ".....", "....#", "#...#" };
    /// <summary>
    /// Each row gains one blank column and six blank rows follow, giving 10 + 6 = 16 rows of 6
    /// columns.
    /// </summary>
    static readonly string[] Rows = Picture.Select(r => r + ".").Concat(Enumerable.Repeat("......", 6)).ToArray();

    static string MakePicture()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
        using (Bitmap bitmap = new Bitmap(5, 10))
        {
            for (int y = 0; y < 10; y++)
                for (int x = 0; x < 5; x++)
                    bitmap.SetPixel(x, y, Picture[y][x] == '#' ? Color.Black : Color.White);
            bitmap.Save(path);
        }
        return path;
    }

    Print_Proof Open(Device printer)
    {
        Print_Proof proof = new Print_Proof();
        proof.Open_COM(printer.Port, 9600, 8);
        return proof;
    }

    [Fact]
    public void Print_prints_every_line_then_cuts()
    {
        Print_Proof proof = Open(devices.Printer);
        try
        {
            Assert.Equal(new byte[] { 0x00 }, proof.Print_status());
            Assert.Equal("[status -> 00]", devices.Printer.Next());
            Assert.Equal(0, proof.Print(Lines));
            // Print first asks for status, and the three empty entries are bare line feeds before
            // the cut.
            Assert.Equal(new[] { "[status -> 00]" }.Concat(Lines).Concat(new[] { "", "", "", "[cut]" }), devices.Printer.Until("[cut]"));
        }
        finally { proof.CloseCOM(); }
    }

    [Fact]
    public void Print_with_black_mark_feeds_once_and_puts_the_picture_between_the_blocks()
    {
        Print_Proof proof = Open(devices.Printer);
        string picture = MakePicture();
        try
        {
            // With these arguments the paper and status queries come first, then one black mark
            // feed. The picture, after its line-spacing command, lands between the first line and
            // the rest.
            Assert.Equal(0, proof.Print(Lines, true, 2, picture));
            string[] expected = new[] { "[paper -> 12]", "[status -> 00]", "[black mark feed]", "", "", Lines[0], "[line spacing 0]" }
                .Concat(Rows).Concat(Lines.Skip(1)).Concat(new[] { "", "", "", "[cut]" }).ToArray();
            Assert.Equal(expected, devices.Printer.Until("[cut]"));
        }
        finally { proof.CloseCOM(); File.Delete(picture); }
    }

    [Fact]
    public void PrintImg_pads_the_picture_to_whole_bands()
    {
        Print_Proof proof = Open(devices.Printer);
        string picture = MakePicture();
        try
        {
            Assert.False(proof.PrintImg(picture + ".missing"));
            Assert.True(proof.PrintImg(picture));
            // 17 = one line-spacing entry + 16 rows.
            Assert.Equal(new[] { "[line spacing 0]" }.Concat(Rows), Enumerable.Range(0, 17).Select(i => devices.Printer.Next()));
        }
        finally { proof.CloseCOM(); File.Delete(picture); }
    }

    [Fact]
    public void Print_without_paper_prints_nothing()
    {
        Print_Proof proof = Open(devices.NoPaper);
        try
        {
            Assert.Equal(0x72, proof.Print(Lines, false, 1, null));
            Assert.Equal("[paper -> 72]", devices.NoPaper.Next());
            Assert.Equal("[paper -> 72]", devices.NoPaper.Next());
            Assert.Null(devices.NoPaper.Next(300));
        }
        finally { proof.CloseCOM(); }
    }
}
