/*
 * Drives a serial receipt printer. It sends short status queries and reads back whatever bytes
 * arrive within a brief poll, then writes text lines encoded as GB2312, an optional bitmap packed
 * into column bytes, and a closing feed. Every method goes through the one static port, so
 * Open_COM must run before any query or print, and the port it opens is the one all instances
 * write to. Replies are read synchronously by Receive right after each query. The four-argument
 * Print checks paper and printer status, steps the paper, then prints the first half of the lines,
 * the picture and the second half before feeding.
 */
using System;
using System.Text;
using System.Threading;
using System.IO.Ports;

namespace EvveDex
{
    public class Print_Proof
    {

        #region 私有属性
        /// <summary>
        /// Static, so every Print_Proof instance shares this port, and each Open_COM call replaces
        /// it for all of them.
        /// </summary>
        private static SerialPort com_port = new SerialPort();

        #endregion


        #region 私有常量


        #endregion


        #region 公开方法
        /// <summary>
        /// 初始化COM口
        /// </summary>
        public void Open_COM(string port, int baudrate, int databits)
        {
            // A new port object on each call; its settings must be applied before Open.
            com_port = new SerialPort();

            com_port.PortName = port;
            com_port.BaudRate = baudrate;
            com_port.DataBits = databits;
            com_port.Handshake = Handshake.None;
            // A write that cannot finish within 500 ms throws TimeoutException, which the callers'
            // catch blocks turn into null, 100, -1 or false.
            com_port.WriteTimeout = 500;
            com_port.ReadTimeout = 500;
            // Open throws if the port name is unknown or already in use, and nothing here catches
            // it.
            com_port.Open();
        }

