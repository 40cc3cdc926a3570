/*
 * Drives the dispensing lanes with the same six-byte command and five-byte reply frames, but uses
 * SelectStatus = -1 to mean no usable reply yet. Callers set it to -1, write the command and poll
 * until SSPDataIn, fed by the DataReceived handler, stores a decoded code, or until a timeout
 * measured with Environment.TickCount passes. SSPDataIn also builds a text description in errstr,
 * which SelectionCom hands back through its ref parameter. Open_COM must run first so the handler
 * is attached. The overload without a result relies on the handler alone to record the reply.
 */
using System;
using System.IO.Ports;
using System.Threading;


namespace EvveDex
{
    public class Selections
    {
        #region 自定义串口货道

        private SerialPort comPort = new SerialPort();
        private int start = 0;
        private int CMD_Res = 1;               //置0/1串口控制命令反馈信息
        private int SelectStatus = -1;      //  指令执行状态    0为成功  1~100 电机状态 2~3 mos管
        private byte[] Receive = null;
        private int CoilID = 0;
        private bool IsSensor = false;
        /// <summary>
        /// Text of the last decoded reply; it is cleared when a full frame arrives, not when a
        /// command is sent, so after a timeout it still holds the previous reply's text.
        /// </summary>
        private string errstr = "";

        /// <summary>
        /// 通讯口
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudrate"></param>
        /// <param name="databits"></param>
        public void Open_COM(string port, int baudrate, int databits)
        {
            comPort = new SerialPort();
            comPort.DataReceived += new SerialDataReceivedEventHandler(comPort_DataReceived);
            comPort.PortName = port;
            comPort.BaudRate = baudrate;
            comPort.DataBits = databits;
            comPort.Open();
        }

