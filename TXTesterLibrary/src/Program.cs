/*
 * Runs the script executor on the command-line arguments against the client and returns its static
 * exit code.
 */
using BxTestLibrary;

namespace TXTesterLibrary
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            new TXTestScriptExecutor(new TXTestApplication(), new BxTestExecutorParameters(), ".").Start(args, false, TXTestScriptExecutor.SW_NONE, false, false);
            return TXTestScriptExecutor.ExitCode;
        }
    }
}
