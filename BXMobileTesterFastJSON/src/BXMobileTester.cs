/*
 * Lets a test host find a mobile client on the local network and send it JSON commands over TCP,
 * and provides the client-side listeners that answer. Discovery is a UDP exchange on
 * MOBIL_TESTER_PORT: MobileLocator sends a BXQueryConfiguration line, and each MobileTransponder
 * that matches replies with BXReportConfiguration and its lock flag. MobileApplicationDistributor
 * caches found clients as MobileApplicationContext objects, grouped first by server, database and
 * application id and then by platform type. Its Execute frames a BaseCommandRequest as a 20-byte
 * header plus a UTF-8 JSON body. MobileObserver on the client reads the same frame, hands the
 * request to a MobileProcessor delegate and frames the response back. Both ends accept a body only
 * if every "$type" in it resolves to a BaseCommand type.
 */
using System;
using System.Collections.Generic;  
using System.Text;  
using System.Net;  
using System.Net.Sockets;  
using System.Threading;

using fastJSON;

namespace BXMobileTester
{
    /// <summary>
    /// Root of every type that may appear in a "$type" entry of a message; HasOnlyCommandTypes
    /// rejects any other type, so new request or response classes must derive from it.
    /// </summary>
    public class BaseCommand
    {
        public BaseCommand()
        {
        }
    }
    // --------------------------------------------------------------------------------
    public class BaseCommandResponse : BaseCommand
    {
        /// <summary>
        /// False, together with ErrorMessage, reports a command that failed on the client; a null
        /// result from Execute is a separate case meaning no valid reply arrived at all.
        /// </summary>
        public bool Ok { get; set; }
        public string ErrorMessage { get; set; }

        public BaseCommandResponse()
        {
        }

        /// <summary>
        /// Builds a finished result in one step, e.g. new BaseCommandResponse(false, "Item not
        /// found") for a failure.
        /// </summary>
        public BaseCommandResponse(bool ok,
                                   string errorMessage)
        {
            this.Ok = ok;
            this.ErrorMessage = errorMessage;
        }
    }
    // --------------------------------------------------------------------------------
    public class BaseCommandRequest : BaseCommand
    {
        /// <summary>
        /// Base for messages sent to the client; MobileObserver casts the deserialized body to this
        /// type and closes the connection without a reply when the cast gives null.
        /// </summary>
        public BaseCommandRequest()
        {
        }
    }
    // --------------------------------------------------------------------------------
    public class ClickCommandRequest : BaseCommandRequest
    {
        /// <summary>
        /// Describes one click on the client; this transport carries the fields as they are and
        /// leaves their meaning to the client's processor.
        /// </summary>
        public string FormType { get; set; }
        public string ItemID { get; set; }
        public string Column { get; set; }
        /// <summary>
        /// Row and IgnoreError are nullable so a request can leave them unset.
        /// </summary>
        public int? Row { get; set; }
        public string SelectValue { get; set; }
        public string ClickType { get; set; }
        public string AutoMsgBox { get; set; }
        public bool? IgnoreError { get; set; }

        public ClickCommandRequest()
        {
        }

        /// <summary>
        /// Fills every property in one call; any argument may be null.
        /// </summary>
        public ClickCommandRequest(string formType,
                                   string itemID,
                                   string column,
                                   int? row,
                                   string selectValue,
                                   string clickType,
                                   string autoMsgBox,
                                   bool? ignoreError)
        {
            this.FormType = formType;
            this.ItemID = itemID;
            this.Column = column;
            this.Row = row;
            this.SelectValue = selectValue;
            this.ClickType = clickType;
            this.AutoMsgBox = autoMsgBox;
            this.IgnoreError = ignoreError;
        }
    }
    // --------------------------------------------------------------------------------
    public class MobileApplicationContext
    {
        /// <summary>
        /// Cache key from CreateKey, set once when the context is created; it is not rebuilt when a
        /// successful locate overwrites MobileApplicationId.
        /// </summary>
        public string Key { get; set; }

        public string Server { get; set; }
        public string Database { get; set; }
        public string MobileApplicationId { get; set; }
        /// <summary>
        /// May be empty when searching; a successful locate overwrites it with the platform the
        /// client reported, and that value then decides where the context is cached.
        /// </summary>
        public string PlatformType { get; set; }

        /// <summary>
        /// Target of Execute's TCP connection; LocateClient sets it to IPAddress.Any as a not-found
        /// marker, and Locator replaces it with the replying client's address.
        /// </summary>
        public IPAddress ClientIPAddress { get; set; }
        public string CurrentForm { get; set; }

