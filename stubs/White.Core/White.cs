/*
 * Stand-in for White.Core, the Windows UI automation library, which NuGet does not serve and which
 * needs Windows UI automation (not under Mono). Only the members the WinForms executor
 * (TXTesterLibraryWinForm) calls. The program under test is a WinForms program, so Attach runs it
 * inside this process, on a UI thread of its own, in place of the separate process it was started
 * in; its forms and controls are found by their Name (the automation id), and clicks, text, key
 * presses and reads act on the real controls on their own thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using White.Core.UIItems;
using White.Core.UIItems.Finders;
using White.Core.UIItems.WindowItems;
using White.Core.WindowsAPI;

namespace White.Core
{
    public class WhiteException : Exception
    {
        public WhiteException(string message) : base(message) { }
    }

    /// <summary>A program under test, running on its own UI thread in this process.</summary>
    public class Application
    {
        protected Thread myThread;

        /// <summary>
        /// Takes over the program of the process: the process ends and the program's entry point
        /// runs here with the same arguments. Returns once the program shows its first form.
        /// </summary>
        public static Application Attach(Process process)
        {
            string file = string.IsNullOrEmpty(process.StartInfo.FileName) ? process.MainModule.FileName : process.StartInfo.FileName;
            string arguments = process.StartInfo.Arguments;
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            return new Application(Path.GetFullPath(file), arguments);
        }

        protected Application(string file, string arguments)
        {
            MethodInfo entryPoint = Assembly.LoadFrom(file).EntryPoint;
            object[] args = entryPoint.GetParameters().Length == 0 ? null : new object[] { (arguments ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) };
            myThread = new Thread(() => entryPoint.Invoke(null, args)) { IsBackground = true, Name = Path.GetFileName(file) };
            myThread.SetApartmentState(ApartmentState.STA);
            myThread.Start();
            for (int i = 0; i < 300 && myThread.IsAlive && GetWindows().Count == 0; i++)
                Thread.Sleep(100);
            if (GetWindows().Count == 0)
                throw new WhiteException("The program " + file + " shows no window.");
        }

        public List<Window> GetWindows()
        {
            return System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList()
                .Where(form => form.IsHandleCreated && (bool)form.Invoke((Func<bool>)(() => Thread.CurrentThread == myThread)))
                .Select(form => new Window(form)).ToList();
        }

        /// <summary>Ends the program's message loop.</summary>
        public void Close()
        {
            Window window = GetWindows().FirstOrDefault();
            if (window != null)
                window.Invoke(System.Windows.Forms.Application.ExitThread);
            myThread.Join(5000);
        }
    }
}

namespace White.Core.UIItems.Finders
{
    public class SearchCriteria
    {
        protected string myAutomationId;

        public static SearchCriteria ByAutomationId(string id)
        {
            return new SearchCriteria { myAutomationId = id };
        }

        public bool AppliesTo(Control control)
        {
            return control.Name == myAutomationId;
        }

        public override string ToString()
        {
            return "AutomationId=" + myAutomationId;
        }
    }
}

namespace White.Core.UIItems
{
    public interface IUIItem
    {
        string Id { get; }
        string Name { get; }
        bool Enabled { get; }
        bool Visible { get; }
        void Click();
    }

    /// <summary>A control of the program under test; every access runs on the control's thread.</summary>
    public class UIItem : IUIItem
    {
        protected readonly Control myControl;

        public UIItem(Control control)
        {
            myControl = control;
        }

        public static UIItem Create(Control control)
        {
            if (control is TextBoxBase)
                return ((TextBoxBase)control).Multiline ? new MultilineTextBox(control) : new TextBox(control);
            if (control is System.Windows.Forms.CheckBox)
                return new CheckBox(control);
            if (control is System.Windows.Forms.Panel)
                return new Panel(control);
            return new UIItem(control);
        }

        public T Invoke<T>(Func<T> action)
        {
            return (T)myControl.Invoke(action);
        }

        public void Invoke(Action action)
        {
            myControl.Invoke(action);
        }

        public string Id { get { return Invoke(() => myControl.Name); } }
        /// <summary>The accessible name, or the control's text when it has none.</summary>
        public string Name { get { return Invoke(() => myControl.AccessibleName ?? myControl.Text); } }
        public bool Enabled { get { return Invoke(() => myControl.Enabled); } }
        public bool Visible { get { return Invoke(() => !myControl.IsDisposed && myControl.Visible); } }

        /// <summary>Focuses the control and clicks it as the mouse would.</summary>
        public virtual void Click()
        {
            Invoke(() =>
            {
                myControl.Focus();
                if (myControl is IButtonControl)
                    ((IButtonControl)myControl).PerformClick();
                else
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(myControl, new object[] { EventArgs.Empty });
            });
        }
    }

    public class TextBox : UIItem
    {
        public TextBox(Control control) : base(control) { }

        public string Text
        {
            get { return Invoke(() => myControl.Text); }
            set { Invoke(() => { myControl.Text = value; }); }
        }
    }

    public class MultilineTextBox : TextBox
    {
        public MultilineTextBox(Control control) : base(control) { }
    }

    public class CheckBox : UIItem
    {
        public CheckBox(Control control) : base(control) { }

        public bool Checked
        {
            get { return Invoke(() => ((System.Windows.Forms.CheckBox)myControl).Checked); }
            set { Invoke(() => { ((System.Windows.Forms.CheckBox)myControl).Checked = value; }); }
        }
    }

    public class Panel : UIItem
    {
        public Panel(Control control) : base(control) { }

        public string Text { get { return Invoke(() => myControl.Text); } }
    }
}

namespace White.Core.UIItems.WindowItems
{
    public class Window : UIItem
    {
        public Window(Form form) : base(form) { }

        public Form Form { get { return (Form)myControl; } }

        /// <summary>Every control of the window, its children before their own children.</summary>
        public List<IUIItem> Items
        {
            get { return Invoke(() => GetControls(myControl).Select(control => (IUIItem)Create(control)).ToList()); }
        }

        protected static IEnumerable<Control> GetControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                yield return control;
                foreach (Control child in GetControls(control))
                    yield return child;
            }
        }

        public IUIItem Get(SearchCriteria criteria)
        {
            Control found = Invoke(() => GetControls(myControl).FirstOrDefault(criteria.AppliesTo));
            if (found == null)
                throw new WhiteException("No item with " + criteria + " in window " + Id);
            return Create(found);
        }

        public T Get<T>(SearchCriteria criteria) where T : class, IUIItem
        {
            T item = Get(criteria) as T;
            if (item == null)
                throw new WhiteException("The item with " + criteria + " is no " + typeof(T).Name);
            return item;
        }

        public AttachedKeyboard Keyboard { get { return new AttachedKeyboard(this); } }
    }
}

namespace White.Core.WindowsAPI
{
    public static class KeyboardInput
    {
        /// <summary>The keys by their virtual-key codes; 0 is no key.</summary>
        public enum SpecialKeys
        {
            TAB = 0x09, RETURN = 0x0D, ESCAPE = 0x1B, LEFT = 0x25, UP = 0x26, RIGHT = 0x27, DOWN = 0x28,
            F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
        }
    }

    /// <summary>
    /// Types into the focused control of a window: the key messages go to the control as its
    /// window would receive them, after the form's own key handling (tab order, accept and cancel
    /// buttons, shortcuts).
    /// </summary>
    public class AttachedKeyboard
    {
        protected const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_CHAR = 0x102;
        protected static readonly MethodInfo theWndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
        protected readonly Window myWindow;

        public AttachedKeyboard(Window window)
        {
            myWindow = window;
        }

        public void Enter(string text)
        {
            myWindow.Invoke(() =>
            {
                foreach (char c in text)
                    Send(WM_CHAR, c);
            });
        }

        public void PressSpecialKey(KeyboardInput.SpecialKeys key)
        {
            myWindow.Invoke(() =>
            {
                Send(WM_KEYDOWN, (int)key);
                Send(WM_KEYUP, (int)key);
            });
        }

        protected void Send(int message, int key)
        {
            Control focused = myWindow.Form;
            while (focused is ContainerControl && ((ContainerControl)focused).ActiveControl != null)
                focused = ((ContainerControl)focused).ActiveControl;
            Message m = Message.Create(focused.Handle, message, (IntPtr)key, IntPtr.Zero);
            if (message == WM_KEYDOWN && focused.PreProcessMessage(ref m))
                return;
            theWndProc.Invoke(focused, new object[] { m });
        }
    }
}
