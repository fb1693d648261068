/*
 * Links a test driver to remote app clients. The distributor sends JSON command requests over TCP
 * to a client's address and reads back one JSON response, while the observer, on the client side,
 * accepts those connections, passes each request to a processor and writes the response back. The
 * transponder answers pipe-separated UDP query and lock messages on the same port, reporting the
 * descriptor it was built with. Both TCP directions use one frame: a 20-character header holding a
 * fixed tag and the body's UTF-8 byte count, then the JSON body written with type names. Before
 * deserializing, each incoming `$type` is checked against the command classes' own assembly.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using System.Text;

namespace BXMobileTester
{
  #region MobileApplicationPlatformType
  /// <summary>
  /// Platform types are plain strings, so a context or descriptor may carry one of these or any
  /// other value; every comparison made on them below is an exact, case-sensitive string match.
  /// </summary>
  public class MobilePlatformType
  {
    public const string SBO = "SBO";
    public const string WinForm = "WinForm";
    public const string Android = "Android";
    public const string iOS = "iOS";
    public const string WinUniversal = "WinUniversal";
  }
  #endregion


  #region MobileApplicationDistributor
  /// <summary>
  /// Sends one command per call to a located client and caches the contexts it has located, so
  /// later lookups for the same server, database, application id and platform type skip the
  /// locator.
  /// </summary>
  public class MobileApplicationDistributor : IDisposable
  {
    /// <summary>
    /// Shared by serializing requests and deserializing responses; TypeNameHandling.Objects writes
    /// a "$type" for each object, so a ValueCommandResponse arrives as that class rather than as
    /// its base.
    /// </summary>
    private JsonSerializerSettings myJsonSettings = null;
    private MobileLocator myLocator = null;
    /// <summary>
    /// The outer key comes from MobileApplicationContext.CreateKey(server, database, applicationId)
    /// and the inner key is the platform type, so one server/database/application can hold one
    /// context per platform.
    /// </summary>
    private Dictionary<string, Dictionary<string, MobileApplicationContext>> myApplicationContextGroups = new Dictionary<string, Dictionary<string, MobileApplicationContext>>();

    public MobileApplicationDistributor()
    {
      myJsonSettings = new JsonSerializerSettings
      {
        TypeNameHandling = TypeNameHandling.Objects
      };
      
      // Owned by the distributor and disposed in Dispose.
      myLocator = new MobileLocator();
    }

    /// <summary>
    /// Opens a new TCP connection for each call and sends the framed request. It then reads a
    /// 20-byte header and a body of the length that header gives, and deserializes the body. Each
    /// stage has its own wait, and any failure throws an exception whose message names the stage.
    /// The connection is closed in the finally on every path. The result is null when the response
    /// JSON fails the type-name check or is not a BaseCommandResponse.
    /// </summary>
    public BaseCommandResponse Execute(MobileApplicationContext applicationContext, BaseCommandRequest commandRequest)
    {
      TcpClient tcpClient = null;
      BaseCommandResponse commandResponse = null;

      try
      {
        // A null request throws before any socket is created.
        if (commandRequest != null)
        {
          string commandRequestJson = JsonConvert.SerializeObject(commandRequest, myJsonSettings);

          StringBuilder commandRequestBuilder = new StringBuilder();
          // The header carries the UTF-8 byte count, not the character count: the body {"a":"é"}
          // is 9 characters but 10 bytes, so the header ends in "000010" and the receiver reads
          // exactly 10 bytes.
          commandRequestBuilder.AppendFormat(MobileTester.MOBILE_HEADER_FORMAT, MobileTester.MOBILE_HEADER, Encoding.UTF8.GetByteCount(commandRequestJson));
          commandRequestBuilder.Append(commandRequestJson);
          // The header is ASCII, one byte per character, so the frame is 20 + N bytes for an
          // N-byte body.
          byte[] commandRequestBytes = Encoding.UTF8.GetBytes(commandRequestBuilder.ToString());

          tcpClient = new TcpClient();
          tcpClient.Client.ExclusiveAddressUse = false;
          // These reuse options let the socket bind a local address that another socket is already
          // using.
          tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

          // Waiting on the handle for the connect timeout turns the asynchronous connect into a
          // bounded one; if the wait expires, the method throws "Connect timeout" and the finally
          // closes the client.
          IAsyncResult asyncResult = tcpClient.BeginConnect(applicationContext.ClientIPAddress, MobileTester.MOBILE_TESTER_PORT, null, null);
          if (asyncResult.AsyncWaitHandle.WaitOne(MobileTester.MOBILE_CONNECT_TIMEOUT))
          {
            // EndConnect rethrows a failed connect, such as a refused connection, as a
            // SocketException, which the catch below logs and rethrows.
            tcpClient.EndConnect(asyncResult);
            if (tcpClient.Connected)
            {
              using (NetworkStream networkStream = tcpClient.GetStream())
              {
                asyncResult = networkStream.BeginWrite(commandRequestBytes, 0, commandRequestBytes.Length, null, null);
                if (asyncResult.AsyncWaitHandle.WaitOne(MobileTester.MOBILE_EXECUTOR_SEND_TIMEOUT))
                {
                  networkStream.EndWrite(asyncResult);
                  networkStream.Flush();

                  // One buffer, sized to the largest allowed body, holds the header first and then
                  // the body; the body reads overwrite it from offset 0, which is fine because the
                  // header has already been decoded into a string.
                  byte[] commandHeaderBytes = new byte[MobileTester.MOBILE_MAX_TCP_SIZE];
                  // Only 20 bytes are requested so that the header read cannot take in body bytes;
                  // if one read returns fewer than 20, the check below rejects the response.
                  asyncResult = networkStream.BeginRead(commandHeaderBytes, 0, MobileTester.MOBILE_HEADER_SIZE, null, null);
                  if (asyncResult.AsyncWaitHandle.WaitOne(MobileTester.MOBILE_EXECUTOR_RECEIVE_TIMEOUT))
                  {
                    int commandHeaderLen = networkStream.EndRead(asyncResult);
                    if (commandHeaderLen == MobileTester.MOBILE_HEADER_SIZE)
                    {
                      string commandHeaderStr = Encoding.UTF8.GetString(commandHeaderBytes, 0, MobileTester.MOBILE_HEADER_SIZE);
                      if (commandHeaderStr.StartsWith(MobileTester.MOBILE_HEADER))
                      {
                        int commandResponseLen = -1;
                        try
                        {
                          // For the header "BXMobileTester000123", Substring(14, 6) gives
                          // "000123", which parses to 123. Digits that do not parse are swallowed
                          // by the empty catch and leave the length at -1.
                          commandResponseLen = int.Parse(commandHeaderStr.Substring(MobileTester.MOBILE_HEADER_LEN_OFFSET, MobileTester.MOBILE_HEADER_LEN_SIZE));
                        }
                        catch
                        {
                        }
                        // Only an upper bound is checked; a body of exactly 16384 bytes still fits
                        // the buffer.
                        if (commandResponseLen <= MobileTester.MOBILE_MAX_TCP_SIZE)
                        {
                          int lenPos = 0;
                          // TCP may deliver the body in pieces, so reads continue until the
                          // announced length is reached. Each piece gets its own 60000 ms wait, so
                          // the whole body can take longer than one timeout. A read of 0 bytes
                          // means the peer closed the connection.
                          while (lenPos < commandResponseLen)
                          {
                            asyncResult = networkStream.BeginRead(commandHeaderBytes, lenPos, commandResponseLen - lenPos, null, null);
                            if (asyncResult.AsyncWaitHandle.WaitOne(MobileTester.MOBILE_EXECUTOR_RECEIVE_TIMEOUT))
                            {
                              commandHeaderLen = networkStream.EndRead(asyncResult);
                              if (commandHeaderLen == 0)
                                throw new Exception(string.Format("Mobile Execute: Connection closed by: {0}", applicationContext.ClientIPAddress));
                              lenPos += commandHeaderLen;
                            }
                            else
                            {
                              throw new Exception(string.Format("Mobile Execute: Receive timeout from: {0}", applicationContext.ClientIPAddress));
                            }
                          }

                          string commandResponseJson = Encoding.UTF8.GetString(commandHeaderBytes, 0, commandResponseLen);

                          // The type-name check runs before Json.NET creates any object. A failed
                          // check, or a body that is not a BaseCommandResponse (the `as` cast),
                          // gives a null result rather than an exception.
                          commandResponse = HasOnlyOwnTypeNames(commandResponseJson)
                            ? JsonConvert.DeserializeObject(commandResponseJson, myJsonSettings) as BaseCommandResponse
                            : null;
                        }
                        else
                        {
                          throw new Exception(string.Format("Mobile Execute: Received body size is too big: {0} > {1}", commandResponseLen, MobileTester.MOBILE_MAX_TCP_SIZE));
                        }
                      }
                      else
                      {
                        throw new Exception(string.Format("Mobile Execute: Received header magic is invalid"));
                      }
                    }
                    else
                    {
                      throw new Exception(string.Format("Mobile Execute: Received header size is invalid: {0} <-> {1}", commandHeaderLen, MobileTester.MOBILE_HEADER_SIZE));
                    }
                  }
                  else
                  {
                    throw new Exception(string.Format("Mobile Execute: Receive timeout from: {0}", applicationContext.ClientIPAddress));
                  }
                }
                else
                {
                  throw new Exception(string.Format("Mobile Execute: Send timeout to: {0}", applicationContext.ClientIPAddress));
                }
              }
            }
            else
            {
              throw new Exception(string.Format("Mobile Execute: Socket not connected: {0}", applicationContext.ClientIPAddress));
            }
          }
          else
          {
            throw new Exception(string.Format("Mobile Execute: Connect timeout to: {0}", applicationContext.ClientIPAddress));
          }
        }
        else
        {
          throw new Exception(string.Format("Mobile Execute: Invalid command request"));
        }
      }
      catch (Exception e)
      {
        // The exception is logged and passed to the caller; the finally below still closes the
        // connection.
        Console.WriteLine("Exception: " + e.Message);

        throw e;
      }
      finally
      {
        if (tcpClient != null)
        {
          tcpClient.Close();
        }
      }

      return commandResponse;
    }

    /// <summary>
    /// Walks every token of the JSON and approves it only if each "$type" names a non-generic,
    /// non-array type in BaseCommand's own assembly. For example, "System.Object, mscorlib" fails
    /// because that assembly has no such type. The observer has an identical copy, and both need
    /// the same change to keep the two ends in step.
    /// </summary>
    private static bool HasOnlyOwnTypeNames(string json)
    {
      Assembly assembly = typeof(BaseCommand).Assembly;
      using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
      {
        while (reader.Read())
        {
          if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "$type")
          {
            // The token after "$type" must be a string; a number, null or missing value rejects
            // the whole document.
            string typeName = reader.Read() ? reader.Value as string : null;
            if (typeName == null)
              return false;
            // Json.NET writes type names as "Namespace.Type, AssemblyName", sometimes followed by
            // further comma parts such as the version. Only the first two parts are checked and
            // the rest are ignored.
            string[] typeNameParts = typeName.Split(',');
            // A '[' marks generic or array type names, which are rejected outright. GetType(name,
            // false) returns null instead of throwing when the assembly has no such type.
            if (typeNameParts[0].IndexOf('[') >= 0 || assembly.GetType(typeNameParts[0].Trim(), false) == null)
              return false;
            // The assembly part is compared with the simple name of the command assembly; a type
            // name with no assembly part is judged by the first check alone.
            if (typeNameParts.Length > 1 && typeNameParts[1].Trim() != assembly.GetName().Name)
              return false;
          }
        }
      }
      // JSON with no "$type" at all passes, but Json.NET then builds a JObject, so the `as` cast
      // in the caller yields null.
      return true;
    }

    /// <summary>
    /// Returns the cached context if there is one. Otherwise it builds a context from the arguments
    /// and passes it to the locator. Only a context the locator reports as found is cached and
    /// returned; otherwise the method throws.
    /// </summary>
    public MobileApplicationContext FindApplicationContext(string server, string database, string applicationId, string platformType)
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

        // The fresh context is cached only after the locator succeeds, so a failed lookup is tried
        // again on the next call.
        if (myLocator.LocateClient(applicationContext))
        {
          AddApplicationContext(applicationContext);
        }
        else
        {
          throw new Exception("Mobile Distributor: Client not found");
        }
      }

      return applicationContext;
    }

    /// <summary>
    /// When platformType is given, the lookup must match it exactly. When platformType is null or
    /// empty, any context of the group is accepted. A missing group or a missing platform gives
    /// null.
    /// </summary>
    public MobileApplicationContext GetApplicationContext(string server, string database, string applicationId, string platformType)
    {
      string applicationContextKey = MobileApplicationContext.CreateKey(server, database, applicationId);

      Dictionary<string, MobileApplicationContext> applicationContextGroup = null;
      if (myApplicationContextGroups.TryGetValue(applicationContextKey, out applicationContextGroup))
      {
        if (!string.IsNullOrEmpty(platformType))
        {
          MobileApplicationContext applicationContext = null;
          if (applicationContextGroup.TryGetValue(platformType, out applicationContext))
          {
            return applicationContext;
          }
        }
        else
        {
          // Returns whichever entry the dictionary enumerates first. A group always holds at least
          // one entry, because groups are created only with one entry and are never emptied.
          foreach (MobileApplicationContext applicationContext in applicationContextGroup.Values)
          {
            return applicationContext;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Adding a second context with the same key and platform type throws. A new key creates its
    /// group together with this first entry.
    /// </summary>
    public void AddApplicationContext(MobileApplicationContext applicationContext)
    {
      Dictionary<string, MobileApplicationContext> applicationContextGroup = null;
      if (myApplicationContextGroups.TryGetValue(applicationContext.Key, out applicationContextGroup))
      {
        if (!applicationContextGroup.ContainsKey(applicationContext.PlatformType))
        {
          applicationContextGroup.Add(applicationContext.PlatformType, applicationContext);
        }
        else
        {
          throw new Exception(string.Format("Mobile Distributor: MobileApplicationContext already contains Server_Database_ApplicationId/PlatformType entry: {0}/{1}",
            applicationContext.Key, applicationContext.PlatformType));
        }
      }
      else
      {
        applicationContextGroup = new Dictionary<string, MobileApplicationContext>();
        applicationContextGroup.Add(applicationContext.PlatformType, applicationContext);

        myApplicationContextGroups.Add(applicationContext.Key, applicationContextGroup);
      }
    }

    /// <summary>
    /// Only the locator is released; cached contexts stay in the dictionary.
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
  #endregion


  #region MobileTester
  /// <summary>
  /// Protocol constants shared by the sending and receiving sides; both ends must use the same
  /// values or frames and messages will not match.
  /// </summary>
  public class MobileTester
  {
    /// <summary>
    /// One port number serves the observer's TCP listener, the distributor's TCP connect and the
    /// transponder's UDP socket.
    /// </summary>
    public const int MOBILE_TESTER_PORT = 55588; // tcp connect and udp send/receive

    public const int MOBILE_LOCATOR_ATTEMP_COUNT = 3;
    public const int MOBILE_LOCATOR_RECEIVE_TIMEOUT = 3000; // read udp milliseconds
    public const int MOBILE_LOCATOR_SEND_TIMEOUT = 3000; // write udp milliseconds
    public const int MOBILE_LOCATOR_TIMEOUT = 10000; // maximum total number of milliseconds

    public const int MOBILE_TRANSPONDER_RECEIVE_TIMEOUT = 3000; // read udp milliseconds
    public const int MOBILE_TRANSPONDER_SEND_TIMEOUT = 3000; // write udp milliseconds
    public const int MOBILE_MAX_UDP_SIZE = 1024; // maximum number of bytes for udp packet

    /// <summary>
    /// Limits the size of a TCP body and sets the size of the receive buffers in both Execute and
    /// the observer.
    /// </summary>
    public const int MOBILE_MAX_TCP_SIZE = 16384; // maximum number of bytes for tcp packet
    public const int MOBILE_CONNECT_TIMEOUT = 5000; // maximum total number of milliseconds

    public const int MOBILE_PROCESSOR_RECEIVE_TIMEOUT = 3000; // read tcp milliseconds
    public const int MOBILE_PROCESSOR_SEND_TIMEOUT = 3000;  // write tcp milliseconds

    /// <summary>
    /// In Execute this limit applies separately to the header read and to each body read.
    /// </summary>
    public const int MOBILE_EXECUTOR_RECEIVE_TIMEOUT = 60000; // read tcp milliseconds
    public const int MOBILE_EXECUTOR_SEND_TIMEOUT = 3000; // write tcp milliseconds

    /// <summary>
    /// Every frame starts with this 14-character tag, followed by the body's length in UTF-8 bytes
    /// as six digits, which gives the 20-character header below. For example, a 123-byte JSON body is sent as
    /// "BXMobileTester000123" plus the JSON.
    /// </summary>
    public const string MOBILE_HEADER = "BXMobileTester";
    /// <summary>
    /// D6 left-pads the byte count to six digits, so 123 becomes "000123".
    /// </summary>
    public const string MOBILE_HEADER_FORMAT = "{0}{1:D6}";
    /// <summary>
    /// 14 tag characters plus 6 length digits.
    /// </summary>
    public const int MOBILE_HEADER_SIZE = 20;
    /// <summary>
    /// The length digits start right after the 14-character tag.
    /// </summary>
    public const int MOBILE_HEADER_LEN_OFFSET = 14;
    public const int MOBILE_HEADER_LEN_SIZE = 6;

    /// <summary>
    /// Reply tags for lock and unlock, sent as "BXOk|" on success or "BXError|Already locked" and
    /// "BXError|Not locked" on failure.
    /// </summary>
    public const string MOBILE_TESTER_OK = "BXOk";
    public const string MOBILE_TESTER_ERROR = "BXError";

    /// <summary>
    /// A query is "BXQueryConfiguration|platform|appId|server|database". A matching client replies
    /// "BXReportConfiguration|platform|appId|server|database|L", where L is "1" when the client is
    /// locked and "0" when it is not.
    /// </summary>
    public const string MOBILE_TESTER_QUERYCONFIG = "BXQueryConfiguration";
    public const string MOBILE_TESTER_REPORTCONFIG = "BXReportConfiguration";

    /// <summary>
    /// Lock and unlock messages are identified only by their first pipe-separated field; the
    /// transponder ignores any further fields.
    /// </summary>
    public const string MOBILE_TESTER_LOCK = "BXLockClient";
    public const string MOBILE_TESTER_UNLOCK = "BXUnlockClient";
  }
  #endregion


  #region MobileClientDescriptor
  /// <summary>
  /// The transponder compares queries against these four values and echoes them back in its report.
  /// </summary>
  public class MobileClientDescriptor
  {
    public string PlatformType { get; set; }
    public string ApplicationId { get; set; }
    public string Server { get; set; }
    public string Database { get; set; }
  }
  #endregion


  #region MobileObserver
  /// <summary>
  /// Runs the client side of the TCP frame on a background thread started by the constructor. It
  /// handles one connection at a time in arrival order, reading one request, invoking the processor
  /// and writing one response before closing the connection.
  /// </summary>
  public class MobileObserver : IDisposable
  {
    private JsonSerializerSettings myJsonSettings = null;
    private MobileProcessor myCommandProcessor = null;
    private System.Threading.Thread myObserverThread = null;

    public MobileObserver(MobileProcessor commandProcessor)
    {
      myJsonSettings = new JsonSerializerSettings
      {
        TypeNameHandling = TypeNameHandling.Objects
      };
      myCommandProcessor = commandProcessor;
      // As a background thread it does not keep the process alive once the foreground threads end.
      myObserverThread = new System.Threading.Thread(new System.Threading.ThreadStart(ObserverListen));
      myObserverThread.IsBackground = true;
      myObserverThread.Start();
    }

    private void ObserverListen()
    {
      TcpListener tcpListener = null;
      try
      {
        // Listens on all local interfaces on the shared port.
        tcpListener = new TcpListener(new IPEndPoint(IPAddress.Any, MobileTester.MOBILE_TESTER_PORT));
        tcpListener.Server.ExclusiveAddressUse = false;
        tcpListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        tcpListener.Start();

        // One buffer is reused for every connection, which works because connections are handled
        // one after another on this thread.
        byte[] commandHeaderBytes = new byte[MobileTester.MOBILE_MAX_TCP_SIZE];

        while (true)
        {
          TcpClient tcpClient = null;
          try
          {
            tcpClient = tcpListener.AcceptTcpClient();

            NetworkStream networkStream = tcpClient.GetStream();
            // A single Read must return the whole 20-byte header; a shorter read is rejected by
            // the check below and the connection is dropped.
            int commandHeaderLen = networkStream.Read(commandHeaderBytes, 0, MobileTester.MOBILE_HEADER_SIZE);
            if (commandHeaderLen == MobileTester.MOBILE_HEADER_SIZE)
            {
              string commandHeaderStr = Encoding.UTF8.GetString(commandHeaderBytes, 0, MobileTester.MOBILE_HEADER_SIZE);
              if (commandHeaderStr.StartsWith(MobileTester.MOBILE_HEADER))
              {
                int commandRequestLen = -1;
                try
                {
                  // Same parsing as in Execute: digits that do not parse leave -1.
                  commandRequestLen = int.Parse(commandHeaderStr.Substring(MobileTester.MOBILE_HEADER_LEN_OFFSET, MobileTester.MOBILE_HEADER_LEN_SIZE));
                }
                catch
                {
                }
                if (commandRequestLen <= MobileTester.MOBILE_MAX_TCP_SIZE)
                {
                  int lenPos = 0;
                  while (lenPos < commandRequestLen)
                  {
                    // Reads until the announced body length is reached; a return of 0 means the
                    // sender closed the connection early.
                    commandHeaderLen = networkStream.Read(commandHeaderBytes, lenPos, commandRequestLen - lenPos);
                    if (commandHeaderLen == 0)
                      throw new Exception(string.Format("Mobile Observer: Connection closed before the body arrived"));
                    lenPos += commandHeaderLen;
                  }

                  string commandRequestJson = Encoding.UTF8.GetString(commandHeaderBytes, 0, commandRequestLen);

                  // Passing a null target type lets the "$type" in the JSON pick the concrete
                  // request class, and only after the type-name check has passed. Anything else
                  // becomes null and is reported as an invalid request.
                  BaseCommandRequest commandRequest = HasOnlyOwnTypeNames(commandRequestJson)
                    ? JsonConvert.DeserializeObject(commandRequestJson, null, myJsonSettings) as BaseCommandRequest
                    : null;
                  if (commandRequest != null)
                  {
                    // If the processor returns null, the exception below closes the connection
                    // without a reply, so the sender's header read comes back short.
                    BaseCommandResponse commandResponse = myCommandProcessor.Invoke(commandRequest);
                    if (commandResponse != null)
                    {
                      // Framed exactly as Execute frames requests: a header with the UTF-8 byte
                      // count, then the JSON.
                      string commandResponseJson = JsonConvert.SerializeObject(commandResponse, Newtonsoft.Json.Formatting.None, myJsonSettings);

                      StringBuilder commandResponseBuilder = new StringBuilder();
                      commandResponseBuilder.AppendFormat(MobileTester.MOBILE_HEADER_FORMAT, MobileTester.MOBILE_HEADER, Encoding.UTF8.GetByteCount(commandResponseJson));
                      commandResponseBuilder.Append(commandResponseJson);
                      byte[] commandResponseBytes = Encoding.UTF8.GetBytes(commandResponseBuilder.ToString());

                      networkStream.Write(commandResponseBytes, 0, commandResponseBytes.Length);
                      networkStream.Flush();
                    }
                    else
                    {
                      throw new Exception(string.Format("Mobile Observer: Invalid command response"));
                    }
                  }
                  else
                  {
                    throw new Exception(string.Format("Mobile Observer: Invalid command request"));
                  }
                }
                else
                {
                  throw new Exception(string.Format("Mobile Observer: Received body size is too big: {0} > {1}", commandRequestLen, MobileTester.MOBILE_MAX_TCP_SIZE));
                }
              }
              else
              {
                throw new Exception(string.Format("Mobile Observer: Received header magic is invalid"));
              }
            }
            else
            {
              throw new Exception(string.Format("Mobile Observer: Received header size is invalid: {0} <-> {1}", commandHeaderLen, MobileTester.MOBILE_HEADER_SIZE));
            }
          }
          catch (Exception e)
          {
            Console.WriteLine("Exception: " + e.Message);

            // The failed connection is closed below and the loop accepts the next one.
            continue;
          }
          finally
          {
            // Runs for every connection, including after the catch's continue, so each accepted
            // client is closed before the next Accept.
            if (tcpClient != null)
            {
              tcpClient.Close();
              tcpClient = null;
            }
          }
        }
      }
      finally
      {
        // The inner try catches every exception from a connection, so this runs only if setup
        // before the loop throws or the thread itself is ended; it is the only place the listener
        // is stopped.
        if (tcpListener != null)
        {
          tcpListener.Stop();
        }
      }
    }

    /// <summary>
    /// Same check as the distributor's copy; the two must stay identical so that both directions
    /// accept the same types.
    /// </summary>
    private static bool HasOnlyOwnTypeNames(string json)
    {
      Assembly assembly = typeof(BaseCommand).Assembly;
      using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
      {
        while (reader.Read())
        {
          if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "$type")
          {
            string typeName = reader.Read() ? reader.Value as string : null;
            if (typeName == null)
              return false;
            string[] typeNameParts = typeName.Split(',');
            if (typeNameParts[0].IndexOf('[') >= 0 || assembly.GetType(typeNameParts[0].Trim(), false) == null)
              return false;
            if (typeNameParts.Length > 1 && typeNameParts[1].Trim() != assembly.GetName().Name)
              return false;
          }
        }
      }
      return true;
    }

    public void Dispose()
    {
      // Stops the listener by aborting its thread; the thread's outer finally is what stops the
      // TCP listener.
      myObserverThread.Abort();
    }
  }
  #endregion


  #region MobileTransponder
  /// <summary>
  /// Answers UDP messages on the shared port from a background thread. Query messages get a report
  /// of this client's descriptor only when they match it. Lock and unlock messages switch a flag
  /// and always get an OK or error reply. Messages of any other type get no reply.
  /// </summary>
  public class MobileTransponder : IDisposable
  {
    private System.Threading.Thread myTransponderThread = null;
    private MobileClientDescriptor myClientDescriptor = null;
    /// <summary>
    /// Starts unlocked and is read and written only on the transponder thread; its state is
    /// reported as "1" or "0" in query replies.
    /// </summary>
    bool myLocked = false;

    public MobileTransponder(MobileClientDescriptor clientDescriptor)
    {
      myClientDescriptor = clientDescriptor;
      myTransponderThread = new System.Threading.Thread(new System.Threading.ThreadStart(TransponderListen));
      myTransponderThread.IsBackground = true;
      myTransponderThread.Start();
    }

    private void TransponderListen()
    {
      UdpClient udpClient = null;
      try
      {
        udpClient = new UdpClient();
        udpClient.Client.ExclusiveAddressUse = false;
        udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

        // Binding to all interfaces on the shared port lets messages sent to any local address
        // reach this socket.
        udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, MobileTester.MOBILE_TESTER_PORT));
        while (true)
        {
          try
          {
            IPEndPoint responseEndPoint = new IPEndPoint(IPAddress.Any, 0);
            // Receive fills in the sender's endpoint, and each reply below is sent back to that
            // endpoint.
            byte[] commandRequestBytes = udpClient.Receive(ref responseEndPoint);

            string commandRequestLocator = Encoding.UTF8.GetString(commandRequestBytes, 0, commandRequestBytes.Length);
            string[] commandRequestElements = commandRequestLocator.Split(new char[] { '|' });
            bool commandRequestResult = false;
            string commandRequestMessage = string.Empty;
            if (commandRequestElements.Length > 0)
            {
              string commandRequestType = commandRequestElements[0];
              switch (commandRequestType)
              {
                case MobileTester.MOBILE_TESTER_QUERYCONFIG:
                  {
                    // A query must have exactly five fields; any other count is dropped without a
                    // reply.
                    if (commandRequestElements.Length == 5)
                    {
                      string commandRequestPlatformType = commandRequestElements[1];
                      string commandRequestApplicationId = commandRequestElements[2];
                      string commandRequestServer = commandRequestElements[3];
                      string commandRequestDatabase = commandRequestElements[4];

                      bool queryOk = true;
                      // An empty field acts as a wildcard and each non-empty field must equal the
                      // descriptor. "BXQueryConfiguration|Android|||" therefore matches every
                      // Android client, whatever its application, server or database.
                      if (!string.IsNullOrEmpty(commandRequestPlatformType))
                      {
                        if (commandRequestPlatformType != myClientDescriptor.PlatformType)
                        {
                          queryOk = false;
                        }
                      }
                      if (!string.IsNullOrEmpty(commandRequestApplicationId))
                      {
                        if (commandRequestApplicationId != myClientDescriptor.ApplicationId)
                        {
                          queryOk = false;
                        };
                      }
                      if (!string.IsNullOrEmpty(commandRequestServer))
                      {
                        if (commandRequestServer != myClientDescriptor.Server)
                        {
                          queryOk = false;
                        };
                      }
                      if (!string.IsNullOrEmpty(commandRequestDatabase))
                      {
                        if (commandRequestDatabase != myClientDescriptor.Database)
                        {
                          queryOk = false;
                        };
                      }

                      // A query that does not match gets no reply, so only matching clients
                      // answer.
                      if (queryOk)
                      {
                        // encode response
                        commandRequestLocator = string.Format("{0}|{1}|{2}|{3}|{4}|{5}",
                          MobileTester.MOBILE_TESTER_REPORTCONFIG,
                          myClientDescriptor.PlatformType,
                          myClientDescriptor.ApplicationId,
                          myClientDescriptor.Server,
                          myClientDescriptor.Database,
                          (myLocked ? "1" : "0"));

                        // send response
                        commandRequestBytes = Encoding.UTF8.GetBytes(commandRequestLocator);
                        udpClient.Send(commandRequestBytes, commandRequestBytes.Length, responseEndPoint);
                      }
                    }
                    break;
                  }
                case MobileTester.MOBILE_TESTER_LOCK:
                  {
                    // A first lock succeeds with "BXOk|"; a second lock before an unlock gets
                    // "BXError|Already locked" and leaves the flag set.
                    if (!myLocked)
                    {
                      myLocked = true;
                      commandRequestResult = true;
                    }
                    else
                    {
                      commandRequestMessage = "Already locked";
                    }
                    // encode response
                    commandRequestLocator = string.Format("{0}|{1}", commandRequestResult ? MobileTester.MOBILE_TESTER_OK : MobileTester.MOBILE_TESTER_ERROR, commandRequestMessage);
                    // send response
                    commandRequestBytes = Encoding.UTF8.GetBytes(commandRequestLocator);
                    udpClient.Send(commandRequestBytes, commandRequestBytes.Length, responseEndPoint);
                    break;
                  }
                case MobileTester.MOBILE_TESTER_UNLOCK:
                  {
                    // Unlock succeeds only when the client is locked; otherwise it replies
                    // "BXError|Not locked".
                    if (myLocked)
                    {
                      myLocked = false;
                      commandRequestResult = true;
                    }
                    else
                    {
                      commandRequestMessage = "Not locked";
                    }
                    // encode response
                    commandRequestLocator = string.Format("{0}|{1}", commandRequestResult ? MobileTester.MOBILE_TESTER_OK : MobileTester.MOBILE_TESTER_ERROR, commandRequestMessage);
                    // send response
                    commandRequestBytes = Encoding.UTF8.GetBytes(commandRequestLocator);
                    udpClient.Send(commandRequestBytes, commandRequestBytes.Length, responseEndPoint);
                    break;
                  }
              }
            }
          }
          catch (SocketException)
          {
          }
          catch (Exception e)
          {
            // Socket errors from Receive or Send are swallowed by the catch above and the loop
            // goes on. Any other exception is logged and rethrown here, which ends the loop and
            // closes the UDP client in the finally.
            Console.WriteLine("Exception: " + e.Message);

            throw e;
          }
        }
      }
      finally
      {
        if (udpClient != null)
        {
          udpClient.Close();
        }
      }
    }

    public void Dispose()
    {
      // Stops the responder by aborting its thread; the thread's finally closes the UDP client.
      myTransponderThread.Abort();
    }
  }
  #endregion


  #region BaseCommand
  /// <summary>
  /// Root of every request and response. Its assembly is the one against which incoming "$type"
  /// names are checked, so command classes must live there to be accepted.
  /// </summary>
  public class BaseCommand
  {
    public const string ITEMTYPE_LISTVIEW = "ListView";

    public const string CLICKTYPE_DOUBLE = "Double";
    public const string CLICKTYPE_LONG = "Long";

    /// <summary>
    /// Matching is exact: "ListView" maps to ItemType.ListView, while "listview", an unknown
    /// string, null or "" all map to ItemType.Default.
    /// </summary>
    public ItemType ConvertItemType(string itemTypeStr)
    {
      ItemType itemTypeOut = ItemType.Default;
      if (!string.IsNullOrEmpty(itemTypeStr))
      {
        switch (itemTypeStr)
        {
          case ITEMTYPE_LISTVIEW:
            itemTypeOut = ItemType.ListView;
            break;
        }
      }
      return itemTypeOut;
    }

    /// <summary>
    /// Matching is exact: "Long" maps to ClickType.Long and "Double" to ClickType.Double; any other
    /// string, including "long", null or "", maps to ClickType.Default.
    /// </summary>
    public ClickType ConvertClickType(string clickTypeStr)
    {
      ClickType clickTypeOut = ClickType.Default;
      if (!string.IsNullOrEmpty(clickTypeStr))
      {
        switch (clickTypeStr)
        {
          case CLICKTYPE_DOUBLE:
            clickTypeOut = ClickType.Double;
            break;
          case CLICKTYPE_LONG:
            clickTypeOut = ClickType.Long;
            break;
        }
      }
      return clickTypeOut;
    }
  }
  #endregion


  #region BaseCommandResponse
  /// <summary>
  /// Base of all replies: Ok reports the outcome and ErrorMessage carries the failure text.
  /// </summary>
  public class BaseCommandResponse : BaseCommand
  {
    public bool Ok { get; set; }
    public string ErrorMessage { get; set; }

    public BaseCommandResponse()
    {
    }

    public BaseCommandResponse(bool ok, string errorMessage)
    {
      Ok = ok;
      ErrorMessage = errorMessage;
    }
  }
  #endregion


  #region ValueCommandResponse
  public class ValueCommandResponse : BaseCommandResponse
  {
    /// <summary>
    /// An object placed here goes through JSON: whole numbers come back as long, and a class
    /// instance carries its own "$type", which must also pass the type-name check or the whole
    /// response is rejected.
    /// </summary>
    public object Value { get; set; }

    public ValueCommandResponse()
    {
    }

    public ValueCommandResponse(object value, bool ok, string errorMessage)
      : base(ok, errorMessage)
    {
      Value = value;
    }
  }
  #endregion


  #region BaseCommandRequest
  /// <summary>
  /// The observer accepts only JSON that deserializes to this class or one of its subclasses.
  /// </summary>
  public class BaseCommandRequest : BaseCommand
  {
    public BaseCommandRequest()
    {
    }
  }
  #endregion


  #region FieldCommandRequest
  /// <summary>
  /// Addresses one field by item id and item type, with an optional column and row for list-like
  /// items.
  /// </summary>
  public class FieldCommandRequest : BaseCommandRequest
  {
    public string ItemID { get; set; }
    public ItemType ItemType { get; set; }
    public string Column { get; set; }
    public int? Row { get; set; }

    public FieldCommandRequest()
    {
    }

    /// <summary>
    /// The string overload maps the item type with ConvertItemType, so an unrecognised name becomes
    /// ItemType.Default rather than throwing.
    /// </summary>
    public FieldCommandRequest(string itemID, string itemType, string column, int? row)
    {
      ItemID = itemID;
      ItemType = ConvertItemType(itemType);
      Column = column;
      Row = row;
    }

    public FieldCommandRequest(string itemID, ItemType itemType, string column, int? row)
    {
      ItemID = itemID;
      ItemType = itemType;
      Column = column;
      Row = row;
    }
  }
  #endregion


  #region ClickCommandRequest
  public class ClickCommandRequest : BaseCommandRequest
  {
    public string ItemID { get; set; }
    public int? Row { get; set; }
    public string SelectValue { get; set; }
    public ClickType ClickType { get; set; }
    public string AutoMsgBox { get; set; }
    public bool? IgnoreError { get; set; }

    public ClickCommandRequest()
    {
    }

    public ClickCommandRequest(string itemID, int? row, string selectValue, ClickType clickType, string autoMsgBox, bool? ignoreError)
    {
      ItemID = itemID;
      Row = row;
      SelectValue = selectValue;
      ClickType = clickType;
      AutoMsgBox = autoMsgBox;
      IgnoreError = ignoreError;
    }

    /// <summary>
    /// The string overload maps the click type with ConvertClickType, so an unrecognised name
    /// becomes ClickType.Default.
    /// </summary>
    public ClickCommandRequest(string itemID, int? row, string selectValue, string clickType, string autoMsgBox, bool? ignoreError)
    {
      ItemID = itemID;
      Row = row;
      SelectValue = selectValue;
      ClickType = ConvertClickType(clickType);
      AutoMsgBox = autoMsgBox;
      IgnoreError = ignoreError;
    }
  }
  #endregion


  #region GetFieldCommandRequest
  public class GetFieldCommandRequest : FieldCommandRequest
  {
    /// <summary>
    /// IgnoreError is declared on each subclass that needs it rather than on FieldCommandRequest.
    /// </summary>
    public bool? IgnoreError { get; set; }

    public GetFieldCommandRequest()
    {
    }

    public GetFieldCommandRequest(string itemID, string itemType, string column, int? row, bool? ignoreError)
      : base(itemID, itemType, column, row)
    {
      IgnoreError = ignoreError;
    }

    public GetFieldCommandRequest(string itemID, ItemType itemType, string column, int? row, bool? ignoreError)
      : base(itemID, itemType, column, row)
    {
      IgnoreError = ignoreError;
    }
  }
  #endregion


  #region SetFieldCommandRequest
  public class SetFieldCommandRequest : FieldCommandRequest
  {
    public object Value { get; set; }
    public bool? IgnoreError { get; set; }

    public SetFieldCommandRequest()
    {
    }

    public SetFieldCommandRequest(string itemID, string itemType, string column, int? row, object value, bool? ignoreError)
      : base(itemID, itemType, column, row)
    {
      Value = value;
      IgnoreError = ignoreError;
    }

    public SetFieldCommandRequest(string itemID, ItemType itemType, string column, int? row, object value, bool? ignoreError)
      : base(itemID, itemType, column, row)
    {
      Value = value;
      IgnoreError = ignoreError;
    }
  }
  #endregion


  #region SendTextCommandRequest
  public class SendTextCommandRequest : BaseCommandRequest
  {
    public string Text { get; set; }

    public SendTextCommandRequest()
    {
    }

    public SendTextCommandRequest(string text)
    {
      Text = text;
    }
  }
  #endregion


  #region LocateRowCommandRequest
  public class LocateRowCommandRequest : FieldCommandRequest
  {
    public object Value { get; set; }
    public bool? IgnoreError { get; set; }

    public LocateRowCommandRequest()
    {
    }

    /// <summary>
    /// The item type is always ItemType.Default; only the item id, column, row and value come from
    /// the caller.
    /// </summary>
    public LocateRowCommandRequest(string itemID, string column, int? row, object value, bool? ignoreError):
      base (itemID, BXMobileTester.ItemType.Default, column, row)
    {
      Value = value;
      IgnoreError = ignoreError;
    }
  }
  #endregion
}
