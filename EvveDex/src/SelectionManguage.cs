/*
 * Controls dispensing lanes over a serial link. Each command is a six-byte frame of three pairs,
 * where the second byte of the first two pairs is 255 minus the first, and each reply is a
 * five-byte frame. The DataReceived handler runs on a port thread and feeds bytes to SSPDataIn,
 * which assembles the frame, sets SelectStatus and clears CMD_Res. Shipment and Shipment_status
 * reset the frame position, write the command, then poll CMD_Res each millisecond until it clears
 * or the loop count runs out. Open_COM must be called first, because it attaches the handler to
 * the new port.
 */
using System;
using System.IO.Ports;
using System.Threading;


namespace EvveDex
{

    /// <summary>
    /// 选货终端类
    /// </summary>
    public class SelectionManguage
    {
        #region 私有属性
        private SerialPort comPort = new SerialPort();
        /// <summary>
        /// BCC数据包处理
        /// </summary>
        private int start = 0;
        /// <summary>
        /// 1 while a command waits, 0 once a full reply frame has arrived.
        /// </summary>
        private int CMD_Res = 1;               //置0/1串口控制命令反馈信息
        /// <summary>
        /// Not reset by the command methods, so it keeps the last value SSPDataIn stored.
        /// </summary>
        private int SelectStatus = -1;      //  指令执行状态    0为成功  1~100 电机状态 2~3 mos管
        private byte[] Receive = null;
        private int CoilID = 0;
        private bool IsSensor = false;

        #endregion


        #region 私有常量


        #endregion


        #region 公开方法
        /// <summary>
        /// 初始化COM口
        /// </summary>
        public void Open_COM(string port, int baudrate, int databits)
        {
            comPort = new SerialPort();
            // SSPDataIn only ever sees bytes through this handler.
            comPort.DataReceived += new SerialDataReceivedEventHandler(comPort_DataReceived);
            comPort.PortName = port;
            comPort.BaudRate = baudrate;
            comPort.DataBits = databits;
            comPort.Handshake = Handshake.None;
            comPort.Open();
        }

        /// <summary>
        /// 关闭COM
        /// </summary>
        public void CloseCOM()
        {
            comPort.Close();
        }

        #endregion