        /// <summary>
        /// 关闭COM
        /// </summary>
        public void CloseCOM()
        {
            com_port.Close();
        }
        #endregion
        #region 私有方法
        /// <summary>
        /// Drains every byte into SSPDataIn, which discards them; not subscribed, since Receive
        /// reads the printer's replies.
        /// </summary>
        private void comPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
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
        /// <summary>
        /// 数据帧处理
        /// </summary>
        private void SSPDataIn(byte RxChar)
        {
        }
        /// <summary>
        /// 查询打印机状态
        /// </summary>
        /// <returns></returns>
        public byte[] Print_status()
        {
            byte[] res = null;
            try
            {
                // Three-byte status query; the reply is returned as collected by Receive, so it
                // may be shorter than expected or null.
                byte[] data = new byte[3] { 0x1D, 0x72, 0x31 };
                com_port.Write(data, 0, data.Length);
                res = Receive();
            }
            catch
            {

            }
            // null when no byte came back within the poll or the write threw.
            return res;
        }
        /// <summary>
        /// 查询打印机打印纸情况
        /// </summary>
        /// <returns></returns>
        private byte[] QueryPaperStatus()
        {
            byte[] res = null;
            try
            {
                // Paper query; the four-argument Print goes on only when the first reply byte is
                // 0x12.
                byte[] data = new byte[3] { 0x10, 0x04, 0x04 };
                com_port.Write(data, 0, data.Length);
                res = Receive();
            }
            catch
            {

            }
            return res;
        }
        /// <summary>
        /// 接收打印机
        /// </summary>
        /// <returns></returns>
        public byte[] Receive()
        {
            byte[] res = null;
            // 50 passes of Sleep(1), so the wait lasts at least 50 ms before it gives up with
            // null.
            int time = 50;
            while (time > 0)
            {
                Thread.Sleep(1);
                time--;
                int n = com_port.BytesToRead;
                if (n > 0)
                {
                    // Takes only what is buffered at that moment; bytes that arrive later stay in
                    // the port buffer and come back with the next Receive, ahead of that query's
                    // own reply.
                    res = new byte[n];
                    com_port.Read(res, 0, n);
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="Array"></param>
        /// <returns></returns>
        public byte Print(string[] Array)
        {
            // 100 is returned when the status query got no reply or the lines could not be sent;
            // otherwise the first status byte is returned.
            byte res = 100;
            // The status byte is recorded but does not stop printing; the text goes out whatever
            // value it has.
            byte[] state = Print_status();
            if (state != null)
                res = state[0];
            try
            {
                string print = string.Empty;
                // Lines before Array.Length / 2 form the first block.
                for (int i = 0; i < Array.Length / 2; i++)
                {
                    // Each entry gets its own newline, so one array element prints as one line.
                    print += Array[i] + "\n";
                }
                byte[] Data = Encoding.GetEncoding("GB2312").GetBytes(print);
                com_port.Write(Data, 0, Data.Length);

                print = string.Empty;
                // With 5 lines, Array.Length / 2 is 2, so the first block holds indices 0 and 1
                // and this one holds 2 to 4; an empty array makes two empty writes and then the
                // feed.
                for (int i = Array.Length / 2; i < Array.Length; i++)
                {
                    print += Array[i] + "\n";
                }
                Data = Encoding.GetEncoding("GB2312").GetBytes(print);
                com_port.Write(Data, 0, Data.Length);
                // Finishes with the blank lines and two-byte command sent by Line_feed.
                Line_feed();
            }
            catch
            {
                res = 100;
            }
            return res;
        }

        /// <summary>
        /// Returns 0 after sending, -1 on any exception, or the failing status byte; a null reply
        /// lands in the catch as -1. The picture at ImgUrl is printed between the two text blocks.
        /// </summary>
        public int Print(string[] Array, bool IsBlackMark,int StepPrint,string ImgUrl)
        {
            try
            {
                // Any first paper byte other than 0x12 stops printing; the value returned comes
                // from a second query sent just for the return.
                if (QueryPaperStatus()[0] != 0x12)
                    return QueryPaperStatus()[0];

                // The printer must answer 0x00 before anything is printed; again the returned code
                // comes from a fresh query.
                if (Print_status()[0] != 0x00)
                    return Print_status()[0];
                // Sent without reading any reply.
                if (IsBlackMark)
                    QueryBlackMark();
                string print = string.Empty;
                // StepPrint newlines move the paper before the text; zero or a negative count
                // sends an empty write.
                for (int i = 0; i < StepPrint; i++)
                {
                    print += "\n";   //步进到电子流的位置
                }
                byte[] Data = Encoding.GetEncoding("GB2312").GetBytes(print);
                com_port.Write(Data, 0, Data.Length);
                // 100 ms pause between the paper step and the text.
                Thread.Sleep(100);

                print = string.Empty;
                for (int i = 0; i < Array.Length / 2; i++)
                {
                    print += Array[i] + "\n";
                }
                Data = Encoding.GetEncoding("GB2312").GetBytes(print);

                com_port.Write(Data, 0, Data.Length);
                // The result of PrintImg is not checked, so a missing or unreadable picture still
                // lets both text blocks print and the method return 0.
                PrintImg(ImgUrl);

                print = string.Empty;
                for (int i = Array.Length / 2; i < Array.Length; i++)
                {
                    print += Array[i] + "\n";
                }
                byte[] Data1 = Encoding.GetEncoding("GB2312").GetBytes(print);
                com_port.Write(Data1, 0, Data1.Length);
                // 500 ms pause before the final feed.
                Thread.Sleep(500);

                Line_feed();               
                
                return 0;
            }
            catch   //包含 指针超出范围
            {
                return -1;
            }
        }
     
        /// <summary>
        /// 出纸
        /// </summary>
        private void Line_feed()
        {
            // Three newlines, then a two-byte command, in that order.
            byte[] Data = Encoding.GetEncoding("GB2312").GetBytes("\n\n\n"); //打印一个空白行
            com_port.Write(Data, 0, Data.Length);
            byte[] data = new byte[2] { 0x1b, 0x69 };
            com_port.Write(data, 0, data.Length);
        }

        /// <summary>
        /// 查询是否有黑标
        /// </summary>
        private void QueryBlackMark()
        {
            try
            {
                byte[] data = new byte[2] { 0x1D, 0x0C };
                com_port.Write(data, 0, data.Length);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 打印图片方法 黑白 灰预留
        /// </summary>
        /// <param name="tp_url">图像地址</param>
        /// <returns>false when the picture could not be read or sent</returns>
        public unsafe bool PrintImg(string tp_url)
        {
            try
            {
                // Three bytes per pixel, matching the Format24bppRgb lock below.
                int fs = 3;  //数据格式

                //打开图片
                using System.Drawing.Bitmap pic = new System.Drawing.Bitmap(tp_url);
                int width1 = pic.Width;
                int width2 = width1;
                // Width is rounded up to a multiple of 3 and height to a multiple of 8; for
                // example, 100×50 becomes 102×56, and the added columns and rows stay 0 (white).
                if (width2 % 3 != 0)
                    width2 = (width2 / 3 + 1) * 3;
                int height1 = pic.Height;
                int height2 = height1;
                if (height2 % 8 != 0)
                    height2 = (height2 / 8 + 1) * 8;

                // Locking as Format24bppRgb makes GDI+ present any source format as 3 bytes per
                // pixel in this buffer.
                System.Drawing.Imaging.BitmapData data = pic.LockBits(
                                                            new System.Drawing.Rectangle(0, 0, width1, height1),
                                                            System.Drawing.Imaging.ImageLockMode.ReadOnly,
                                                            System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                byte* a = (byte*)data.Scan0;
                byte[,] pixels = new byte[width2, height2];
                // Padding bytes at the end of each locked row, skipped so the pointer lands on the
                // start of the next row.
                int skip = data.Stride - width1 * fs;
                for (int y = 0; y < height2; y++)
                {
                    for (int x = 0; x < width2; x++)
                    {
                        pixels[x, y] = 0;
                    }
                }
                for (int y = 0; y < height1; y++)
                {
                    for (int x = 0; x < width1; x++)
                    {
                        // A pixel counts as white (0) only when all three channels exceed 128; any
                        // darker channel makes it black (1), so (200, 200, 100) prints black.
                        if (*a > 128 && *(a + 1) > 128 && *(a + 2) > 128)
                        { pixels[x, y] = 0; }
                        else
                        { pixels[x, y] = 1; }
                        a += fs;
                    }
                    a += skip;
                }
                pic.UnlockBits(data);
                // Each byte holds 8 vertically stacked pixels of one column, with the top pixel in
                // the most significant bit; a band whose top and bottom pixels are black gives 128
                // + 1 = 129.
                byte[,] bits = new byte[width2, height2 / 8];
                for (int i = 0; i < width2; i++)
                {
                    for (int j = 0; j < height2 / 8; j++)
                    {
                        byte d = 0;
                        d += (byte)(pixels[i, (j * 8 + 0)] * 128);
                        d += (byte)(pixels[i, (j * 8 + 1)] * 64);
                        d += (byte)(pixels[i, (j * 8 + 2)] * 32);
                        d += (byte)(pixels[i, (j * 8 + 3)] * 16);
                        d += (byte)(pixels[i, (j * 8 + 4)] * 8);
                        d += (byte)(pixels[i, (j * 8 + 5)] * 4);
                        d += (byte)(pixels[i, (j * 8 + 6)] * 2);
                        d += pixels[i, (j * 8 + 7)];
                        bits[i, j] = d;
                    }
                }
                byte[] initdata, linedata,sdata;
                // Three-byte setting sent once before all image rows.
                sdata = new byte[3] { 27, 0x33, 0x00 };
                com_port.Write(sdata, 0, sdata.Length);
                // One command per 8-pixel band, top to bottom.
                for (int j = 0; j < height2 / 8; j++)
                {
                    // Layout: 5 header bytes, then width2 column bytes from offset 5, then a final
                    // 10 (line feed).
                    linedata = new byte[2 * 3 + width2];
                    for (int i = 0; i < width2; i++)
                        linedata[2 * 3 - 1 + i] = bits[i, j];
                    initdata = new byte[] { 0x1D, 0x76, 0x01, 0x2F, 0x01 };
                    // Width in two bytes, low byte first; for example, 300 gives 44 and 1.
                    initdata[3] = (byte)(width2 % 256);
                    initdata[4] = (byte)(width2 / 256);
                    initdata.CopyTo(linedata, 0);
                    linedata[linedata.Length - 1] = 10;
                    com_port.Write(linedata, 0, linedata.Length);
                }
                return true;
            }
            catch
            {

                // Any failure, from a bad path or unreadable file to a write timeout, ends here.
                return false;
            }

        }
        #endregion
    }
}