        /// <summary>
        /// Joins the three parts with underscores, e.g. server "srv1", database "db" and id "WH9"
        /// give "srv1_db_WH9"; a null part formats as empty.
        /// </summary>
        public static string CreateKey(string server, string database, string applicationId)
        {
            return string.Format("{0}_{1}_{2}", server, database, applicationId);
        }
    }
    // --------------------------------------------------------------------------------
    public class MobileApplicationDistributor : IDisposable
    {
        /// <summary>
        /// Shared by every Execute call and set once in the constructor.
        /// </summary>
        private JSONParameters myJSONParameters = null;
        private MobileLocator myLocator = null;
        /// <summary>
        /// Two-level cache: a CreateKey result maps to a dictionary from platform type to context.
        /// Filled only by AddApplicationContext and never cleared.
        /// </summary>
        private Dictionary<string, Dictionary<string, MobileApplicationContext>> myApplicationContextGroups = new Dictionary<string, Dictionary<string, MobileApplicationContext>>();

        public MobileApplicationDistributor()
        {
            myJSONParameters = new JSONParameters();
            // With global types off, fastJSON writes each object's type name inline as "$type",
            // which is the form HasOnlyCommandTypes accepts; a "$types" table is rejected there.
            myJSONParameters.UsingGlobalTypes = false;

            myLocator = new MobileLocator();
        }

