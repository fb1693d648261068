/*
 * Runs the WinForms executor on the command-line arguments and returns its static exit code.
 */
namespace TXTesterLibraryWinForm
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            new TXTestScriptExecutor(new TXTestApplication()).Start(args, false, 0, false, false);
            return TXTestScriptExecutor.ExitCode;
        }
    }
}
