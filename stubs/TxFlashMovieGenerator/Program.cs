// Stand-in for the movie renderer (TxFlashMovieGenerator), which turns the screenshots a run
// listed in its input file into a Flash movie with optional speech. No renderer is rebuilt here:
// the stand-in makes no movie and says so.
using System;

namespace TxFlashMovieGenerator
{
    public class Program
    {
        public void SBOImageMovie(string inputFile, string movieFile, bool voice, string voiceSelection)
        {
            Console.WriteLine("No movie renderer here: " + movieFile + " is not made from " + inputFile);
        }
    }
}
