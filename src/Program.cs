/*
 * Runs the Windows Forms message loop on an STA thread with MainForm, which starts the DDE server.
 */
using System;
using System.Windows.Forms;


namespace EgDDEsvr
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
            Application.Run(new MainForm());
        }
    }
}
