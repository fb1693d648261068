/*
 * Runs the fastJSON-based mobile tester end to end on this machine. A transponder announces a
 * client and an observer answers click requests through ClickDevice, and the distributor locates
 * that client and sends it a click. The test then takes the device port with a plain TCP listener
 * whose answer names a type outside the tester, and expects Execute to give null. The test sits in
 * the Executor collection because the port is fixed and shared.
 */
extern alias fastjson;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using fastjson::BXMobileTester;
using Xunit;

// The older mobile tester (BXMobileTesterFastJSON) over the fastJSON stand-in; it shares the device port with the others.
[Collection("Executor")]
public class FastJsonMobileTests
{
    /// <summary>
    /// Answers every click with success and echoes the item id in ErrorMessage, so the test can
    /// tell that its own answer reached the caller.
    /// </summary>
    class ClickDevice : ICommandProcessor
    {
        public BaseCommandResponse ClickProcessor(ClickCommandRequest request)
        {
            return new BaseCommandResponse(true, "clicked " + request.ItemID);
        }
    }

    // Answers one request with the given JSON, as a device would.
    static void AnswerOnce(TcpListener listener, string json)
    {
        // Reads the request once without parsing it, then writes a header formatted with the UTF-8
        // byte count of the JSON, not its character count, followed by the body.
        using (TcpClient client = listener.AcceptTcpClient())
        {
            client.GetStream().Read(new byte[MobileTester.MOBIL_MAX_TCP_SIZE], 0, MobileTester.MOBIL_MAX_TCP_SIZE);
            byte[] frame = Encoding.UTF8.GetBytes(string.Format(MobileTester.MOBIL_HEADER_FORMAT, MobileTester.MOBIL_HEADER, Encoding.UTF8.GetByteCount(json)) + json);
            client.GetStream().Write(frame, 0, frame.Length);
        }
    }

    [Fact]
    public void AClickIsLocatedSentAndAnsweredAndAForeignResponseIsRefused()
    {
        // The locator looks for devices at this address, so the transponder created below on this
        // machine is the one found.
        Environment.SetEnvironmentVariable(MobileLocator.ADDRESS_VARIABLE, "127.0.0.1");
        var device = new ClickDevice();
        var distributor = new MobileApplicationDistributor();
        MobileApplicationContext context;
        using (new MobileTransponder(new MobileClientDescriptor { PlatformType = PlatformType.Android, ApplicationId = "WH9", Server = "srv", Database = "db" }))
        using (new MobileObserver(request => device.ClickProcessor((ClickCommandRequest)request)))
        {
            // Pauses for half a second before the lookup, so the transponder and observer created
            // just above can be reached.
            System.Threading.Thread.Sleep(500);
            context = distributor.FindApplicationContext("srv", "db", "WH9", PlatformType.Android);
            // The item id holds a non-ASCII letter, so the round trip also checks that such text
            // comes back whole.
            BaseCommandResponse response = distributor.Execute(context, new ClickCommandRequest("F1", "btÖk", null, null, null, null, null, null));
            Assert.True(response.Ok);
            Assert.Equal("clicked btÖk", response.ErrorMessage);
        }

        var listener = new TcpListener(IPAddress.Loopback, MobileTester.MOBIL_TESTER_PORT);
        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listener.Start();
        try
        {
            var fakeDevice = new System.Threading.Thread(() => AnswerOnce(listener, "{\"$type\":\"System.IO.FileInfo, mscorlib\",\"OriginalPath\":\"x\"}"));
            fakeDevice.Start();
            // The context from the first part still points at this machine, so the request reaches
            // the listener; the answer's type is refused and Execute returns null.
            Assert.Null(distributor.Execute(context, new ClickCommandRequest()));
            fakeDevice.Join();
        }
        finally
        {
            // Stopped in finally so the port is free for the next test in the collection.
            listener.Stop();
        }
    }
}
