// Stand-in for the ERP client's COM UI API (SAPbouiCOM): the client cannot run here. The client's
// menus and forms are read from a definition file (see Application.Load); setting and clicking
// items acts on them in memory and raises the item events the client would raise.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SAPbouiCOM
{
    public delegate void ItemEventHandler(string FormUID, ItemEvent pVal);

    public delegate void ProgressBarEventHandler(ProgressBarEvent pVal);

    /// <summary>
    /// Connects to the running client; here the "connection string" names the definition file.
    /// </summary>
    public class SboGuiApi
    {
        protected Application myApplication;

        public void Connect(string connectionString)
        {
            myApplication = Application.Load(connectionString);
        }

        public Application GetApplication()
        {
            return myApplication;
        }
    }

    public class Application
    {
        protected Dictionary<string, XElement> myFormDefinitions = new Dictionary<string, XElement>();
        protected int myFormCount;

        public event ItemEventHandler ItemEvent;
        public event ProgressBarEventHandler ProgressBarEvent;

        public Forms Forms { get; } = new Forms();
        public Menus Menus { get; } = new Menus();
        public Desktop Desktop { get; } = new Desktop();
        public Company Company { get; } = new Company();
        public string Language { get; set; } = "ln_English";
        public string SentText { get; protected set; } = "";

        /// <summary>
        /// Reads the client from a file such as
        /// &lt;Application Company="Demo" Database="SBODEMO" Server="localhost"&gt;
        ///   &lt;Menu UID="2050" String="Sales Order" Form="139" /&gt;
        ///   &lt;Form TypeEx="139" Title="Sales Order"&gt;&lt;Item UID="4" Type="it_EDIT" /&gt;&lt;/Form&gt;
        /// &lt;/Application&gt;
        /// A menu with a Form attribute opens that form; forms may also be opened at the start with
        /// Open="true". Items of type it_MATRIX hold Column elements and Rows="n".
        /// </summary>
        public static Application Load(string filename)
        {
            var app = new Application();
            XElement root = XDocument.Load(filename).Root;
            app.Company.Name = (string)root.Attribute("Company") ?? "";
            app.Company.DatabaseName = (string)root.Attribute("Database") ?? "";
            app.Company.ServerName = (string)root.Attribute("Server") ?? "";
            foreach (XElement form in root.Elements("Form"))
                app.myFormDefinitions[(string)form.Attribute("TypeEx")] = form;
            foreach (XElement menu in root.Elements("Menu"))
                app.Menus.Add(new MenuItem(app, (string)menu.Attribute("UID"), (string)menu.Attribute("String"), (string)menu.Attribute("Form")));
            foreach (XElement form in root.Elements("Form").Where(f => (bool?)f.Attribute("Open") == true))
                app.OpenForm((string)form.Attribute("TypeEx"));
            return app;
        }

        public Form OpenForm(string typeEx)
        {
            XElement definition;
            if (!myFormDefinitions.TryGetValue(typeEx, out definition))
                throw new Exception("Form - Invalid Form type " + typeEx);
            var form = new Form(this, "F_" + (++myFormCount), typeEx, definition);
            Forms.Add(form);
            RaiseItemEvent(form, null, BoEventTypes.et_FORM_LOAD);
            return form;
        }

        public void ActivateMenuItem(string menuUID)
        {
            Menus.Item(menuUID).Activate();
        }

        public void SendKeys(string keys)
        {
            SentText += keys;
            Form form = Forms.ActiveForm;
            Item item = form == null ? null : form.Items.ActiveItem;
            if (item != null && item.Specific is EditText)
                ((EditText)item.Specific).Value += keys;
        }

        public object CreateObject(BoCreatableObjectType type)
        {
            return new FormCreationParams();
        }

        public void RaiseItemEvent(Form form, Item item, BoEventTypes type)
        {
            ItemEvent?.Invoke(form.UniqueID, new ItemEvent { EventType = type, FormTypeEx = form.TypeEx, FormUID = form.UniqueID, ItemUID = item == null ? "" : item.UniqueID });
        }
    }

    public class ItemEvent
    {
        public BoEventTypes EventType { get; set; }
        public string FormTypeEx { get; set; }
        public string FormUID { get; set; }
        public string ItemUID { get; set; }
    }

    public class ProgressBarEvent
    {
        public BoProgressBarEventTypes EventType { get; set; }
    }

    public class Company
    {
        public string Name { get; set; }
        public string DatabaseName { get; set; }
        public string ServerName { get; set; }
    }

    public class Desktop
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; } = 1024;
        public int Height { get; set; } = 768;
    }

    public class Menus : IEnumerable
    {
        protected List<MenuItem> myItems = new List<MenuItem>();

        public int Count { get { return myItems.Count; } }

        public MenuItem Item(object index)
        {
            MenuItem item = index is int ? myItems[(int)index] : myItems.FirstOrDefault(m => m.UID == (string)index);
            if (item == null)
                throw new Exception("Menu - Not found " + index);
            return item;
        }

        public void Add(MenuItem item)
        {
            myItems.Add(item);
        }

        public IEnumerator GetEnumerator()
        {
            return myItems.GetEnumerator();
        }
    }

    public class MenuItem
    {
        protected Application myApplication;
        protected string myFormType;

        public MenuItem(Application application, string uid, string text, string formType)
        {
            myApplication = application;
            UID = uid;
            String = text;
            myFormType = formType;
        }

        public string UID { get; }
        public string String { get; set; }
        public bool Checked { get; set; }
        public Menus SubMenus { get; } = new Menus();

        /// <summary>
        /// Opens the menu's form; a menu without a form toggles its check mark.
        /// </summary>
        public void Activate()
        {
            if (!string.IsNullOrEmpty(myFormType))
                myApplication.OpenForm(myFormType);
            else
                Checked = !Checked;
        }
    }

    public class FormCreationParams
    {
        public string UniqueID { get; set; }
        public string FormType { get; set; }
        public BoFormBorderStyle BorderStyle { get; set; }
    }
}