        #region 私有方法
        private void comPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;       //声明一个临时变量
            if (sp.IsOpen)
            {
                try
                {
                    while (sp.BytesToRead > 0)
                    {
                        // Exceptions while reading, such as the port closing mid-read, are
                        // swallowed and the rest of the buffer is left unread.
                        SSPDataIn((byte)(sp.ReadByte()));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds a 5-byte frame one byte at a time. start is the write position and goes back to 0
        /// after each frame and with each command, so one lost byte spoils only that command's reply.
        /// </summary>
        private void SSPDataIn(byte RxChar)
        {
            string str_state = "";//记录货道反馈状态
            if (start == 0)
            {
                // A fresh buffer per frame, so a finished frame's bytes are not overwritten by the
                // next one.
                Receive = new byte[5];
            }
            Receive[start] = RxChar;
            start++;
            if (start == Receive.Length)
            {
                start = 0;
                // Second byte 0x5D means success (status 0), and 0x5C carries a fault byte; any
                // other value leaves SelectStatus as the previous reply set it.
                if (Receive[1] == 0x5D)
                {
                    SelectStatus = 0;
                    str_state = "转动正常";
                }
                else if (Receive[1] == 0x5C)  //错误代码
                {


                    // The high nibble selects the motor and MOS case, and the low nibble selects
                    // the photoelectric switch case; for example, 0x31 picks case 3 and case 1.
                    switch (Receive[2] >> 4)
                    {
                        case 0: str_state = "电机和MOS管正常"; break;
                        case 1: str_state = "P型MOS管有短路的"; break;
                        case 2: str_state = "N型MOS管有短路的"; break;
                        case 3: str_state = "电机短路"; break;
                        case 4: str_state = "电机断路"; break;
                        case 5: str_state = "电机转动超时"; break;
                        default: str_state = "电机和MOS管未知"; break;
                    }
                    switch (Receive[2] & 0x0F)
                    {
                        case 0: str_state += " 光电开关正常"; break;
                        case 1: str_state += " 光电开关在没有发射的情况下也有信号输出"; break;
                        case 2: str_state += " 发射有改变的时候 也没有信号输出"; break;
                        case 3: str_state += " 出货时一直有输出信号 不能判断好坏"; break;
                        default: str_state += " 光电开关未知"; break;
                    }
                    // Every fault frame reports 2, whichever nibbles were set.
                    SelectStatus = 2;
                }
                if (IsSensor)   //带测货的情况下要加测货
                {
                    // Fourth byte 0xAA means the sensor saw goods leave.
                    if (Receive[3] == 0xaa)
                        str_state += " 检测到出货";
                    else
                        str_state += " 未检测到出货";
                }
                // Cleared on every complete frame, whatever its content, which ends the caller's
                // wait.
                CMD_Res = 0;
            }  //报文控制      
        }




        /// <summary>
        /// 实际选货
        /// </summary>
        /// <param name="group"></param>
        /// <param name="selection_NO"></param>
        /// <param name="sensor"></param>
        /// <param name="Status">返回状态</param> 
        /// <returns></returns>
        public bool Shipment(byte group, byte selection_NO, bool sensor, ref int Status)

        {
            CoilID = selection_NO;
            IsSensor = sensor;
            start = 0;      // a new reply starts at its first byte
            CMD_Res = 1;    // a late reply to an earlier command is not this one's


            byte[] ShipmentCMD = new byte[6];
            //帧头
            ShipmentCMD[0] = group;
            // Check byte: group 1 gives 254.
            ShipmentCMD[1] = (byte)(255 - ShipmentCMD[0]);
            //数据
            ShipmentCMD[2] = selection_NO;
            ShipmentCMD[3] = (byte)(255 - ShipmentCMD[2]);
            //测货
            if (sensor)
            {
                // With the sensor the last pair is AA 55; without it the pair is swapped to 55 AA.
                ShipmentCMD[4] = 0xaa;
                ShipmentCMD[5] = 0x55;
            }
            else
            {
                ShipmentCMD[4] = 0x55;
                ShipmentCMD[5] = 0xaa;
            }


            comPort.Write(ShipmentCMD, 0, ShipmentCMD.Length);  //第一发

            int sleep = 0;
            int timeout = 500;                       //选货超时
            // 500 passes of Sleep(1), so the wait lasts at least 500 ms and longer under a coarse
            // timer.
            while (sleep < timeout)
            {
                Thread.Sleep(1);

                if (CMD_Res == 0)      //1为发送，0为接收到信息，返回1为接收失败，
                {
                    // Re-armed so the next command starts waiting again.
                    CMD_Res = 1;
                    Status = SelectStatus;
                    return true;         //已收到回复
                }
                sleep++;
            }

            // On timeout, Status keeps whatever value the caller passed in.
            return false;
        }
        /// <summary>
        /// 检测当前货道状态
        /// </summary>
        /// <param name="selection_NO"></param>
        /// <returns></returns>
        public bool Shipment_status(byte group, byte selection_NO, ref int Status)
        {
            byte[] ShipmentCMD = new byte[6];

            //帧头
            ShipmentCMD[0] = group;
            ShipmentCMD[1] = (byte)(255 - ShipmentCMD[0]);
            //数据
            ShipmentCMD[2] = (byte)(selection_NO + 0x78);
            ShipmentCMD[3] = (byte)(255 - ShipmentCMD[2]);
            //测货
            ShipmentCMD[4] = 0xaa;
            ShipmentCMD[5] = 0x55;
            start = 0;
            CMD_Res = 1;
            comPort.Write(ShipmentCMD, 0, ShipmentCMD.Length);  //第一发

            int sleep = 0;
            // 100 passes, at least 100 ms.
            int timeout = 100;                       //选货超时
            while (sleep < timeout)
            {
                Thread.Sleep(1);

                if (CMD_Res == 0)      //1为发送，0为接收到信息，返回1为接收失败，
                {
                    CMD_Res = 1;
                    Status = SelectStatus;
                    return true;         //已收到回复
                }
                sleep++;
            }

            return false;
        }

        /// <summary>
        /// 发送接收到回复
        /// </summary>
        public void resend()
        {
            // Fixed frame: group 0 with check 255, data 0x66 with check 0x99, then AA 55; it is
            // written without resetting start and without waiting for a reply.
            byte[] ReBytes = new byte[6];
            ReBytes[0] = 0x0;
            ReBytes[1] = (byte)(255 - ReBytes[0]);
            ReBytes[2] = 0x66;
            ReBytes[3] = (byte)(255 - ReBytes[2]);
            ReBytes[4] = 0xaa;
            ReBytes[5] = 0x55;
            comPort.Write(ReBytes, 0, ReBytes.Length);
        }

        #endregion
    }
}
