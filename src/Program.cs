/*
 * Runs the EZConsole window as the main form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace FreqEZ_Band_Decoder
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new EZConsole());
        }
    }
}
