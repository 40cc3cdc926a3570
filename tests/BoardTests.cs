using System.Threading;
using System.Threading.Tasks;
using DRADELOR;
using EvveDex;
using Xunit;

[Collection("devices")]
public class BoardTests
{
    readonly Devices devices;
    public BoardTests(Devices devices) { this.devices = devices; }

    (int, string) ChuHuo(int huodao, bool jian, string port = null)
    {
        string errstr = "";
        byte code = new huo_dao().chu_huo(port ?? devices.Board.Port, 1, huodao, jian, ref errstr);
        return (code, errstr);
    }

    [Fact]
    public void Dispense_of_a_stocked_slot_sees_the_drop()
    {
        Assert.Equal((0, "出货 正常 检测到出货"), ChuHuo(1, true));
    }

    [Fact]
    public void One_huo_dao_dispenses_twice()
    {
        huo_dao board = new huo_dao();
        string errstr = "";
        Assert.Equal(0, board.chu_huo(devices.Board.Port, 1, 1, true, ref errstr));
        Assert.Equal(0, board.chu_huo(devices.Board.Port, 1, 2, true, ref errstr));
        Assert.Equal("出货 正常 检测到出货", errstr);
    }

    [Fact]
    public void Dispense_faults_are_told_apart()
    {
        Assert.Equal((0x90, "出货 正常 未检测到出货"), ChuHuo(3, true));
        (int code, string text) = ChuHuo(20, true);
        Assert.Equal(0x90, code);
        Assert.StartsWith("出货 电机断路 光电开关正常", text);
        Assert.Equal((0x90, "COM口打开失败"), ChuHuo(1, true, "/nonexistent/port"));
    }

    [Fact]
    public void Slot_query_and_board_commands_give_their_texts()
    {
        Assert.Equal((0, "货道存在 正常"), ChuHuo(125, true));
        Assert.StartsWith("货道不存在 电机断路", ChuHuo(140, true).Item2);
        Assert.Equal("自检开 正常", ChuHuo(100, true).Item2);
        Assert.Equal("自检关 正常", ChuHuo(100, false).Item2);
        Assert.Equal("复位 正常", ChuHuo(101, true).Item2);
        Assert.Equal("重发 正常", ChuHuo(102, true).Item2);
        Assert.Equal("测试模式 ", ChuHuo(103, true).Item2);
    }

    [Fact]
    public void Shipment_status_and_resend_reach_the_board()
    {
        SelectionManguage board = new SelectionManguage();
        board.Open_COM(devices.Board.Port, 9600, 8);
        try
        {
            int status = -1;
            Assert.True(board.Shipment(1, 1, true, ref status));
            Assert.Equal(0, status);
            Assert.True(board.Shipment(1, 20, true, ref status));
            Assert.Equal(2, status);
            Assert.True(board.Shipment_status(1, 5, ref status));
            Assert.Equal(0, status);
            Assert.True(board.Shipment_status(1, 11, ref status));
            Assert.Equal(2, status);
            board.resend();
            Assert.True(devices.Board.Saw("got 00 FF 66 99 AA 55"));
        }
        finally { board.CloseCOM(); }
    }

    [Fact]
    public void Shipment_takes_no_late_reply_for_the_next_command()
    {
        SelectionManguage board = new SelectionManguage();
        board.Open_COM(devices.Wire.Port, 9600, 8);
        try
        {
            int status = -1;
            Assert.False(board.Shipment(1, 1, true, ref status));
            devices.Wire.Read(6);
            // This reply arrives after Shipment has given up. The second Shipment must still fail
            // rather than take it as its own answer, and the last Read drains that command's
            // frame.
            devices.Wire.Write(1, 0x5D, 0, 0xAA, 0);   // the reply comes after the wait
            Thread.Sleep(100);
            Assert.False(board.Shipment(1, 2, true, ref status));
            devices.Wire.Read(6);
        }
        finally { board.CloseCOM(); }
    }

    [Fact]
    public void Selections_gets_the_board_reply_or_fault()
    {
        Selections board = new Selections();
        board.Open_COM(devices.Board.Port, 9600, 8);
        try
        {
            string status = "";
            Assert.Equal(0, board.SelectionCom(0, 1, true, ref status));
            Assert.Equal("转动正常 检测到出货", status);
            Assert.Equal(0, board.SlotSeting(1, 5));   // no drop sensing, whatever the last command asked
            Assert.True(devices.Board.Saw("got 00 FF 68 97 05 FA"));
            Assert.Equal(0x5A, board.SelectionCom(0, 3, true, ref status));
            Assert.Equal("转动正常 未检测到出货", status);
            // Without drop sensing, fault byte 40 comes back as the return code.
            Assert.Equal(0x40, board.SelectionCom(0, 20, false, ref status));
            Assert.Equal("电机断路 光电开关正常", status);
            board.SelectionCom(120, 5, false);
            // Slot 5 is queried as 120 + 5 = 0x7D, and with sensing off the last two bytes are 55
            // AA rather than AA 55.
            Assert.True(devices.Board.Saw("got 00 FF 7D 82 55 AA"));
            Thread.Sleep(200);   // the reply is read before the port closes
        }
        finally { board.CloseCOM(); }
    }

    [Fact]
    public void Selections_reads_the_next_reply_whole_after_a_lost_byte()
    {
        Selections board = new Selections();
        board.Open_COM(devices.Wire.Port, 9600, 8);
        try
        {
            board.SelectionCom(0, 1, false);
            devices.Wire.Read(6);
            // Only 4 of the 5 reply bytes reach the driver. The next command must return fault 40
            // from its own full reply, not a mix of the stale bytes and the new ones.
            devices.Wire.Write(0, 0x5D, 0, 0);   // the reply's last byte is lost
            Thread.Sleep(100);
            string status = "";
            // This runs on the pool because SelectionCom blocks until the reply the test writes
            // below.
            Task<int> command = Task.Run(() => board.SelectionCom(0, 20, false, ref status));
            devices.Wire.Read(6);
            devices.Wire.Write(0, 0x5C, 0x40, 0, 0);
            Assert.Equal(0x40, command.Result);
        }
        finally { board.CloseCOM(); }
    }
}
