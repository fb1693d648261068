/*
 * Declares the command-handling contract: a delegate and an interface that map request kinds to
 * responses, plus enums for click and item kinds.
 */
namespace BXMobileTester
{
    public delegate BaseCommandResponse MobileProcessor(BaseCommandRequest request);
    public enum ClickType
    {
        Default = 0,
        Double = 1,
        Long = 2
    }
    public enum ItemType
    {
        Default,
        ListView
    }
    public interface ICommandProcessor
    {
        BaseCommandResponse CommandProcessor(BaseCommandRequest request);
        BaseCommandResponse ClickProcessor(ClickCommandRequest request);
        BaseCommandResponse SetFieldProcessor(SetFieldCommandRequest request);
        /// <summary>
        /// Only the field read returns a ValueCommandResponse; the other handlers return the base
        /// response type.
        /// </summary>
        ValueCommandResponse GetFieldProcessor(GetFieldCommandRequest request);
        BaseCommandResponse SendTextProcessor(SendTextCommandRequest request);
        BaseCommandResponse LocateRowProcessor(LocateRowCommandRequest request);
    }
}
