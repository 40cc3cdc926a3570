/*
 * Drives a channel board over a serial port. chu_huo opens the named port at 9600 baud and 8 data
 * bits, sends a 6-byte frame addressed to the board and then a 6-byte channel command, and polls
 * until the reply stops growing. It then closes the port and turns the 5-byte reply into a text
 * message and a byte status code. com_open and com_close bracket each call and share the one
 * SerialPort field, which is reconfigured and reopened every time. du_com2 is the DataReceived
 * handler attached on open, with du as its reentrancy flag; chu_huo detaches it before sending the
 * command so that the reply is read by polling.
 */
using System;
using System.IO.Ports;

namespace DRADELOR
{
    public class huo_dao
    {
        /// <summary>
        /// Settings go in before Open; parity and stop bits keep the SerialPort defaults. If Open
        /// throws, for example on a busy or unknown port name, the message is printed, false is
        /// returned and no handler is attached.
        /// </summary>
        private   bool com_open(string  kou)   //将解释器所在的计算机的COM端口打开
        {
            try
            {
                du = false;
                com_port_huo_dao.BaudRate = 9600;
                com_port_huo_dao.DataBits = 8;
                com_port_huo_dao.PortName = kou;
                com_port_huo_dao.Open();
                com_port_huo_dao.DataReceived += new SerialDataReceivedEventHandler(du_com2);
                return true;
            }
            catch (Exception e) { System.Console.WriteLine(e.Message); return false; }
        }
        private  void com_close()//将解释器所在的计算机的COM端口关闭
        {
            du = false;
            // A new delegate for the same method and instance compares equal, so this detaches the
            // handler added in com_open, and does nothing if chu_huo already removed it.
            com_port_huo_dao.DataReceived -= new SerialDataReceivedEventHandler(du_com2);
            try
            {
                // Close errors are swallowed so this can also run from chu_huo's error path.
                com_port_huo_dao.Close();
            }
            catch   { }
        }

        SerialPort com_port_huo_dao = new SerialPort();
        bool du = false;
        byte[] huodao_data = null;
        void  du_com2(object sender, SerialDataReceivedEventArgs e)
        {
            // Skips events that arrive while an earlier event is still draining the port.
            if (du == true) return;
            du = true;

            
            try
            {
                int num = com_port_huo_dao.BytesToRead;// 串口缓冲数据的字节数

                // Busy-waits with no sleep: the counter restarts whenever the buffered byte count
                // changes, so it ends only after about 168 identical readings in a row.
                for (int i = 0; i < 168; i++)
                {                   
                    if (com_port_huo_dao.BytesToRead != num)
                    {
                        num = com_port_huo_dao.BytesToRead;
                        i = 0;
                    }
                }

                if (num > 0)
                {
                    byte[] data = new byte[num];

                    // Reading removes these bytes from the receive buffer.
                    com_port_huo_dao.Read(data, 0, num);
                    
                }
            }

            catch (Exception  e2) {   
                Console.WriteLine(e2.Message);
            }
            // Cleared outside the try so an exception cannot leave later events blocked.
            du = false;

        }

