/*
 * Starts the runner by handing the command-line arguments to the main window and running it.
 */
using System;
using System.Windows.Forms;

namespace TxTestRunner
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new RunnerForm(args));
        }
    }
}
