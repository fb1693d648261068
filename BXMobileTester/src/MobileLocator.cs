using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
namespace BXMobileTester
{
    /// <summary>
    /// Finds the device running an app by broadcasting a UDP query on port 55588 and waiting for a
    /// matching reply.
    /// </summary>
    public class MobileLocator : IDisposable
    {
        /// <summary>The setting that sends the query to one address (e.g. 127.0.0.1) instead of the broadcast address.</summary>
        public const string ADDRESS_VARIABLE = "BXMOBILE_LOCATOR_ADDRESS";
        private readonly object dataLock = new object();
        /// <summary>
        /// Runs on its own thread. A successful reply is the only thing that writes
        /// ClientIPAddress, which LocateClient reads to judge the outcome.
        /// </summary>
        private void Locator(MobileApplicationContext applicationContext)
        {
            UdpClient client = null;
            try
            {
                // Initialize
                IPEndPoint iPEndPointBroadcast = new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable(ADDRESS_VARIABLE) ?? IPAddress.Broadcast.ToString()), MobileTester.MOBILE_TESTER_PORT);
                // The request has five pipe-separated fields. Any '|' inside a context value
                // shifts the fields the device sees.
                string message = String.Format("{0}|{1}|{2}|{3}|{4}", MobileTester.MOBILE_TESTER_QUERYCONFIG, applicationContext.PlatformType, applicationContext.MobileApplicationId, applicationContext.Server, applicationContext.Database);
                byte[] dataSend = Encoding.UTF8.GetBytes(message);
                // Send request
                client = new UdpClient();
                // Address reuse lets several locators share the port on one machine.
                client.Client.ExclusiveAddressUse = false;
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                bool located = false;
                // Up to three send attempts, each ending only through a SocketException. Any other
                // exception leaves the loop and is rethrown to the thread, which ends.
                int retryCount = MobileTester.MOBILE_LOCATOR_ATTEMP_COUNT;
                while (!located && retryCount > 0)
                {
                    try
                    {
                        // Send request
                        retryCount--;
                        IAsyncResult sendAsyncResult = client.BeginSend(dataSend, dataSend.Length, iPEndPointBroadcast, null, null);
                        if (!sendAsyncResult.AsyncWaitHandle.WaitOne(MobileTester.MOBILE_LOCATOR_SEND_TIMEOUT)) throw new Exception("Mobile Locator: Send timeout");   // Send timeout
                        // Complete send, send size check
                        int sendSize = client.EndSend(sendAsyncResult);
                        if (sendSize == dataSend.Length)
                        {
                            // Receive response
                            IAsyncResult receiveAsyncResult = null;
                            while (!located)
                            {
                                // Receives from any sender. EndReceive overwrites this endpoint
                                // with the sender's address.
                                IPEndPoint iPEndPointAny = new IPEndPoint(IPAddress.Any, MobileTester.MOBILE_TESTER_PORT);
                                if (receiveAsyncResult == null) receiveAsyncResult = client.BeginReceive(null, null);
                                // On a 3-second timeout nothing happens and the inner loop waits
                                // again for the same receive. Only a valid reply or the caller's
                                // abort ends it.
                                if (receiveAsyncResult.AsyncWaitHandle.WaitOne(MobileTester.MOBILE_LOCATOR_RECEIVE_TIMEOUT))
                                {
                                    // Complete receive; the query stays in dataSend for a retry.
                                    byte[] dataReceived = client.EndReceive(receiveAsyncResult, ref iPEndPointAny);
                                    receiveAsyncResult = null;
                                    message = Encoding.UTF8.GetString(dataReceived, 0, dataReceived.Length);
                                    // Every datagram, including unrelated ones, arrives here. Only
                                    // the reply command below is acted on.
                                    if (iPEndPointAny.Address != IPAddress.Any && message != null)
                                    {
                                        string[] parts = message.Split(new char[] { '|' });
                                        if (parts.Length > 0)
                                        {
                                            string command = parts[0];
                                            switch (command)
                                            {
                                                case MobileTester.MOBILE_TESTER_REPORTCONFIG:
                                                    // The reply needs exactly six fields: command,
                                                    // platform, application id, server, database,
                                                    // result.
                                                    if (parts.Length == 6)
                                                    {
                                                        string _platform = parts[1];
                                                        string _mobileApplicationId = parts[2];
                                                        string _server = parts[3];
                                                        string _database = parts[4];
                                                        string _result = parts[5];
                                                        // Only result "0" is accepted. Any other reply is
                                                        // ignored and the wait continues.
                                                        if (_result == "0")
                                                        {
                                                            // Setting located here ends both loops after this
                                                            // reply.
                                                            lock (dataLock)
                                                            {
                                                                // Set the context
                                                                applicationContext.MobileApplicationId = _mobileApplicationId;
                                                                applicationContext.PlatformType = _platform;
                                                                // LocateClient tests this field against
                                                                // IPAddress.Any, so it is written last among the
                                                                // outputs it relies on.
                                                                applicationContext.ClientIPAddress = iPEndPointAny.Address;
                                                                located = true;
                                                            }
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else throw new Exception(String.Format("Mobile Locator: Send size invalid: {0} <-> {1}", sendSize, dataSend.Length));

                    }
                    catch (SocketException)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
                throw ex;
            }
            finally
            {
                if (client != null)
                {
                    client.Close();
                    client = null;
                }
            }
        }
        /// <summary>
        /// Returns true only if a device answered within about 10 seconds. The context is updated
        /// in place with the device's details.
        /// </summary>
        public bool LocateClient(MobileApplicationContext applicationContext)
        {
            // Resetting to Any first means a stale address from an earlier call cannot count as
            // success.
            applicationContext.ClientIPAddress = IPAddress.Any;
            // Spawn the Locator in a thread; its failure, already printed, leaves the address unset.
            Thread thread = new Thread(() => { try { Locator(applicationContext); } catch (Exception) { } });
            thread.IsBackground = true;
            thread.Start();
            // Allows 10 seconds overall. That covers the three 3-second send waits, but the
            // receive loop only ends by success or abort.
            thread.Join(MobileTester.MOBILE_LOCATOR_TIMEOUT);
            // Aborting is the only way to stop a locator still waiting for a reply. The lock keeps
            // the abort out of a context update in progress.
            lock (dataLock)
            {
                if (thread.IsAlive)
                {
                    thread.Abort();
                }
            }
            if (applicationContext.ClientIPAddress != IPAddress.Any)
            {
                return true;
            }
            return false;
        }
        public void Dispose()
        {
        }
    }
}
