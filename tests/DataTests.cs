/*
 * Checks the helpers that need no device: ENCRYPT round trips and tamper detection on 12-byte
 * frames, Type_conversion's number, text and GB2312 padding conversions, and the RandomPWD key
 * generator.
 */
using System.Linq;
using System.Text;
using EvveDex;
using Xunit;

public class DataTests
{
    [Fact]
    public void Encrypt_then_decryption_gives_the_frame_back()
    {
        // 256 frames reach all three data_change/data_recover pairs.
        for (int n = 0; n < 256; n++)
        {
            // The bytes depend on both n and k, so each pass gives a different frame. Only the
            // first 10 bytes are compared, and the last two are left to encrypt_data.
            byte[] plain = Enumerable.Range(0, 10).Select(k => (byte)(n * 37 + k * k * 11 + n * k)).ToArray();
            byte[] frame = new byte[12];
            plain.CopyTo(frame, 0);
            new ENCRYPT().encrypt_data(frame);
            Assert.Equal(1, new ENCRYPT().decryption(frame));
            Assert.Equal(plain, frame.Take(10).ToArray());
        }
    }

    [Fact]
    public void Decryption_refuses_a_changed_frame()
    {
        byte[] frame = new byte[12] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 0, 0 };
        new ENCRYPT().encrypt_data(frame);
        // Flipping one bit of byte 4 after encryption must make decryption return 0 instead of 1.
        frame[4] ^= 0x10;
        Assert.Equal(0, new ENCRYPT().decryption(frame));
    }

    [Fact]
    public void Type_conversion_turns_numbers_and_bytes_into_text()
    {
        byte[] three = Type_conversion.intToByte(0x123456);
        Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, three);
        Assert.Equal(0x123456, Type_conversion.bytesToInt(three));
        Assert.Equal("1 26 255", Type_conversion.ByteToString(new byte[] { 1, 26, 255 }));
        Assert.Equal("01 1a ff", Type_conversion.ByteToString16(new byte[] { 1, 26, 255 }));
    }

    [Fact]
    public void FillStr_puts_each_Chinese_character_on_an_even_position()
    {
        Encoding gb = Encoding.GetEncoding("gb2312");
        // "a 中b 文" is 8 GB2312 bytes: a space after each single-byte character puts the two-byte
        // characters at offsets 2 and 6, and 56 spaces pad the result to 64. An empty string gives
        // 64 spaces.
        byte[] filled = Type_conversion.FillStr("a中b文");
        Assert.Equal(64, filled.Length);
        Assert.Equal(gb.GetBytes("a 中b 文").Concat(Enumerable.Repeat((byte)0x20, 56)).ToArray(), filled);
        Assert.Equal(Enumerable.Repeat((byte)0x20, 64), Type_conversion.FillStr(""));
    }

    [Fact]
    public void RandomPWD_gives_key_bytes_with_the_ID_among_them()
    {
        // Randoms draws new values on each call, so the checks repeat 50 times.
        for (int n = 0; n < 50; n++)
        {
            byte[] key = RandomPWD.Randoms(7, 8);
            Assert.Equal(8, key.Length);
            Assert.Contains((byte)7, key);
            Assert.DoesNotContain(key, b => b == 0 || b == 255);
            Assert.InRange(RandomPWD.Randoms(), 1, 99);
        }
    }
}