        /// <summary>
        /// Formats each byte as two uppercase hex digits plus a space, so {0x01, 0xAB} gives "01 AB
        /// " with a trailing space; null gives an empty string.
        /// </summary>
        static string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2") + " ";
                }
            }
            return returnStr;
        }


        /// <summary>
        /// 控制货道
        ///
        /// </summary>
        /// <param name="com_kou">COM口:COM1 COM2 ….</param>
        /// <param name="zhu">板号:16号机可能为2-17,</param>
        /// <param name="huodao">货道号:通道号:0-80</param>
        /// <param name="jian">是否检测</param>
        /// <param name="errstr">返回值：执行结果</param>
        public byte chu_huo(string com_kou, int zhu, int huodao, bool jian, ref string errstr)
        {

            // True only when the reply reports success and, for a checked sale, the drop was not
            // reported missing; it decides between return 0 and an error code.
            bool xiao_ye = false;//起到消耗货道Flag执行完后关闭的动作
            
            // Stays 0xff unless copied from reply byte 2.
            byte err_code = 0xff;
            huodao_data = null;
            // On failure huodao_data is still null, so the return logic below yields 0x90.
            if (com_open(com_kou) == false)
            {
                   errstr = "COM口打开失败";
                    xiao_ye  =false;
                    
            }
            else
            {
                try
                {
                    // First frame: board number, its complement, then fixed bytes. For zhu=2 it is
                    // {2, 253, 100, 155, 85, 170}.
                    byte[] write_data = new byte[6];
                    write_data[0] = (byte)zhu;
                    write_data[1] = (byte)(255 - write_data[0]);
                    write_data[2] = 100;
                    write_data[3] = 155;
                    write_data[4] = 85;
                    write_data[5] = 170;

                    this.com_port_huo_dao.Write(write_data, 0, write_data.Length);
                    // Gives the board 360 ms after the first frame before the channel command.
                    System.Threading.Thread.Sleep(360);
                    // For zhu=2, huodao=5 and jian true this builds {2, 253, 5, 250, 170, 85};
                    // with jian false the last two bytes swap to 85, 170.
                    write_data = new byte[6];
                    write_data[0] = (byte)zhu;
                    write_data[1] = (byte)(255 - write_data[0]);
                    write_data[2] = (byte)huodao;
                    write_data[3] = (byte)(255 - write_data[2]);
                    if (jian == true)
                    {
                        write_data[4] = 170;
                        write_data[5] = 85;
                    }
                    else
                    {
                        write_data[4] = 85;
                        write_data[5] = 170;
                    }

                     huodao_data = null;
                     
                    // Drops anything the board sent after the first frame so it cannot mix with
                    // the reply to the command.
                    this.com_port_huo_dao.DiscardInBuffer();
                    com_port_huo_dao.DataReceived -= new SerialDataReceivedEventHandler(du_com2);
                    this.com_port_huo_dao.Write(write_data, 0, write_data.Length);

                    System.Threading.Thread.Sleep(8);
                    //尽量先延时至通讯板发送完数据
                    //这里先等待，如果两次查询结果数据相同，那么就退出循环
                    int num = 0;
                    // Waits in 1 ms sleeps, at least about 12 seconds in total, for the first
                    // reply byte; if none arrives the result is a timeout.
                    for (int i = 0; i < 12000; i++)
                    {
                        System.Threading.Thread.Sleep(1);
                        if (this.com_port_huo_dao.BytesToRead > 0)
                            break;
                    }

                    num = com_port_huo_dao.BytesToRead;
                    // Restarts on every change in byte count; after a reset i becomes 1, so about
                    // four more unchanged 1 ms polls end the wait.
                    for (int i = 0; i < 5; i++)
                    {
                        if (com_port_huo_dao.BytesToRead != num)
                        {
                            num = com_port_huo_dao.BytesToRead;
                            i = 0;
                        }
                        System.Threading.Thread.Sleep(1);
                    }

                    if (num > 0)
                    {
                        huodao_data  = new byte[num];

                        com_port_huo_dao.Read(huodao_data, 0, num);

                    }
                   
                    // Closes the port before parsing, so later index errors cannot leave it open.
                    com_close();
                    if (this.huodao_data == null) { errstr = "货道超时"; return 0x81; }
                    if (huodao_data.Length != 5) { errstr = "通讯异常"; return 0x82; }



                    try
                    {
                        err_code = this.huodao_data[2];
                    }
                    catch { }



                    // 0x5d marks success and 0x5c a fault report; any other value leaves errstr as
                    // the caller passed it.
                    if (huodao_data[1] == 0x5d)
                    {
                        errstr = "正常";
                        xiao_ye = true;
                    }
                    else
                        if (huodao_data[1] == 0x5c)
                    {
                     

                        // The high nibble of byte 2 is the motor and MOS status, the low nibble
                        // the photo switch status. For byte 0x41, case 4 (motor open circuit) is
                        // followed by low case 1.
                        switch ( huodao_data[2]>> 4)
                        {

                            case 0:

                                errstr = "电机和MOS管正常";
                                break;
                            case 1:
                                errstr ="P型MOS管有短路的";
                                break;
                            case 2:
                                errstr = "N型MOS管有短路的";
                                break;
                            case 3:
                                errstr = "电机短路";
                                break;
                            case 4:
                                errstr = "电机断路";
                                break;
                            case 5:
                                errstr = "电机转动超时";
                                break;
                            default :errstr = "电机和MOS管未知";
                                break;

                        }

                        switch (huodao_data[2] & 0x0f  )
                        {

                            case 0:

                                errstr = errstr + " 光电开关正常";
                                break;
                            case 1:
                                errstr = errstr + " 光电开关在没有发射的情况下也有信号输出";
                                break;
                            case 2:
                                errstr = errstr  +" 发射有改变的时候 也没有信号输出";
                                break; 
                            case 3:
                                errstr =errstr +" 出货时一直有输出信号 不能判断好坏";
                                break;

                            default:
                                errstr = errstr + " 光电开关未知";
                                break;
                        
                        }
                        // The hex dump is appended with no separator.
                        errstr = errstr + byteToHexStr(huodao_data);
                   
                    }
                    



                
                    // Channels 1–80 are sales; 100–103 and 121–200 are control commands that only
                    // change the message prefix.
                    if (huodao >= 1 && huodao <= 80)
                    {
                        errstr = "出货 " + errstr;
                        

                        if (jian == true)
                        {

                            // 0xAA reports a detected drop and 0x00 none. Any other value changes
                            // neither the text nor the flag.
                            if (huodao_data[3] == 0xAA)
                            {
                                errstr = errstr + " 检测到出货";
                            }
                            else
                                if (huodao_data[3] == 0x00)
                            {
                                 errstr = errstr  + " 未检测到出货"; xiao_ye = false;
                            }                     

                        }
                        else
                        {
                            // Only matches when a 0x5c reply had photo switch status 0.
                            errstr = errstr.Replace("光电开关正常", "光电开关未使用");
                        }
                    }
                    else
                    {
                        if (huodao == 100)
                        {

                            if (jian == true)
                                errstr = "自检开 " + errstr;
                            else
                                errstr ="自检关 " + errstr;

                        
                        }
                        else
                            if (huodao == 101)
                            {
                                errstr ="复位 " + errstr;
                            }
                        else
                            if (huodao == 102)
                            {
                                errstr = "重发 " + errstr;
                            }
                            else
                                if (huodao == 103)
                                {
                                    // Replaces the whole message and drops any reply details.
                                    errstr = "测试模式 ";
                                }
                                else if (huodao > 120 && huodao <= 200)
                                {
                            // Existence follows the success flag, so a 0x5d reply counts as
                            // present.
                            if (xiao_ye==true)
                                errstr = "货道存在 " + errstr;
                                        else
                                        errstr = "货道不存在 " + errstr;
                                    
                                }
                    }
                    
                    
                }
                catch (Exception e) { Console.WriteLine(e.Message); errstr = e.Message; this.com_close(); xiao_ye= false; }

                
            }
            // Example: a sale with reply byte 1 of 0x5c and byte 3 of 0x00 returns 0x90; with byte
            // 3 of 0x01 it returns byte 2.
            if (xiao_ye == true)
            {
                return 0;
            }
            else
            {
                byte  bao_jing =0;
                try
                {
                     // A null reply throws here; the exception is swallowed, bao_jing stays 0 and
                     // 0x90 is returned.
                     bao_jing = this.huodao_data[3];
                }
                catch { }
                if (bao_jing == 0)
                {
                    return 0x90; //未出货
                }
                else
                    return err_code;
            
            }
                   
            
        }
    }
}