        /// <summary>
        /// Sends one request to applicationContext.ClientIPAddress and waits for the reply on the
        /// same connection, opening and closing one connection per call. The context must already
        /// hold a located address, normally from FindApplicationContext. Returns null when the
        /// request is null; when the reply is missing, has a bad header, is too long, or fails the
        /// type check; and when any exception occurs, which is written to the console.
        /// </summary>
        public BaseCommandResponse Execute(MobileApplicationContext applicationContext,
                                           BaseCommandRequest commandRequest)
        {
            TcpClient tcpClient = null;

            BaseCommandResponse commandResponse = null;

            try
            {
                if (commandRequest != null)
                {
                    string cmdTextOut = JSON.ToJSON(commandRequest, myJSONParameters);
				    
                    StringBuilder commandBinaryOut = new StringBuilder();
                    // The length counts UTF-8 bytes, not characters: a 57-byte body gives
                    // "BXMobileTester000057", a 14-character marker plus 6 zero-padded digits, 20
                    // bytes in all. The header is plain ASCII, so encoding header and body
                    // together keeps that count exact.
                    commandBinaryOut.AppendFormat(MobileTester.MOBIL_HEADER_FORMAT, MobileTester.MOBIL_HEADER, System.Text.Encoding.UTF8.GetByteCount(cmdTextOut));
                    commandBinaryOut.Append(cmdTextOut);
                    byte[] commandBinaryOutBytes = System.Text.Encoding.UTF8.GetBytes(commandBinaryOut.ToString());

                    tcpClient = new TcpClient();
                    // Blocks until connected; a refused connection throws and ends in the catch
                    // below with a null result.
                    tcpClient.Connect(new IPEndPoint(applicationContext.ClientIPAddress, MobileTester.MOBIL_TESTER_PORT));
                    NetworkStream commandStream = tcpClient.GetStream();
                    commandStream.Write(commandBinaryOutBytes, 0, commandBinaryOutBytes.Length);
                    commandStream.Flush();

                    // One buffer of MOBIL_MAX_TCP_SIZE (16384) bytes holds the whole reply body;
                    // the header goes into its first 20 bytes and the body then overwrites it from
                    // offset 0.
                    byte[] commandBinaryIn = new byte[MobileTester.MOBIL_MAX_TCP_SIZE];
                    // Asks for exactly the header length; a first read that returns fewer than 20
                    // bytes is treated as no data.
                    int commandBinaryInSize = commandStream.Read(commandBinaryIn, 0, MobileTester.MOBIL_HEADER_SIZE);

                    if (commandBinaryInSize == MobileTester.MOBIL_HEADER_SIZE)
                    {
                        string commandHeader = System.Text.Encoding.UTF8.GetString(commandBinaryIn, 0, MobileTester.MOBIL_HEADER_SIZE);

                        if (commandHeader.StartsWith(MobileTester.MOBIL_HEADER))
                        {
                            int commandLength = -1;
                            try
                            {
                                // The digits at offsets 14 to 19 are the body length; if they
                                // don't parse, the length stays -1.
                                commandLength = int.Parse(commandHeader.Substring(MobileTester.MOBIL_HEADER_LEN_OFFSET, MobileTester.MOBIL_HEADER_LEN_SIZE));
                            }
                            catch
                            {
                            }

                            // Keeps the body within the buffer; a longer announced reply is
                            // dropped without being read.
                            if (commandLength <= MobileTester.MOBIL_MAX_TCP_SIZE)
                            {
                                int readOffset = 0;
                                // TCP can deliver the body in pieces, so reading repeats until
                                // commandLength bytes have arrived or the peer closes and Read
                                // returns 0.
                                while (readOffset < commandLength)
                                {
                                    commandBinaryInSize = commandStream.Read(commandBinaryIn, readOffset, commandLength - readOffset);
                                    if (commandBinaryInSize <= 0)
                                    {
                                        break;
                                    }
                                    readOffset += commandBinaryInSize;
                                }

                                string cmdTextIn = System.Text.Encoding.UTF8.GetString(commandBinaryIn, 0, commandLength);
                                // The body is first parsed into plain dictionaries and lists and
                                // checked, before fastJSON is allowed to create typed objects from
                                // it.
                                if (HasOnlyCommandTypes(JSON.Parse(cmdTextIn)))
                                {
                                    // A body whose root type is a request rather than a response
                                    // class becomes null through the as cast.
                                    commandResponse = JSON.ToObject(cmdTextIn, myJSONParameters) as BaseCommandResponse;
                                }
                            }
                            else
                            {
                                // error: command length is too big
                            }
                        }
                        else
                        {
                            // invalid header
                        }
                    }
                    else
                    {
                        // no data
                    }
                }
                else
                {
                    // do nothing
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }
            finally
            {
                // Closing the TcpClient also releases the NetworkStream taken from it.
                if (tcpClient != null)
                {
                    tcpClient.Close();
                }
            }

            return commandResponse;
        }

        /// <summary>
        /// Walks a JSON.Parse tree, where objects are dictionaries, arrays are lists and anything
        /// else is a leaf. It returns false as soon as an object holds a "$types" table or a
        /// "$type" that doesn't resolve to BaseCommand or a subclass. For example, "System.String"
        /// resolves but fails the BaseCommand check. An object without "$type" passes if all its
        /// values pass, and leaves, including null, return true.
        /// </summary>
        private static bool HasOnlyCommandTypes(object node)
        {
            Dictionary<string, object> map = node as Dictionary<string, object>;
            if (map != null)
            {
                // Global types are off on both ends, so a legitimate message never carries this
                // table, and its presence alone rejects the body.
                if (map.ContainsKey("$types"))
                {
                    return false;
                }
                object typeName;
                if (map.TryGetValue("$type", out typeName))
                {
                    Type type = null;
                    try
                    {
                        // A non-string "$type" is looked up as an empty name. Whether resolution
                        // throws or returns null, type stays null and the node is rejected.
                        type = Type.GetType(typeName as string ?? string.Empty, false);
                    }
                    catch
                    {
                    }
                    if (type == null || !typeof(BaseCommand).IsAssignableFrom(type))
                    {
                        return false;
                    }
                }
                // Values are checked after the node's own type, so nested objects and arrays are
                // held to the same rule at every depth.
                foreach (object value in map.Values)
                {
                    if (!HasOnlyCommandTypes(value))
                    {
                        return false;
                    }
                }
                return true;
            }
            List<object> list = node as List<object>;
            if (list != null)
            {
                foreach (object value in list)
                {
                    if (!HasOnlyCommandTypes(value))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a cached context, or on a miss builds one and runs the UDP search, which can
        /// take up to MOBIL_LOCATOR_TIMEOUT (5 seconds). A found client is cached; otherwise an
        /// exception is thrown. The lookup uses the platformType passed in, while the cache entry
        /// uses the platform the client reported.
        /// </summary>
        public MobileApplicationContext FindApplicationContext(string server,
                                                               string database,
                                                               string applicationId,
                                                               string platformType)
        {
            MobileApplicationContext applicationContext = GetApplicationContext(server, database, applicationId, platformType);
            if (applicationContext == null)
            {
                applicationContext = new MobileApplicationContext();
                applicationContext.Key = MobileApplicationContext.CreateKey(server, database, applicationId);
                applicationContext.Server = server;
                applicationContext.Database = database;
                applicationContext.MobileApplicationId = applicationId;
                applicationContext.PlatformType = platformType;

                if (myLocator.LocateClient(applicationContext))
                {
                    // The context now carries the reported platform type, so it is cached under
                    // that and not under the caller's possibly empty argument.
                    AddApplicationContext(applicationContext);
                }
                else
                {
                    throw new Exception("Mobile Client not found.");
                }
            }
            return applicationContext;
        }

        /// <summary>
        /// Looks up the group for server, database and id. With a platform type it returns that
        /// exact entry; with a null or empty one it returns the first entry the group enumerates.
        /// Returns null when nothing matches, and it never contacts the network.
        /// </summary>
        public MobileApplicationContext GetApplicationContext(string server,
                                                              string database,
                                                              string applicationId,
                                                              string platformType)
        {
            MobileApplicationContext result = null;

            string applicationContextKey = MobileApplicationContext.CreateKey(server, database, applicationId);

            Dictionary<string, MobileApplicationContext> applicationContextGroup = null;
            if (myApplicationContextGroups.TryGetValue(applicationContextKey, out applicationContextGroup))
            {
                if (!string.IsNullOrEmpty(platformType))
                {
                    if (applicationContextGroup.TryGetValue(platformType, out result))
                    {
                        return result;
                    }
                }
                else
                {
                    // Returns on the first iteration; with several platforms cached under one key,
                    // which one comes first depends on dictionary enumeration order.
                    foreach (MobileApplicationContext applicationContext in applicationContextGroup.Values)
                    {
                        return applicationContext;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds to the group for applicationContext.Key, creating the group on first use; a second
        /// context with the same key and platform type throws instead of replacing the first.
        /// </summary>
        public void AddApplicationContext(MobileApplicationContext applicationContext)
        {
            Dictionary<string, MobileApplicationContext> applicationList = null;
            if (myApplicationContextGroups.TryGetValue(applicationContext.Key, out applicationList))
            {
                if (!applicationList.ContainsKey(applicationContext.PlatformType))
                {
                    applicationList.Add(applicationContext.PlatformType, applicationContext);
                }
                else
                {
                    throw new Exception(string.Format("MobileApplicationContext already contains Server_Database_ApplicationId/PlatformType entry: {0}/{1}", applicationContext.Key, applicationContext.PlatformType));
                }
            }
            else
            {
                applicationList = new Dictionary<string, MobileApplicationContext>();
                applicationList.Add(applicationContext.PlatformType, applicationContext);
                myApplicationContextGroups.Add(applicationContext.Key, applicationList);
            }

        }


        /// <summary>
        /// Disposes the locator once; a second call does nothing because the field is nulled.
        /// </summary>
        public void Dispose()
        {

            if (myLocator != null)
            {
                myLocator.Dispose();
                myLocator = null;
            }
        }
    }
    // --------------------------------------------------------------------------------
    public class MobileApplicationId
    {
        /// <summary>
        /// Application ids a caller can pass; discovery compares ids only as plain strings.
        /// </summary>
        public const string WH9 = "WH9";
        public const string PDC = "PDC";
    }
    // --------------------------------------------------------------------------------
    public class MobileLocator : IDisposable
    {
        // The setting that sends the query to one address (e.g. 127.0.0.1) instead of the broadcast address.
        public const string ADDRESS_VARIABLE = "BXMOBILE_LOCATOR_ADDRESS";
        /// <summary>
        /// Taken by the worker thread while it writes a located client's details into the shared
        /// context.
        /// </summary>
        private readonly object dataLock = new object();


        /// <summary>
        /// Runs on the thread started by LocateClient: it sends one query datagram, then receives
        /// until some client reports an unlocked configuration. It has no timeout of its own;
        /// LocateClient bounds it. Any exception, including a failed send, ends the search with the
        /// context unchanged.
        /// </summary>
        private void Locator(MobileApplicationContext applicationContext)
        {
            UdpClient locatorClient = null;

            try
            {
                IPEndPoint ipLocatorEndPoint = new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable(ADDRESS_VARIABLE) ?? IPAddress.Broadcast.ToString()), MobileTester.MOBIL_TESTER_PORT);

                // Fields are platform type, application id, server and database, and an empty
                // field matches any client. For example, "BXQueryConfiguration||WH9|srv1|db" asks
                // for WH9 on any platform.
                string cmdTextOut = string.Format("{0}|{1}|{2}|{3}|{4}", MobileTester.MOBIL_TESTER_QUERYCONFIG, applicationContext.PlatformType, applicationContext.MobileApplicationId, applicationContext.Server, applicationContext.Database);
                byte[] commandBinaryOut = System.Text.Encoding.UTF8.GetBytes(cmdTextOut);

                locatorClient = new UdpClient();
                // Sent from an unbound UdpClient, so the socket gets an ephemeral local port; the
                // transponder replies to that port, which Receive below reads.
                locatorClient.Send(commandBinaryOut, commandBinaryOut.Length, ipLocatorEndPoint);

                bool located = false;
                while (!located)
                {
                    // Receive overwrites this endpoint with the sender of each datagram.
                    IPEndPoint ipMobileEndPoint = new IPEndPoint(IPAddress.Any, MobileTester.MOBIL_TESTER_PORT);
                    commandBinaryOut = locatorClient.Receive(ref ipMobileEndPoint);
                    string cmdTextIn = System.Text.Encoding.UTF8.GetString(commandBinaryOut, 0, commandBinaryOut.Length);

                    if (ipMobileEndPoint.Address != IPAddress.Any)
                    {
                        if (cmdTextIn != null)
                        {
                            string[] cmdCommand = cmdTextIn.Split('|');
                            if (cmdCommand.Length > 0)
                            {
                                string cmdType = cmdCommand[0];
                                switch (cmdType)
                                {
                                    case MobileTester.MOBIL_TESTER_REPORTCONFIG:
                                        // A report has six fields: type, platform, id, server,
                                        // database and lock flag. Replies with any other count are
                                        // ignored, and receiving continues.
                                        if (cmdCommand.Length == 6)
                                        {
                                            string cmdPlatformType = cmdCommand[1];
                                            string cmdApplicationId = cmdCommand[2];
                                            string cmdServer = cmdCommand[3];
                                            string cmdDatabase = cmdCommand[4];
                                            string cmdLocked = cmdCommand[5];

                                            // no lock?
                                            if (cmdLocked == "0")
                                            {
                                                // A locked client ("1") is passed over, and the loop
                                                // keeps waiting for another client to answer.
                                                lock (dataLock)
                                                {
                                                    // Adopts the reported id and platform, so after a
                                                    // query with empty fields the context describes the
                                                    // actual client.
                                                    applicationContext.MobileApplicationId = cmdApplicationId;
                                                    applicationContext.PlatformType = cmdPlatformType;
                                                    applicationContext.ClientIPAddress = ipMobileEndPoint.Address;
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
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }
            finally
            {
                if (locatorClient != null)
                {
                    locatorClient.Close();
                    locatorClient = null;
                }
            }
        }

        /// <summary>
        /// Runs Locator on a background thread and waits at most MOBIL_LOCATOR_TIMEOUT (5000 ms).
        /// Returns true only if Locator stored a client address; the first unlocked report wins
        /// because Locator stops there.
        /// </summary>
        public bool LocateClient(MobileApplicationContext applicationContext)
        {
            // Not-found marker; only a successful Locator replaces it.
            applicationContext.ClientIPAddress = IPAddress.Any;

            Thread locatorThread = new Thread(() => Locator(applicationContext));
            // Background, so a search still blocked in Receive does not keep the process alive.
            locatorThread.IsBackground = true;
            locatorThread.Start();
            locatorThread.Join(MobileTester.MOBIL_LOCATOR_TIMEOUT);

            if (locatorThread.IsAlive)
            {
                // Gives up on a search still running after the timeout.
                locatorThread.Abort();
            }

            return (applicationContext.ClientIPAddress != System.Net.IPAddress.Any);
        }

        /// <summary>
        /// Holds no resources; each search creates and closes its own UdpClient.
        /// </summary>
        public void Dispose()
        {
        }
    }
    // --------------------------------------------------------------------------------
    public class MobileTransponder : IDisposable
    {
        /// <summary>
        /// Started in the constructor and stopped in Dispose.
        /// </summary>
        Thread myTransponderThread = null;
        MobileClientDescriptor myClientDescriptor = null;
        /// <summary>
        /// Same socket as the listener's local variable, kept here so Dispose can close it.
        /// </summary>
        UdpClient myTransponderClient = null;

        /// <summary>
        /// Lock flag sent in every configuration reply; it is changed by BXLockClient and
        /// BXUnlockClient datagrams on the listener thread.
        /// </summary>
        bool myLocked = false;

        /// <summary>
        /// Starts listening at once. The descriptor's fields are read for every query, so changing
        /// them later changes what the client reports.
        /// </summary>
        public MobileTransponder(MobileClientDescriptor clientDescriptor)
        {
            myClientDescriptor = clientDescriptor;

            myTransponderThread = new Thread(TransponderListen);
            myTransponderThread.IsBackground = true;
            myTransponderThread.Start();
        }
        /// <summary>
        /// Client-side UDP responder on MOBIL_TESTER_PORT that handles each datagram on its own. A
        /// matching configuration query gets a report, lock and unlock toggle myLocked and always
        /// get an ok or error reply, and any other first field is ignored. Exceptions while
        /// handling a datagram are swallowed by the inner catch, and the loop goes on.
        /// </summary>
        void TransponderListen()
        {
            UdpClient transponderClient = null;

            try
            {
                transponderClient = myTransponderClient = new UdpClient();
                transponderClient.ExclusiveAddressUse = false;
                transponderClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, MobileTester.MOBIL_MAX_UDP_SIZE);
                // Non-exclusive use and ReuseAddress let more than one socket on this machine bind
                // the same port.
                transponderClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Bound to every local interface, so broadcast queries arrive.
                transponderClient.Client.Bind(new IPEndPoint(IPAddress.Any, MobileTester.MOBIL_TESTER_PORT));

                while (true)
                {
                    try
                    {
                        // Receive fills in the sender, which becomes the reply address.
                        IPEndPoint ipLocatorEndPoint = new IPEndPoint(IPAddress.Any, 0);
                        byte[] commandBinaryOut = transponderClient.Receive(ref ipLocatorEndPoint);
                        string cmdTextIn = System.Text.Encoding.UTF8.GetString(commandBinaryOut, 0, commandBinaryOut.Length);

                        string[] cmdCommand = cmdTextIn.Split('|');
                        bool cmdResult = false;
                        string cmdErrorMessage = string.Empty;
                        if (cmdCommand.Length > 0)
                        {
                            string cmdType = cmdCommand[0];
                            switch (cmdType)
                            {
                                case MobileTester.MOBIL_TESTER_QUERYCONFIG:
                                    // A query needs exactly five fields; any other count gets no
                                    // reply.
                                    if (cmdCommand.Length == 5)
                                    {
                                        string cmdPlatformType = cmdCommand[1];
                                        string cmdApplicationId = cmdCommand[2];
                                        string cmdServer = cmdCommand[3];
                                        string cmdDatabase = cmdCommand[4];

                                        // Each non-empty query field must equal the descriptor's
                                        // value, and an empty field matches anything. For example,
                                        // platform "" with id "WH9" matches a descriptor with id
                                        // "WH9" on any platform.
                                        bool isFound = true;

                                        if (!string.IsNullOrEmpty(cmdPlatformType))
                                        {
                                            if (cmdPlatformType != myClientDescriptor.PlatformType)
                                            {
                                                isFound = false;
                                            }
                                        }

                                        if (!string.IsNullOrEmpty(cmdApplicationId))
                                        {
                                            if (cmdApplicationId != myClientDescriptor.ApplicationId)
                                            {
                                                isFound = false;
                                            }
                                        }

                                        if (!string.IsNullOrEmpty(cmdServer))
                                        {
                                            if (cmdServer != myClientDescriptor.Server)
                                            {
                                                isFound = false;
                                            }
                                        }

                                        if (!string.IsNullOrEmpty(cmdDatabase))
                                        {
                                            if (cmdDatabase != myClientDescriptor.Database)
                                            {
                                                isFound = false;
                                            }
                                        }

                                        // Non-matching queries get no reply, so the locator keeps
                                        // waiting for another client.
                                        if (isFound)
                                        {
                                            // Reply carries the descriptor's own values and "1" or
                                            // "0" for the lock flag; the locator only accepts "0".
                                            cmdTextIn = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", MobileTester.MOBIL_TESTER_REPORTCONFIG, myClientDescriptor.PlatformType, myClientDescriptor.ApplicationId, myClientDescriptor.Server, myClientDescriptor.Database, myLocked ? "1" : "0");
                                            commandBinaryOut = System.Text.Encoding.UTF8.GetBytes(cmdTextIn);
                                            transponderClient.Send(commandBinaryOut, commandBinaryOut.Length, ipLocatorEndPoint);
                                        }
                                    }
                                    break;
                                // Any datagram whose first field is BXLockClient counts, whatever
                                // else it holds. The reply is "BXOk|" on success or
                                // "BXError|Already locked".
                                case MobileTester.MOBIL_TESTER_LOCK:
                                    if (!myLocked)
                                    {
                                        myLocked = true;
                                        cmdResult = true;
                                    }
                                    else
                                    {
                                        cmdErrorMessage = "Already locked";
                                    }

                                    cmdTextIn = string.Format("{0}|{1}", (cmdResult) ? MobileTester.MOBIL_TESTER_OK : MobileTester.MOBIL_TESTER_ERROR, cmdErrorMessage);
                                    commandBinaryOut = System.Text.Encoding.UTF8.GetBytes(cmdTextIn);
                                    transponderClient.Send(commandBinaryOut, commandBinaryOut.Length, ipLocatorEndPoint);
                                    break;
                                // Mirror of lock: "BXOk|" when it clears the flag, "BXError|Not
                                // locked" when it was already clear.
                                case MobileTester.MOBIL_TESTER_UNLOCK:
                                    if (myLocked)
                                    {
                                        myLocked = false;
                                        cmdResult = true;
                                    }
                                    else
                                    {
                                        cmdErrorMessage = "Not locked";
                                    }

                                    cmdTextIn = string.Format("{0}|{1}", (cmdResult) ? MobileTester.MOBIL_TESTER_OK : MobileTester.MOBIL_TESTER_ERROR, cmdErrorMessage);
                                    commandBinaryOut = System.Text.Encoding.UTF8.GetBytes(cmdTextIn);
                                    transponderClient.Send(commandBinaryOut, commandBinaryOut.Length, ipLocatorEndPoint);
                                    break;
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            finally
            {
                if (transponderClient != null)
                {
                    transponderClient.Close();
                }
            }
        }

        /// <summary>
        /// Stops the listener and releases the UDP port by closing its socket.
        /// </summary>
        public void Dispose()
        {
            myTransponderThread.Abort();
            // The abort does not end a blocking receive; closing the socket does.
            if (myTransponderClient != null)
                myTransponderClient.Close();
        }
    }
    // --------------------------------------------------------------------------------
    public class MobileObserver : IDisposable
    {
        JSONParameters myJSONParameters = null;
        /// <summary>
        /// Called on the listener thread for every accepted request; its return value becomes the
        /// reply.
        /// </summary>
        MobileProcessor myCommandProcessor = null;
        Thread myObserverThread = null;
        /// <summary>
        /// Kept so Dispose can stop the listener that the thread is blocked on.
        /// </summary>
        TcpListener myObserverListener = null;

        public MobileObserver(MobileProcessor commandProcessor)
        {
            myJSONParameters = new JSONParameters();
            // Matches the distributor's settings, so both ends use inline "$type" names.
            myJSONParameters.UsingGlobalTypes = false;

            myCommandProcessor = commandProcessor;
            myObserverThread = new Thread(ObserverListen);
            myObserverThread.IsBackground = true;
            myObserverThread.Start();
        }

        /// <summary>
        /// Client-side TCP server on MOBIL_TESTER_PORT. TCP and UDP ports are separate, so it
        /// coexists with the transponder on the same number. Connections are served one at a time:
        /// read a framed request, check and deserialize it, run the processor, write a framed reply
        /// if there is one, then close. A failure with one connection is swallowed, and the next
        /// accept follows.
        /// </summary>
        void ObserverListen()
        {
            TcpListener observerListener = null;

            try
            {
                observerListener = myObserverListener = new TcpListener(new IPEndPoint(IPAddress.Any, MobileTester.MOBIL_TESTER_PORT));
                observerListener.ExclusiveAddressUse = false;
                observerListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, MobileTester.MOBIL_MAX_TCP_SIZE);
                observerListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                observerListener.Start();

                // Allocated once and reused for every connection, which works because connections
                // are handled one after another on this thread.
                byte[] commandBinaryIn = new byte[MobileTester.MOBIL_MAX_TCP_SIZE];

                while (true)
                {
                    TcpClient commandClient = null;

                    try
                    {
                        commandClient = observerListener.AcceptTcpClient();
                        NetworkStream commandStream = commandClient.GetStream();
                        // Needs the whole 20-byte header in the first read; otherwise the
                        // connection closes without a reply.
                        int commandBinaryInSize = commandStream.Read(commandBinaryIn, 0, MobileTester.MOBIL_HEADER_SIZE);

                        if (commandBinaryInSize == MobileTester.MOBIL_HEADER_SIZE)
                        {
                            string commandHeader = System.Text.Encoding.UTF8.GetString(commandBinaryIn, 0, MobileTester.MOBIL_HEADER_SIZE);

                            if (commandHeader.StartsWith(MobileTester.MOBIL_HEADER))
                            {
                                int commandLength = -1;
                                try
                                {
                                    // The six digits after the 14-character marker give the body
                                    // length; it stays -1 when they don't parse.
                                    commandLength = int.Parse(commandHeader.Substring(MobileTester.MOBIL_HEADER_LEN_OFFSET, MobileTester.MOBIL_HEADER_LEN_SIZE));
                                }
                                catch
                                {
                                }

                                // Bodies above 16384 bytes are refused, and the connection closes
                                // unanswered.
                                if (commandLength <= MobileTester.MOBIL_MAX_TCP_SIZE)
                                {
                                    int readOffset = 0;
                                    // Repeats until the announced length has arrived or the sender
                                    // closes.
                                    while (readOffset < commandLength)
                                    {
                                        commandBinaryInSize = commandStream.Read(commandBinaryIn, readOffset, commandLength - readOffset);
                                        if (commandBinaryInSize <= 0)
                                        {
                                            break;
                                        }
                                        readOffset += commandBinaryInSize;
                                    }

                                    string cmdTextIn = System.Text.Encoding.UTF8.GetString(commandBinaryIn, 0, commandLength);
                                    BaseCommandRequest commandRequest = null;
                                    // Checked as a plain tree before fastJSON builds any typed
                                    // object.
                                    if (HasOnlyCommandTypes(JSON.Parse(cmdTextIn)))
                                    {
                                        // A body whose root type is not a request class, such as a
                                        // response, becomes null here and gets no answer.
                                        commandRequest = JSON.ToObject(cmdTextIn, myJSONParameters) as BaseCommandRequest;
                                    }

                                    if (commandRequest != null)
                                    {
                                        // Runs on the listener thread, so a slow processor delays
                                        // every later connection.
                                        BaseCommandResponse commandResponse = myCommandProcessor(commandRequest);

                                        if (commandResponse != null)
                                        {
                                            string cmdTextOut = JSON.ToJSON(commandResponse, myJSONParameters);

                                            StringBuilder commandBinaryOut = new StringBuilder();
                                            // Same 20-byte length header that Execute builds.
                                            commandBinaryOut.AppendFormat(MobileTester.MOBIL_HEADER_FORMAT, MobileTester.MOBIL_HEADER, System.Text.Encoding.UTF8.GetByteCount(cmdTextOut));
                                            commandBinaryOut.Append(cmdTextOut);
                                            byte[] commandBinaryOutBytes = System.Text.Encoding.UTF8.GetBytes(commandBinaryOut.ToString());

                                            commandStream.Write(commandBinaryOutBytes, 0, commandBinaryOutBytes.Length);
                                            commandStream.Flush();
                                        }
                                        else
                                        {
                                            // no response for command ==> fire and forget
                                        }
                                    }
                                    else
                                    {
                                        // deserializer error
                                    }
                                }
                                else
                                {
                                    // error: command length is too big
                                }
                            }
                            else
                            {
                                // invalid header
                            }
                        }
                        else
                        {
                            // no data
                        }
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        // Closing after each request means a sender must connect again for every
                        // command, as Execute does.
                        if (commandClient != null)
                        {
                            commandClient.Close();
                            commandClient = null;
                        }
                    }
                }
            }
            finally
            {
                if (observerListener != null)
                {
                    observerListener.Stop();
                }
            }
        }

        /// <summary>
        /// Same recursive "$types" and "$type" check as the distributor's copy, applied here to
        /// incoming requests before deserialization.
        /// </summary>
        private static bool HasOnlyCommandTypes(object node)
        {
            Dictionary<string, object> map = node as Dictionary<string, object>;
            if (map != null)
            {
                if (map.ContainsKey("$types"))
                {
                    return false;
                }
                object typeName;
                if (map.TryGetValue("$type", out typeName))
                {
                    Type type = null;
                    try
                    {
                        type = Type.GetType(typeName as string ?? string.Empty, false);
                    }
                    catch
                    {
                    }
                    if (type == null || !typeof(BaseCommand).IsAssignableFrom(type))
                    {
                        return false;
                    }
                }
                foreach (object value in map.Values)
                {
                    if (!HasOnlyCommandTypes(value))
                    {
                        return false;
                    }
                }
                return true;
            }
            List<object> list = node as List<object>;
            if (list != null)
            {
                foreach (object value in list)
                {
                    if (!HasOnlyCommandTypes(value))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void Dispose()
        {
            // Ends the listener thread.
            myObserverThread.Abort();
            // The abort does not end a blocking accept; stopping the listener does.
            if (myObserverListener != null)
                myObserverListener.Stop();
        }

    }
    // --------------------------------------------------------------------------------
    public class MobileClientDescriptor
    {
        /// <summary>
        /// Identity a client reports to locators; each value is compared as a plain string against
        /// the matching query field.
        /// </summary>
        public string PlatformType { get; set; }
        public string ApplicationId { get; set; }
        public string Server { get; set; }
        public string Database { get; set; }
    }
    // --------------------------------------------------------------------------------
    public class MobileTester
    {
        /// <summary>
        /// Shared by the UDP discovery exchange and the TCP command channel.
        /// </summary>
        public const int MOBIL_TESTER_PORT = 55588;
        /// <summary>
        /// Milliseconds LocateClient waits for a report.
        /// </summary>
        public const int MOBIL_LOCATOR_TIMEOUT = 5000; // 5 seconds


        /// <summary>
        /// Receive buffer size, in bytes, for the transponder socket.
        /// </summary>
        public const int MOBIL_MAX_UDP_SIZE = 1024;

        /// <summary>
        /// Largest command body either side accepts; also the size of both TCP receive buffers.
        /// </summary>
        public const int MOBIL_MAX_TCP_SIZE = 16384;


        /// <summary>
        /// 14 characters, so the length digits start at offset 14.
        /// </summary>
        public const string MOBIL_HEADER = "BXMobileTester";
        /// <summary>
        /// Marker followed by the body length as six zero-padded digits, e.g. 312 becomes "000312";
        /// six digits reach 999999, well above MOBIL_MAX_TCP_SIZE.
        /// </summary>
        public const string MOBIL_HEADER_FORMAT = "{0}{1:D6}";
        /// <summary>
        /// 14 + 6; must stay equal to the marker length plus MOBIL_HEADER_LEN_SIZE.
        /// </summary>
        public const int MOBIL_HEADER_SIZE = 20;

        public const int MOBIL_HEADER_LEN_OFFSET = 14;
        public const int MOBIL_HEADER_LEN_SIZE = 6;

        /// <summary>
        /// First field of lock and unlock replies.
        /// </summary>
        public const string MOBIL_TESTER_OK = "BXOk";
        public const string MOBIL_TESTER_ERROR = "BXError";


        /// <summary>
        /// First field of UDP datagrams. Fields are split on '|', so values must not contain '|' or
        /// the field count changes and the message is ignored.
        /// </summary>
        public const string MOBIL_TESTER_QUERYCONFIG = "BXQueryConfiguration";
        public const string MOBIL_TESTER_REPORTCONFIG = "BXReportConfiguration";
        public const string MOBIL_TESTER_LOCK = "BXLockClient";
        public const string MOBIL_TESTER_UNLOCK = "BXUnlockClient";
    }
}
