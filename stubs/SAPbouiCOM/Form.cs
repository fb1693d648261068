// Stand-in for the ERP client's COM UI API (SAPbouiCOM): forms, their items and data sources,
// held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SAPbouiCOM
{
    public class Forms : IEnumerable
    {
        protected List<Form> myForms = new List<Form>();

        public int Count { get { return myForms.Count; } }

        /// <summary>The form opened or selected last.</summary>
        public Form ActiveForm { get { return myForms.LastOrDefault(); } }

        public Form Item(object index)
        {
            Form form = index is int ? myForms[(int)index] : myForms.FirstOrDefault(f => f.UniqueID == (string)index);
            if (form == null)
                throw new Exception("Form - Invalid Form " + index);
            return form;
        }

        public Form AddEx(FormCreationParams creationParams)
        {
            if (myForms.Any(f => f.UniqueID == creationParams.UniqueID))
                throw new Exception("Form - Already exists " + creationParams.UniqueID);
            // The form gets no Application, so Select and Close do nothing on it and it stays in
            // Forms; in the client, Close closes any form, however it was added.
            var form = new Form(null, creationParams.UniqueID, creationParams.FormType, null);
            Add(form);
            return form;
        }

        public void Add(Form form)
        {
            myForms.Add(form);
        }

        public void Activate(Form form)
        {
            myForms.Remove(form);
            myForms.Add(form);
        }

        public void Remove(Form form)
        {
            myForms.Remove(form);
        }

        public IEnumerator GetEnumerator()
        {
            return myForms.ToList().GetEnumerator();
        }
    }

    public class Form
    {
        public Form(Application application, string uniqueID, string typeEx, XElement definition)
        {
            Application = application;
            UniqueID = uniqueID;
            TypeEx = typeEx;
            Items = new Items(this);
            if (definition == null)
                return;
            Title = (string)definition.Attribute("Title") ?? "";
            foreach (XElement item in definition.Elements("Item"))
                Items.Add(item);
            foreach (XElement source in definition.Elements("UserDataSource"))
                DataSources.UserDataSources.Add((string)source.Attribute("UID"), BoDataType.dt_SHORT_TEXT, 254);
        }

        public Application Application { get; }
        public string UniqueID { get; }
        public string TypeEx { get; }
        public string Title { get; set; }
        public int Left { get; set; } = 10;
        public int Top { get; set; } = 10;
        public int Width { get; set; } = 400;
        public int Height { get; set; } = 300;
        public bool Visible { get; set; } = true;
        public BoFormMode Mode { get; set; } = BoFormMode.fm_OK_MODE;
        public BoFormStateEnum State { get; set; } = BoFormStateEnum.fs_Restore;
        public Items Items { get; }
        public Menus Menu { get; } = new Menus();
        public DataSources DataSources { get; } = new DataSources();

        public void Select()
        {
            Application?.Forms.Activate(this);
        }

        public void Close()
        {
            Application?.Forms.Remove(this);
        }

        /// <summary>
        /// A value changed by the user puts a form in OK mode into update mode.
        /// </summary>
        public void Changed()
        {
            if (Mode == BoFormMode.fm_OK_MODE)
                Mode = BoFormMode.fm_UPDATE_MODE;
        }
    }

    public class DataSources
    {
        public UserDataSources UserDataSources { get; } = new UserDataSources();
    }

    public class UserDataSources
    {
        protected List<UserDataSource> mySources = new List<UserDataSource>();

        public int Count { get { return mySources.Count; } }

        /// <summary>
        /// The data type and length are ignored, so every source holds text of any length; the
        /// client keeps the declared type and length.
        /// </summary>
        public UserDataSource Add(string uid, BoDataType dataType, int length)
        {
            var source = new UserDataSource { UID = uid };
            mySources.Add(source);
            return source;
        }

        public UserDataSource Item(object index)
        {
            UserDataSource source = index is int ? mySources[(int)index] : mySources.FirstOrDefault(s => s.UID == (string)index);
            if (source == null)
                throw new Exception("UserDataSource - Not found " + index);
            return source;
        }
    }

    public class UserDataSource
    {
        public string UID { get; set; }
        public string Value { get; set; } = "";
        public string ValueEx { get { return Value; } set { Value = value; } }
    }

    public class Items : IEnumerable
    {
        protected Form myForm;
        protected List<Item> myItems = new List<Item>();

        public Items(Form form)
        {
            myForm = form;
        }

        public int Count { get { return myItems.Count; } }

        /// <summary>The item clicked or written last.</summary>
        public Item ActiveItem { get; set; }

        public Item Item(object index)
        {
            Item item = index is int ? myItems[(int)index] : myItems.FirstOrDefault(i => i.UniqueID == (string)index);
            if (item == null)
                throw new Exception("Item - Invalid item " + index);
            return item;
        }

        /// <summary>
        /// A UID already used on the form is not checked; the client rejects a duplicate item UID.
        /// </summary>
        public Item Add(string uid, BoFormItemTypes type)
        {
            var item = new Item(myForm, uid, type, null);
            myItems.Add(item);
            return item;
        }

        public void Add(XElement definition)
        {
            var type = (BoFormItemTypes)Enum.Parse(typeof(BoFormItemTypes), (string)definition.Attribute("Type") ?? "it_EDIT");
            myItems.Add(new Item(myForm, (string)definition.Attribute("UID"), type, definition));
        }

        public IEnumerator GetEnumerator()
        {
            return myItems.GetEnumerator();
        }
    }

    public class Item
    {
        public Item(Form form, string uid, BoFormItemTypes type, XElement definition)
        {
            Form = form;
            UniqueID = uid;
            Type = type;
            Top = 10 + form.Items.Count * 20;
            if (definition != null)
                Enabled = (bool?)definition.Attribute("Enabled") ?? true;
            Specific = CreateSpecific(definition ?? new XElement("Item"));
        }

        public Form Form { get; }
        public string UniqueID { get; }
        public BoFormItemTypes Type { get; }
        public int Left { get; set; } = 10;
        public int Top { get; set; }
        public int Width { get; set; } = 80;
        public int Height { get; set; } = 14;
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public object Specific { get; }

        protected object CreateSpecific(XElement definition)
        {
            switch (Type)
            {
                case BoFormItemTypes.it_COMBO_BOX: return new ComboBox(this, definition);
                case BoFormItemTypes.it_CHECK_BOX: return new CheckBox(this);
                case BoFormItemTypes.it_BUTTON: return new Button { Caption = (string)definition.Attribute("Caption") ?? "" };
                case BoFormItemTypes.it_STATIC: return new StaticText { Caption = (string)definition.Attribute("Caption") ?? "" };
                case BoFormItemTypes.it_MATRIX: return new Matrix(this, definition);
                case BoFormItemTypes.it_GRID: return new Grid(this, definition);
                default: return new EditText(this, (string)definition.Attribute("Value"));
            }
        }

        /// <summary>
        /// A click raises the event the client raises: item pressed for buttons, check boxes
        /// toggle, and the link arrow raises matrix link pressed.
        /// </summary>
        public void Click(BoCellClickType clickType = BoCellClickType.ct_Regular)
        {
            if (!Enabled)
                throw new Exception("Item - Can't set focus on a disabled item " + UniqueID);
            Form.Items.ActiveItem = this;
            if (Specific is CheckBox)
                ((CheckBox)Specific).Checked = !((CheckBox)Specific).Checked;
            RaiseEvent(ClickEvent(clickType));
        }

        public BoEventTypes ClickEvent(BoCellClickType clickType)
        {
            if (clickType == BoCellClickType.ct_Double)
                return BoEventTypes.et_DOUBLE_CLICK;
            if (clickType == BoCellClickType.ct_Linked)
                return BoEventTypes.et_MATRIX_LINK_PRESSED;
            return Type == BoFormItemTypes.it_BUTTON ? BoEventTypes.et_ITEM_PRESSED : BoEventTypes.et_CLICK;
        }

        public void RaiseEvent(BoEventTypes type)
        {
            Form.Application?.RaiseItemEvent(Form, this, type);
        }

        /// <summary>
        /// A value set through the API: the form notes the change and the item validates.
        /// </summary>
        public void ValueChanged()
        {
            Form.Items.ActiveItem = this;
            Form.Changed();
            RaiseEvent(BoEventTypes.et_VALIDATE);
        }
    }

    public class EditText
    {
        protected Item myItem;
        protected string myValue;

        // The start value of a definition is the form's start state: it is no change.
        public EditText(Item item, string value = null)
        {
            myItem = item;
            myValue = value ?? "";
        }

        public string Value
        {
            get { return myValue; }
            set
            {
                if (myItem != null && !myItem.Enabled)
                    throw new Exception("Item - Can't set value on a disabled item " + myItem.UniqueID);
                myValue = value ?? "";
                myItem?.ValueChanged();
            }
        }

        public string String { get { return Value; } set { Value = value; } }
    }

    public class StaticText
    {
        public string Caption { get; set; }
    }

    public class Button
    {
        public string Caption { get; set; }
    }

    public class CheckBox
    {
        protected Item myItem;

        public CheckBox(Item item)
        {
            myItem = item;
        }

        public bool Checked { get; set; }
        public string ValOn { get; set; } = "Y";
        public string ValOff { get; set; } = "N";
    }

    public class ValidValue
    {
        public string Value { get; set; }
        public string Description { get; set; }
    }

    public class ValidValues : IEnumerable
    {
        protected List<ValidValue> myValues = new List<ValidValue>();

        public int Count { get { return myValues.Count; } }

        public ValidValue Item(object index)
        {
            return index is int ? myValues[(int)index] : myValues.First(v => v.Value == (string)index);
        }

        public ValidValue Add(string value, string description)
        {
            var validValue = new ValidValue { Value = value, Description = description };
            myValues.Add(validValue);
            return validValue;
        }

        public IEnumerator GetEnumerator()
        {
            return myValues.GetEnumerator();
        }
    }

    /// <summary>
    /// A combo box of &lt;ValidValue Value="" Description="" /&gt; elements.
    /// </summary>
    public class ComboBox
    {
        protected Item myItem;

        public ComboBox(Item item, XElement definition)
        {
            myItem = item;
            foreach (XElement value in definition.Elements("ValidValue"))
                ValidValues.Add((string)value.Attribute("Value"), (string)value.Attribute("Description") ?? (string)value.Attribute("Value"));
        }

        public ValidValues ValidValues { get; } = new ValidValues();
        public ValidValue Selected { get; protected set; }
        public string Value { get { return Selected == null ? "" : Selected.Value; } }

        public void Select(object value, BoSearchKey searchKey = BoSearchKey.psk_Index)
        {
            ValidValue selected;
            if (searchKey == BoSearchKey.psk_Index && !(value is string))
                selected = ValidValues.Item(Convert.ToInt32(value));
            else // text given with the index key matches a value or a description
                selected = ValidValues.Cast<ValidValue>().FirstOrDefault(v => (searchKey != BoSearchKey.psk_ByDescription && v.Value == value.ToString()) || (searchKey != BoSearchKey.psk_ByValue && v.Description == value.ToString()));
            if (selected == null)
                throw new Exception("ComboBox - Value not found " + value);
            Selected = selected;
            myItem?.ValueChanged();
            myItem?.RaiseEvent(BoEventTypes.et_COMBO_SELECT);
        }
    }
}
