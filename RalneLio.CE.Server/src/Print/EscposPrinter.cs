/*
 * Builds ESC/POS command strings and talks to a network printer over a socket the caller has
 * already connected. The static constructor assembles the control sequences from the ESC and GS
 * characters, plus two fixed byte arrays. The virtual Set methods return those sequences for
 * callers to embed in the print text. Print sends a status query, the text and a cut command, then
 * reads one status byte; GetState sends only the query. Both map the reply, a timeout or any error
 * onto a PrinterState instead of throwing.
 */
using System.Net.Sockets;
using System.Text;
using System;
namespace RalneLio.CE.Server.Print
{
    public class EscposPrinter : IPrinter
    {
        private static readonly string ESC;
        private static readonly string FS;
        private static readonly string GS;
        private static readonly string DLE;
        private static readonly byte[] GET_STATE;
        private static readonly byte[] CUTTING;
        private static readonly string SET_FONT_SIZE;
        private static readonly string SET_FONT_BOLD;
        private static readonly string SET_FONT_BOLD_NO;
        private static readonly string SET_LEFT;
        public static readonly string SET_ALIGN_LEFT;
        public static readonly string SET_ALIGN_MIDDLE;
        public static readonly string SET_ALIGN_RIGHT;
        /// <summary>
        /// With no argument this gives centred alignment; the overload below picks left or right,
        /// and subclasses can override either.
        /// </summary>
        public virtual string SetAlign()
        {
            return EscposPrinter.SET_ALIGN_MIDDLE;
        }
        public virtual string SetAlign(bool isLeft)
        {
            return isLeft? EscposPrinter.SET_ALIGN_LEFT:EscposPrinter.SET_ALIGN_RIGHT;
        }
        /// <summary>
        /// Packs width and height into one byte as x*16+y, e.g. x=1 and y=1 give 17.
        /// </summary>
        public virtual string SetFontSize(int x, int y)
        {
            return EscposPrinter.SET_FONT_SIZE + (char)(x * 16 + y);
        }
        public virtual string SetFontBold(bool value)
        {
            return value ? EscposPrinter.SET_FONT_BOLD : EscposPrinter.SET_FONT_BOLD_NO;
        }
        /// <summary>
        /// Emits the value as two bytes, low byte first. Below 256 that is the value then 0, e.g.
        /// 40 gives 40,0. Otherwise BitConverter's bytes are used, e.g. 300 gives 44,1 on a
        /// little-endian machine.
        /// </summary>
        public virtual string SetLeft(short value)
        {
            if (value < 256)
            {
                return EscposPrinter.SET_LEFT + (char)value+(char)0;
            }
            byte[] bytes = BitConverter.GetBytes(value);
            return EscposPrinter.SET_LEFT + (char)bytes[0] + (char)bytes[1];
        }
        /// <summary>
        /// The one byte read after the text and cut is taken as the reply to the status query sent
        /// first. A reply of 18 maps to Normal, and any other byte maps to LackPaper.
        /// </summary>
        public PrinterState Print(string escposContent, Socket printerSocket)
        {
            Console.WriteLine("准备打印的内容:" + escposContent);
            try
            {
                //先获取状态
                printerSocket.Send(EscposPrinter.GET_STATE);
                // Encoding.Default follows the machine's default code page, so the bytes sent for
                // non-ASCII text depend on the system locale.
                printerSocket.Send(Encoding.Default.GetBytes(escposContent));
                printerSocket.Send(EscposPrinter.CUTTING);
                byte[] array = new byte[1];
                // Limits the wait for the status byte to 3 seconds; a timeout raises a
                // SocketException that becomes PrinterState.Timeout.
                printerSocket.ReceiveTimeout = 3000;
                if (printerSocket.Receive(array) <1)//放在这儿貌似报的socetexpetion
                {
                    return PrinterState.Fail;
                }
                byte state = array[0];
                return state == 18 ? PrinterState.Normal : PrinterState.LackPaper;
            }
            catch (SocketException e)
            {
                // Other socket errors, and any other exception, become Fail, so callers get a
                // state rather than an exception.
                if (e.ErrorCode == (int)SocketError.TimedOut)
                {
                    Console.WriteLine("--------------超时操作--------------");
                    return PrinterState.Timeout;
                }
                Console.WriteLine("--------------SOCKET异常--------------"+e.Message);
                return PrinterState.Fail;
            }
            catch (Exception e)
            {
                Console.WriteLine("--------------异常--------------"+e.Message);
                return PrinterState.Fail;
            }
            finally
            {
                // Restores an unlimited receive timeout, since the socket belongs to the caller.
                printerSocket.ReceiveTimeout = 0;
            }
        }
        /// <summary>
        /// Same query-and-read steps as Print, without sending any content or cut.
        /// </summary>
        public PrinterState GetState(Socket printerSocket)
        {
            Console.WriteLine("------------准备查询打印机状态------------------");
            try
            {
                printerSocket.Send(EscposPrinter.GET_STATE);
                byte[] array = new byte[1];
                printerSocket.ReceiveTimeout = 3000;
                if (printerSocket.Receive(array) < 1)//放在这儿貌似报的socetexpetion
                {
                    return PrinterState.Fail;
                }
                byte state = array[0];
                return state == 18 ? PrinterState.Normal : PrinterState.LackPaper;
            }
            catch (SocketException e)
            {
                if (e.ErrorCode == (int)SocketError.TimedOut)
                {
                    Console.WriteLine("--------------超时操作--------------");
                    return PrinterState.Timeout;
                }
                Console.WriteLine("--------------SOCKET异常--------------" + e.Message);
                return PrinterState.Fail;
            }
            catch (Exception e)
            {
                Console.WriteLine("--------------异常--------------" + e.Message);
                return PrinterState.Fail;
            }
            finally
            {
                printerSocket.ReceiveTimeout = 0;
            }
        }
        /// <summary>
        /// The sequences are built once here; being static readonly, they cannot change afterwards.
        /// </summary>
        static EscposPrinter()
        {
            EscposPrinter.ESC = '\u001b'.ToString();
            EscposPrinter.FS = '\u001c'.ToString();
            EscposPrinter.GS = '\u001d'.ToString();
            EscposPrinter.DLE = '\u0010'.ToString();
            EscposPrinter.GET_STATE = new byte[]
			{
				16,
				4,
				4
			};
            EscposPrinter.CUTTING = new byte[]
			{
				29,
				86,
				66,
				0
			};
            EscposPrinter.SET_FONT_SIZE = EscposPrinter.GS + "!";
            EscposPrinter.SET_FONT_BOLD = EscposPrinter.ESC + "E" + '\u0001';
            EscposPrinter.SET_FONT_BOLD_NO = EscposPrinter.ESC + "E" + '\0';
            EscposPrinter.SET_LEFT = EscposPrinter.GS + "L";
            EscposPrinter.SET_ALIGN_LEFT = EscposPrinter.ESC + "a" + '\0';
            EscposPrinter.SET_ALIGN_MIDDLE = EscposPrinter.ESC + "a" + '\u0001';
            EscposPrinter.SET_ALIGN_RIGHT = EscposPrinter.ESC + "a" + '\u0002';
        }
    }
}