        private void comPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;       //声明一个临时变量
            if (sp.IsOpen)
            {
                try
                {
                    while (sp.BytesToRead > 0)
                    {
                        SSPDataIn((byte)(sp.ReadByte()));
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        private void SSPDataIn(byte RxChar)
        {

            if (start == 0)
            {
                Receive = new byte[5];
            }
            Receive[start] = RxChar;
            start++;
            if (start == Receive.Length)
            {
                errstr = "";
                start = 0;
                int status = SelectStatus;   // set last, as it ends the caller's wait
                // 0x5D gives 0 and 0x5C gives the raw fault byte; any other second byte leaves
                // status at SelectStatus, which is -1 during a wait, so the caller keeps waiting
                // unless the sensor branch below changes it.
                if (Receive[1] == 0x5D)
                {
                    status = 0;
                    errstr = "转动正常";
                }
                else if (Receive[1] == 0x5C)  //错误代码
                {


                    switch (Receive[2] >> 4)
                    {
                        case 0: errstr = "电机和MOS管正常"; break;
                        case 1: errstr = "P型MOS管有短路的"; break;
                        case 2: errstr = "N型MOS管有短路的"; break;
                        case 3: errstr = "电机短路"; break;
                        case 4: errstr = "电机断路"; break;
                        case 5: errstr = "电机转动超时"; break;
                        default: errstr = "电机和MOS管未知"; break;
                    }
                    switch (Receive[2] & 0x0F)
                    {
                        case 0: errstr += " 光电开关正常"; break;
                        case 1: errstr += " 光电开关在没有发射的情况下也有信号输出"; break;
                        case 2: errstr += " 发射有改变的时候 也没有信号输出"; break;
                        case 3: errstr += " 出货时一直有输出信号 不能判断好坏"; break;
                        default: errstr += " 光电开关未知"; break;
                    }
                    // The whole fault byte is the code; for example, 0x31 returns 49.
                    status = Receive[2];
                }
                if (IsSensor)   //带测货的情况下要加测货
                {
                    if (Receive[3] == 0xaa)
                        errstr += " 检测到出货";
                    else
                    {
                        // A sensor miss turns 0 or -1 into 0x5A (90); for example, a 0x5D reply
                        // whose fourth byte is not 0xAA returns 90, and so does a 0x5C reply with
                        // fault byte 0.
                        if (status <= 0)   // a motor or MOS fault code stays
                            status = 0x5A;
                        errstr += " 未检测到出货";
                    }
                }
                SelectStatus = status;
            }  //报文控制      
        }
        public void CloseCOM()
        {
            comPort.Close();
        }

        public int SelectionCom(byte Comm, byte selectionNo, bool Sensor, ref string Status)
        {
            int timeout = 30000;

            SelectStatus = -1;
            start = 0;      // a new reply starts at its first byte
            byte[] CoilBytes = new byte[6];
            // CoilBytes[0] stays 0, so the first pair is always 0 and 255.
            CoilBytes[1] = (byte)(255 - CoilBytes[0]);
            // Comm 100 to 103 are sent as the data byte itself, and 120 sends selectionNo + 120
            // (lane 3 gives 123); any other Comm sends selectionNo, so Comm matters only for these
            // values.
            switch (Comm)
            {
                case 100:
                    CoilBytes[2] = Comm;
                    break;
                case 101:
                    // 101 waits up to 600000 ms (10 minutes) instead of 30000 ms.
                    timeout = 600000;
                    CoilBytes[2] = Comm;
                    break;
                case 102:
                    CoilBytes[2] = Comm;
                    break;
                case 103:
                    CoilBytes[2] = Comm;
                    break;
                case 120:
                    CoilBytes[2] = (byte)(selectionNo + 120);
                    break;
                default:
                    CoilBytes[2] = selectionNo;
                    break;
            }
            CoilBytes[3] = (byte)(255 - CoilBytes[2]);
            //测货
            if (Sensor)
            {
                IsSensor = true;
                CoilBytes[4] = 0xaa;
                CoilBytes[5] = 0x55;
            }
            else
            {
                IsSensor = false;
                CoilBytes[4] = 0x55;
                CoilBytes[5] = 0xaa;
            }


            comPort.Write(CoilBytes, 0, CoilBytes.Length);  //第一发

            int sleep = 0;
            int begin = Environment.TickCount;
            while (sleep < timeout)  //选货超时
            {
                Thread.Sleep(1);

                if (SelectStatus != -1)      //-1为未收到回复
                {
                    break;         //已收到回复
                }
                // Real elapsed milliseconds, so time a Sleep(1) overruns is counted toward the
                // timeout.
                sleep = Environment.TickCount - begin;   // milliseconds
            }
            Status = errstr;
            // -1 on timeout; otherwise 0, the raw fault byte, or 90 as set in SSPDataIn.
            return SelectStatus;
        }


        /// <summary>
        /// Sends the same frame as the overload above but returns right after the write; the
        /// handler still stores the reply in SelectStatus and errstr when it arrives.
        /// </summary>
        public void SelectionCom(byte Comm, byte selectionNo, bool Sensor)
        {
            SelectStatus = -1;
            start = 0;      // a new reply starts at its first byte
            byte[] CoilBytes = new byte[6];
            CoilBytes[1] = (byte)(255 - CoilBytes[0]);
            switch (Comm)
            {
                case 100:
                    CoilBytes[2] = Comm;
                    break;
                case 101:
                    CoilBytes[2] = Comm;
                    break;
                case 102:
                    CoilBytes[2] = Comm;
                    break;
                case 103:
                    CoilBytes[2] = Comm;
                    break;
                case 120:
                    CoilBytes[2] = (byte)(selectionNo + 120);
                    break;
                default:
                    CoilBytes[2] = selectionNo;
                    break;
            }
            CoilBytes[3] = (byte)(255 - CoilBytes[2]);
            //测货
            if (Sensor)
            {
                IsSensor = true;
                CoilBytes[4] = 0xaa;
                CoilBytes[5] = 0x55;
            }
            else
            {
                IsSensor = false;
                CoilBytes[4] = 0x55;
                CoilBytes[5] = 0xaa;
            }


            comPort.Write(CoilBytes, 0, CoilBytes.Length);  //第一发

        }

        public int  SlotSeting(byte Comm ,byte SlotNo)
        {
            int timeout = 30000;

            SelectStatus = -1;
            start = 0;      // a new reply starts at its first byte
            IsSensor = false;   //设置货道不测货
            byte[] SlotBytes = new byte[6];
            SlotBytes[1] = (byte)(255 - SlotBytes[0]);

            // Data byte 0x67 + Comm; for example, Comm 1 gives 0x68.
            SlotBytes[2] = (byte)(0x67 + Comm);
            SlotBytes[3] = (byte)(255 - SlotBytes[2]);
            SlotBytes[4] = SlotNo;
            // ~SlotNo as a byte equals 255 - SlotNo, matching the other check bytes; slot 10 gives
            // 245.
            SlotBytes[5] = (byte)(~SlotNo);


            comPort.Write(SlotBytes, 0, SlotBytes.Length);  //第一发

            int sleep = 0;
            int begin = Environment.TickCount;
            while (sleep < timeout)  //选货超时
            {
                Thread.Sleep(1);

                if (SelectStatus != -1)      //-1为未收到回复
                {
                    break;         //已收到回复
                }
                sleep = Environment.TickCount - begin;   // milliseconds
            }

            // -1 after 30 s without a usable reply; with the sensor check off, a reply whose
            // second byte is neither 0x5D nor 0x5C leaves -1, and the wait runs on.
            return SelectStatus;
        }
        #endregion
    }
}
