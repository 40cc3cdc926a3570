// Example: a vending program's sale. Dispenses one slot on board 1 with drop sensing, and when
// that succeeds prints the receipt.
//   example BOARD_PORT PRINTER_PORT SLOT [LINE ...]
using System;
using DRADELOR;
using EvveDex;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: example BOARD_PORT PRINTER_PORT SLOT [LINE ...]");
            return 2;
        }
        string errstr = "";
        byte code = new huo_dao().chu_huo(args[0], 1, int.Parse(args[2]), true, ref errstr);
        Console.WriteLine($"chu_huo: 0x{code:X2} {errstr}");
        if (code != 0)
            return 1;

        Print_Proof printer = new Print_Proof();
        printer.Open_COM(args[1], 9600, 8);
        Console.WriteLine($"Print: 0x{printer.Print(args[3..]):X2}");
        printer.CloseCOM();
        return 0;
    }
}
