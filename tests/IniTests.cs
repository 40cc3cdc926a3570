/*
 * Round-trips values through Ini on a temporary file, including non-ASCII sections, keys and
 * values. It checks that rewriting a key replaces its value without touching other keys, and that
 * a missing key or a missing file reads as an empty string.
 */
using System.IO;
using EvveDex;
using Xunit;

public class IniTests
{
    [Fact]
    public void Writue_and_ReadValue_keep_keys_in_their_sections()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
        try
        {
            Ini ini = new Ini(path);
            ini.Writue("COM", "port", "COM3");
            ini.Writue("机器", "编号", "售货机 7");
            Assert.Equal("COM3", ini.ReadValue("COM", "port"));
            Assert.Equal("售货机 7", ini.ReadValue("机器", "编号"));

            ini.Writue("COM", "baud", "9600");
            ini.Writue("COM", "port", "COM4");
            Assert.Equal("COM4", ini.ReadValue("COM", "port"));
            Assert.Equal("9600", ini.ReadValue("COM", "baud"));
            Assert.Equal("售货机 7", ini.ReadValue("机器", "编号"));
            Assert.Equal("", ini.ReadValue("机器", "port"));
            Assert.Equal("", new Ini(path + ".none").ReadValue("COM", "port"));
        }
        finally { File.Delete(path); }
    }
}
