/*
 * Stand-in for a mobile device running the app under test (a host that cannot run here). Like the
 * app, it announces itself with a MobileTransponder and serves the tester's requests through a
 * MobileObserver; its "screen" is a set of fields held in memory: SetField writes a field (a list
 * cell with Column and Row), GetField reads it back, Click focuses an item (and selects its
 * SelectValue), SendText types into the focused item, LocateRow finds the list row whose Column
 * holds Value and makes it the list's current row.
 *
 *   mono MobileDevice.exe <platform> <applicationId> <server> <database>
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BXMobileTester;

namespace MobileDevice
{
    public class MobileDevice : ICommandProcessor, IDisposable
    {
        protected readonly Dictionary<string, object> myFields = new Dictionary<string, object>();
        protected readonly Dictionary<string, int> myCurrentRows = new Dictionary<string, int>();
        protected string myFocusedItem;
        protected MobileTransponder myTransponder;
        protected MobileObserver myObserver;

        public MobileDevice(MobileClientDescriptor descriptor)
        {
            myObserver = new MobileObserver(CommandProcessor);
            myTransponder = new MobileTransponder(descriptor);
        }

        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: MobileDevice <platform> <applicationId> <server> <database>");
                return 1;
            }
            new MobileDevice(new MobileClientDescriptor { PlatformType = args[0], ApplicationId = args[1], Server = args[2], Database = args[3] });
            Console.WriteLine("Mobile device {0} {1} is listening on port {2}.", args[0], args[1], MobileTester.MOBILE_TESTER_PORT);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public BaseCommandResponse CommandProcessor(BaseCommandRequest request)
        {
            lock (myFields)
            {
                if (request is ClickCommandRequest) return ClickProcessor((ClickCommandRequest)request);
                if (request is SetFieldCommandRequest) return SetFieldProcessor((SetFieldCommandRequest)request);
                if (request is GetFieldCommandRequest) return GetFieldProcessor((GetFieldCommandRequest)request);
                if (request is SendTextCommandRequest) return SendTextProcessor((SendTextCommandRequest)request);
                if (request is LocateRowCommandRequest) return LocateRowProcessor((LocateRowCommandRequest)request);
                return new BaseCommandResponse(false, "Unknown command " + request.GetType().Name);
            }
        }

        /// <summary>A field, or with a column a cell of a list; without a row, the list's current row.</summary>
        protected string GetKey(string itemID, string column, int? row)
        {
            if (string.IsNullOrEmpty(column))
                return itemID;
            int currentRow;
            myCurrentRows.TryGetValue(itemID, out currentRow);
            return itemID + "/" + column + "/" + (row ?? currentRow);
        }

        public BaseCommandResponse ClickProcessor(ClickCommandRequest request)
        {
            myFocusedItem = request.ItemID;
            if (request.Row.HasValue)
                myCurrentRows[request.ItemID] = request.Row.Value;
            if (!string.IsNullOrEmpty(request.SelectValue))
                myFields[request.ItemID] = request.SelectValue;
            return new BaseCommandResponse(true, null);
        }

        public BaseCommandResponse SetFieldProcessor(SetFieldCommandRequest request)
        {
            myFields[GetKey(request.ItemID, request.Column, request.Row)] = request.Value;
            return new BaseCommandResponse(true, null);
        }

        /// <summary>A field never set reads as no value.</summary>
        public ValueCommandResponse GetFieldProcessor(GetFieldCommandRequest request)
        {
            object value;
            myFields.TryGetValue(GetKey(request.ItemID, request.Column, request.Row), out value);
            return new ValueCommandResponse(value, true, null);
        }

        public BaseCommandResponse SendTextProcessor(SendTextCommandRequest request)
        {
            if (myFocusedItem == null)
                return new BaseCommandResponse(false, "No item has the focus.");
            object value;
            myFields.TryGetValue(myFocusedItem, out value);
            myFields[myFocusedItem] = value + request.Text;
            return new BaseCommandResponse(true, null);
        }

        public BaseCommandResponse LocateRowProcessor(LocateRowCommandRequest request)
        {
            for (int row = request.Row ?? 1; myFields.ContainsKey(GetKey(request.ItemID, request.Column, row)); row++)
            {
                if (Equals(myFields[GetKey(request.ItemID, request.Column, row)], request.Value))
                {
                    myCurrentRows[request.ItemID] = row;
                    return new BaseCommandResponse(true, null);
                }
            }
            return new BaseCommandResponse(false, "No row of " + request.ItemID + " has " + request.Column + "=" + request.Value);
        }

        public void Dispose()
        {
            myTransponder.Dispose();
            myObserver.Dispose();
        }
    }
}
