/*
 * Starts the Windows Forms program. It turns on visual styles and GDI text rendering before any
 * window exists, then runs FormMain until it closes.
 */
using System;
using System.Windows.Forms;

namespace PhotoCompressor
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }
}
