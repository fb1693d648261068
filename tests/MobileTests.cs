/*
 * Runs the desktop executor and the distributor against a mobile device on this machine.
 * StartDevice launches MobileDevice.exe and polls its UDP transponder until it answers. The tests
 * then run scripts through TXTestScriptExecutor, send raw framed JSON to the device port, or take
 * that port with their own TCP or UDP endpoints. A frame is a header formatted from MOBILE_HEADER
 * and the body's UTF-8 byte count, followed by the JSON. Each test stops what it started in
 * finally, so the fixed port is free for the next one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using BxTestLibrary;
using BXMobileTester;
using TXTesterLibrary;
using Xunit;

// The device's port is fixed: the mobile tests run one at a time, with the executor's.
[Collection("Executor")]
public class MobileTests
{
    // Starts the stand-in device of stubs/MobileDevice as its own process, as the server and
    // database of the sample client, and points the locator at this machine.
    static Process StartDevice()
    {
        // The locator queries this address, so the device process started next is the one it
        // finds.
        Environment.SetEnvironmentVariable(MobileLocator.ADDRESS_VARIABLE, "127.0.0.1");
        var device = Process.Start(new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(typeof(MobileTests).Assembly.Location), "MobileDevice.exe"),
            "Android WH9 localhost SBODEMO") { UseShellExecute = false, RedirectStandardOutput = true });
        // Waits for the device's first line of output before polling; the line itself is not
        // checked.
        device.StandardOutput.ReadLine();
        // Ready once its transponder answers a query.
        using (var query = new UdpClient())
        {
            // Each try waits at most 200 ms for a reply, so 50 tries bound the wait to about ten
            // seconds; a timeout throws SocketException, which is caught below, and the loop sends
            // again.
            query.Client.ReceiveTimeout = 200;
            // The query is the keyword followed by four empty bar-separated fields; only the
            // arrival of a reply matters, not its content.
            byte[] bytes = Encoding.UTF8.GetBytes(MobileTester.MOBILE_TESTER_QUERYCONFIG + "||||");
            for (int i = 0; i < 50; i++)
            {
                query.Send(bytes, bytes.Length, "127.0.0.1", MobileTester.MOBILE_TESTER_PORT);
                var from = new IPEndPoint(IPAddress.Any, 0);
                try { query.Receive(ref from); break; } catch (SocketException) { }
            }
        }
        // Returned even when no reply came in 50 tries; the test then fails on its own requests.
        return device;
    }

    // A device that already ended is stopped too.
    static void Stop(Process device)
    {
        // Kill on a process that has already ended throws InvalidOperationException; both
        // exceptions are swallowed so cleanup in finally does not replace the test's own failure.
        try { device.Kill(); } catch (InvalidOperationException) { } catch (System.ComponentModel.Win32Exception) { }
    }

    [Fact]
    public void ExecutorSetsReadsAndChecksFieldsOnTheLocatedDevice()
    {
        using (Process device = StartDevice())
        {
            try
            {
                string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(folder);
                string script = Path.Combine(folder, "mobile.xml"), log = Path.Combine(folder, "mobile.log.xml");
                // Eleven commands: set qty and read it back through variable {q}, click note and
                // type into it, fill code in rows 1 and 2 of lines, locate the row whose code is
                // B, set qty there with no Row, then check that it landed in row 2.
                File.WriteAllText(script, @"<BXTestScript><SetField ItemID=""qty"" Value=""7"" /><GetFieldValue ItemID=""qty"" Variable=""{q}"" />
                    <CheckField ItemID=""qty"" Value=""{q}"" /><ClickField ItemID=""note"" /><SendText Text=""ab"" /><CheckField ItemID=""note"" Value=""ab"" />
                    <SetField ItemID=""lines"" Column=""code"" Row=""1"" Value=""A"" /><SetField ItemID=""lines"" Column=""code"" Row=""2"" Value=""B"" />
                    <LocateRow ItemID=""lines"" Column=""code"" Value=""B"" /><SetField ItemID=""lines"" Column=""qty"" Value=""3"" />
                    <CheckField ItemID=""lines"" Column=""qty"" Row=""2"" Value=""3"" /></BXTestScript>");
                SboExecutorTests.UseSampleClient();
                var application = new TXTestApplication();
                application.Run();
                var executor = new TXTestScriptExecutor(application, new BxTestExecutorParameters(), folder);
                executor.SetMobileEnvironment(new MobileApplicationDistributor(), "WH9", MobilePlatformType.Android);
                executor.Start(new[] { script, log, "/r" }, false, TXTestScriptExecutor.SW_NONE, false, true);
                // Skips the log's first element and takes the Status of the last child of each
                // remaining one, expecting OK for all eleven commands in order.
                Assert.Equal(Enumerable.Repeat("OK", 11), XDocument.Load(log).Root.Elements().Skip(1).Select(command => (string)command.Elements().Last().Attribute("Status")));
                Assert.Equal(0, TXTestScriptExecutor.ExitCode);
                // Ref is an item of the desktop form, not of the device: the device's failure stands.
                File.WriteAllText(script, @"<BXTestScript><ActivateMenu MenuID=""2050"" /><CheckField FormType=""139"" ItemID=""Ref"" Value=""R-1"" /></BXTestScript>");
                executor.Start(new[] { script, log, "/r" }, false, TXTestScriptExecutor.SW_NONE, false, true);
                // The same executor, script path and log are reused for a second run, which must
                // end with exit code 5.
                Assert.Equal(5, TXTestScriptExecutor.ExitCode);
            }
            finally
            {
                Stop(device);
            }
        }
    }

    // Sends one framed JSON text to the device's port and gives the framed answer, empty when the
    // connection closes without one. A frame that declares more bytes than it holds is cut off.
    static string SendFrame(string json, int declaredBytes = -1)
    {
        // The 5 s receive timeout makes ReadToEnd fail instead of hanging if the device neither
        // answers nor closes.
        using (var client = new TcpClient("127.0.0.1", MobileTester.MOBILE_TESTER_PORT) { ReceiveTimeout = 5000 })
        {
            int length = Encoding.UTF8.GetByteCount(json);
            // When declaredBytes is given, the header can claim more bytes than the body holds,
            // such as 100 for a much shorter body.
            byte[] frame = Encoding.UTF8.GetBytes(string.Format(MobileTester.MOBILE_HEADER_FORMAT, MobileTester.MOBILE_HEADER, declaredBytes < 0 ? length : declaredBytes) + json);
            client.GetStream().Write(frame, 0, frame.Length);
            // Shutting down the send side tells the device that no more bytes are coming, so it
            // sees a cut-off frame instead of waiting for the rest.
            if (declaredBytes > length)
                client.Client.Shutdown(SocketShutdown.Send);
            return new StreamReader(client.GetStream()).ReadToEnd();
        }
    }

    [Fact]
    public void ForeignTypesAreRefusedAndUnicodeTextIsFramedWhole()
    {
        using (Process device = StartDevice())
        {
            try
            {
                // In Grüße, ü and ß take two UTF-8 bytes each, so only a header counting bytes
                // lets the device read the whole body.
                Assert.Contains("\"Ok\":true", SendFrame("{\"$type\":\"BXMobileTester.SetFieldCommandRequest, BXMobileTester\",\"ItemID\":\"n\",\"Value\":\"Grüße\"}"));
                // An empty answer means the device closed the connection without replying.
                Assert.Equal("", SendFrame("{\"$type\":\"System.IO.FileInfo, mscorlib\",\"OriginalPath\":\"x\"}"));
                // A refused or cut-off request leaves the device serving the next one.
                Assert.Equal("", SendFrame("{\"$type\":\"BXMobileTester.SendTextCommandRequest, BXMobileTester\"}", 100));
                // This request is served after the two failed ones, which shows the device still
                // accepts connections.
                Assert.Contains("\"Ok\":true", SendFrame("{\"$type\":\"BXMobileTester.GetFieldCommandRequest, BXMobileTester\",\"ItemID\":\"n\"}"));
            }
            finally
            {
                Stop(device);
            }
        }
        // A device whose answer names a foreign type gets no response object; one whose answer is
        // cut off is an error.
        var listener = new TcpListener(IPAddress.Loopback, MobileTester.MOBILE_TESTER_PORT);
        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listener.Start();
        var fakeDevice = new System.Threading.Thread(() =>
        {
            // Two connections: cut 0 sends a whole frame, and cut 10 declares ten bytes more than
            // it sends; the body is ASCII, so its Length equals its byte count.
            for (int cut = 0; cut <= 10; cut += 10)
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    client.GetStream().Read(new byte[MobileTester.MOBILE_MAX_TCP_SIZE], 0, MobileTester.MOBILE_MAX_TCP_SIZE);
                    string json = "{\"$type\":\"System.IO.FileInfo, mscorlib\",\"OriginalPath\":\"x\"}";
                    byte[] frame = Encoding.UTF8.GetBytes(string.Format(MobileTester.MOBILE_HEADER_FORMAT, MobileTester.MOBILE_HEADER, json.Length + cut) + json);
                    client.GetStream().Write(frame, 0, frame.Length);
                }
        });
        fakeDevice.Start();
        try
        {
            // The context is set to loopback by hand, so Execute goes straight to the listener
            // without locating a client.
            var context = new MobileApplicationContext { ClientIPAddress = IPAddress.Loopback };
            // First connection: a whole frame naming FileInfo, whose type is refused, so Execute
            // returns null.
            Assert.Null(new MobileApplicationDistributor().Execute(context, new SendTextCommandRequest("x")));
            // The second connection waits for ten bytes that never come; Execute runs as a task so
            // the wait is bounded.
            var cutOff = System.Threading.Tasks.Task.Run(() => new MobileApplicationDistributor().Execute(context, new SendTextCommandRequest("x")));
            // Wait rethrows Execute's error wrapped in an AggregateException; if no error comes
            // within 10 s, Wait just returns false and this assertion fails.
            Assert.ThrowsAny<Exception>(() => cutOff.Wait(10000));
        }
        finally
        {
            // Joined before Stop, so the listener thread handles both connections before the port
            // is released.
            fakeDevice.Join();
            listener.Stop();
        }
    }

    [Fact]
    public void ADeviceThatAnswersLateIsStillLocated()
    {
        Environment.SetEnvironmentVariable(MobileLocator.ADDRESS_VARIABLE, "127.0.0.1");
        // Binds the device's UDP port directly, so this test answers the locator's query itself.
        using (var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, MobileTester.MOBILE_TESTER_PORT)))
        {
            var lateDevice = new System.Threading.Thread(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                device.Receive(ref from);
                // Holds the reply back four seconds; LocateClient must still return true and
                // record the sender's address.
                System.Threading.Thread.Sleep(4000);
                // After the keyword come bar-separated fields whose first four match the platform,
                // application id, server and database of the context below.
                byte[] reply = Encoding.UTF8.GetBytes("BXReportConfiguration|Android|WH9|srv|db|0");
                device.Send(reply, reply.Length, from);
            });
            lateDevice.Start();
            var context = new MobileApplicationContext { Server = "srv", Database = "db", MobileApplicationId = "WH9", PlatformType = "Android" };
            Assert.True(new MobileLocator().LocateClient(context));
            Assert.Equal(IPAddress.Loopback, context.ClientIPAddress);
            lateDevice.Join();
        }
    }

    [Fact]
    public void ADeviceThatDoesNotAnswerIsTheExecutorsError()
    {
        // Nothing listens on the device port here, so locating fails.
        Environment.SetEnvironmentVariable(MobileLocator.ADDRESS_VARIABLE, "127.0.0.1");
        SboExecutorTests.UseSampleClient();
        var application = new TXTestApplication();
        application.Run();
        var executor = new TXTestScriptExecutor(application, new BxTestExecutorParameters(), ".");
        // Assert.Throws requires exactly Exception, not a subclass, carrying this message.
        var error = Assert.Throws<Exception>(() => executor.SetMobileEnvironment(new MobileApplicationDistributor(), "WH9", MobilePlatformType.Android));
        Assert.Equal("Mobile Distributor: Client not found", error.Message);
    }
}
