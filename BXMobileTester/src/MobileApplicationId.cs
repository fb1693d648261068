/*
 * Names two application identifiers as string constants.
 */
namespace BXMobileTester
{
    public class MobileApplicationId
    {
        public const string WH9 = "WH9";
        public const string PDC = "PDC";
    }
}
