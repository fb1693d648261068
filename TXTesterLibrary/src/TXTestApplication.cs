using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using BxTestLibrary;
using SAPbouiCOM;
using Form = SAPbouiCOM.Form;
using MenuItem = SAPbouiCOM.MenuItem;

namespace TXTesterLibrary
{
    /// <summary>
    /// The running client the executor drives, reached through the UI API, with the item and
    /// progress-bar events it raised while a script ran.
    /// </summary>
    public class TXTestApplication : IDisposable
    {
        /// <summary>The environment variable that holds the UI API connection string.</summary>
        public const string CONNECTION_VARIABLE = "SBO_CONNECTION";
        protected const string DEFAULT_CONNECTION = "SboClient.xml";

        public delegate void AutoScreenshotCallback();

        protected Application mySboApplication;
        protected SAPbobsCOM.Company mySBOBSCompany;
        protected readonly List<BxItemEvent> myItemEvents = new List<BxItemEvent>();
        protected readonly List<BxProgressBarEvent> myProgressBarEvents = new List<BxProgressBarEvent>();
        protected bool myCollectItemEvents;
        protected bool myCollectProgressBarEvents;

        public Thread AutoClickThread;
        public bool TraceEvents = true;

        public Application SboApplication { get { return mySboApplication; } }
        public Forms Forms { get { return mySboApplication.Forms; } }
        public Menus Menus { get { return mySboApplication.Menus; } }
        public Desktop Desktop { get { return mySboApplication.Desktop; } }
        public string CompanyName { get { return mySboApplication.Company.Name; } }
        public string DatabaseName { get { return mySboApplication.Company.DatabaseName; } }
        public string ServerName { get { return mySboApplication.Company.ServerName; } }
        public string Language { get { return mySboApplication == null ? "ln_English" : mySboApplication.Language; } }

        /// <summary>
        /// Connects to the client named by the SBO_CONNECTION environment variable and listens to
        /// its events.
        /// </summary>
        public void Run()
        {
            SboGuiApi api = new SboGuiApi();
            api.Connect(Environment.GetEnvironmentVariable(CONNECTION_VARIABLE) ?? DEFAULT_CONNECTION);
            mySboApplication = api.GetApplication();
            mySBOBSCompany = new SAPbobsCOM.Company();
            mySboApplication.ItemEvent += OnItemEvent;
            mySboApplication.ProgressBarEvent += OnProgressBarEvent;
        }

        public SAPbobsCOM.Company GetSBOBSCompany()
        {
            return mySBOBSCompany;
        }

        /// <summary>Setting it starts a new collection: the events collected so far are dropped.</summary>
        public bool CollectItemEvents
        {
            get { return myCollectItemEvents; }
            set { lock (myItemEvents) { myItemEvents.Clear(); myCollectItemEvents = value; } }
        }

        public bool CollectProgressBarEvents
        {
            get { return myCollectProgressBarEvents; }
            set { lock (myProgressBarEvents) { myProgressBarEvents.Clear(); myCollectProgressBarEvents = value; } }
        }

        /// <summary>Every item event collected so far.</summary>
        public IList<BxItemEvent> CollectedItemEvents
        {
            get { lock (myItemEvents) return myItemEvents.ToArray(); }
        }

        /// <summary>The item events collected since the last call.</summary>
        public IList<BxItemEvent> GetCollectedEvents()
        {
            lock (myItemEvents)
            {
                BxItemEvent[] events = myItemEvents.ToArray();
                myItemEvents.Clear();
                return events;
            }
        }

        /// <summary>The progress-bar events collected since the last call.</summary>
        public IList<BxProgressBarEvent> GetCollectedProgressBarEvents()
        {
            lock (myProgressBarEvents)
            {
                BxProgressBarEvent[] events = myProgressBarEvents.ToArray();
                myProgressBarEvents.Clear();
                return events;
            }
        }

        protected void OnItemEvent(string formUID, ItemEvent pVal)
        {
            if (TraceEvents)
                Debug.WriteLine(string.Format("{0} {1} {2}", pVal.EventType, pVal.FormTypeEx, pVal.ItemUID), "ItemEvent");
            if (myCollectItemEvents)
                lock (myItemEvents)
                    myItemEvents.Add(new BxItemEvent { EventType = pVal.EventType, FormTypeEx = pVal.FormTypeEx, ItemUID = pVal.ItemUID });
        }

        protected void OnProgressBarEvent(ProgressBarEvent pVal)
        {
            if (myCollectProgressBarEvents)
                lock (myProgressBarEvents)
                    myProgressBarEvents.Add(new BxProgressBarEvent { EventType = pVal.EventType });
        }

        /// <summary>
        /// The open form of the type; instance counts the open forms of that type from 0 in the
        /// order they were opened (empty is 0).
        /// </summary>
        public Form GetForm(string formType, object instance)
        {
            int index = instance == null || instance as string == "" ? 0 : Convert.ToInt32(instance);
            foreach (Form form in Forms)
            {
                if (form.TypeEx == formType && index-- == 0)
                    return form;
            }
            throw new Exception(string.Format("Form {0} instance {1} is not open", formType, instance));
        }

        /// <summary>The form of the type opened last; index is its position in Forms.</summary>
        public Form GetLastForm(string formType, ref int index)
        {
            Form last = null;
            for (int i = 0; i < Forms.Count; i++)
            {
                if (Forms.Item(i).TypeEx == formType)
                {
                    last = Forms.Item(i);
                    index = i;
                }
            }
            return last;
        }

        public void ActivateMenuItem(string menuID)
        {
            mySboApplication.ActivateMenuItem(menuID);
        }

        public void ActivateMenuItemByName(string menuTitle)
        {
            MenuItem item = FindMenuByName(Menus, menuTitle);
            if (item == null)
                throw new Exception("Menu - Not found " + menuTitle);
            item.Activate();
        }

        protected MenuItem FindMenuByName(Menus menus, string menuTitle)
        {
            foreach (MenuItem item in menus)
            {
                MenuItem found = item.String == menuTitle ? item : FindMenuByName(item.SubMenus, menuTitle);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Opens the menu as a user does, with a screenshot of the open menu before the click.</summary>
        public void ActivateMenuItemInteractive(string menuID, AutoScreenshotCallback screenshot)
        {
            MenuItem item = Menus.Item(menuID);
            if (screenshot != null)
                screenshot();
            item.Activate();
        }

        public void SendText(string text)
        {
            mySboApplication.SendKeys(text);
        }

        public void Dispose()
        {
            if (AutoClickThread != null && AutoClickThread.IsAlive)
                AutoClickThread.Abort();
            AutoClickThread = null;
        }
    }

    /// <summary>The tester window of a run without one: nothing is shown and no stop is asked for.</summary>
    public class DummyTesterGUI : IBxTesterGUI
    {
        public bool StopRequested { get; set; }
        public void Start() { }
        public void Stop() { }
        public void Step() { }
        public void StepHappened() { }
        public void SetCurrentFile(string file) { }
        public void Error(string step, string message) { }
        public void ExecutionCompleted(bool ok) { }
    }
}
