/*
 * Platform-type names and the request-handling callback shapes; MobileObserver calls a
 * MobileProcessor per accepted request.
 */
using System.Net.Sockets;  

using fastJSON;

namespace BXMobileTester
{
    public class PlatformType 
    {
        public const string SBO = "SBO";
        public const string WinForm = "WinForm";
        public const string Android = "Android";
        public const string iOS = "iOS";
        public const string WinUniversal = "WinUniversal";
    }

    /// <summary>
    /// Returning null sends no reply, and the connection just closes.
    /// </summary>
    public delegate BaseCommandResponse MobileProcessor(BaseCommandRequest request);

    public interface ICommandProcessor
    {
        BaseCommandResponse ClickProcessor(ClickCommandRequest request);

    }

}
