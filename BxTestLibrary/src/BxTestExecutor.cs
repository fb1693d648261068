using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SAPbouiCOM;

namespace BxTestLibrary
{
    /// <summary>
    /// The options of one executor run, set from its command line (see its usage text).
    /// </summary>
    public class BxTestExecutorParameters
    {
        public bool RemoteRun;
        public bool DebugMode;
        public bool DebugToConsole;
        public bool ScreenCaptureEnabled = true;
        public bool AlwaysTakeScreenShots;
        public bool UseInteractiveMenus;
        public int MovieSpeed;
        public bool VoiceInMovie;
        public string VoiceSelected;
        public bool LibraryFN1;
        public bool FullBackup;
        public bool AutoBackup;
        public string BackupPath;
        public string SQLConnectionString;
        public bool DisableUserConfirmations;
        // Options of the WinForms executor: the scripts, the program under test and the HANA schema.
        public List<string> ScriptFileList;
        public string ScriptFile;
        public string Executable;
        public string Arguments;
        public string HANASchema;
    }

    /// <summary>
    /// The window that follows a run: told of each step, error and the end, and asked whether the
    /// user wants to stop.
    /// </summary>
    public interface IBxTesterGUI
    {
        bool StopRequested { get; set; }
        void Start();
        void Stop();
        void Step();
        void StepHappened();
        void SetCurrentFile(string file);
        void Error(string step, string message);
        void ExecutionCompleted(bool ok);
    }

    /// <summary>
    /// An item event of the client, kept so that WaitEvent and the error check can look for it.
    /// </summary>
    public class BxItemEvent
    {
        public BoEventTypes EventType { get; set; }
        public string FormTypeEx { get; set; }
        public string ItemUID { get; set; }
    }

    public class BxProgressBarEvent
    {
        public BoProgressBarEventTypes EventType { get; set; }
    }

    /// <summary>
    /// Translations of the texts scripts compare with the client's, one "text=translation" a line
    /// in the file of the client's language. Texts without a translation are added to the file
    /// on Save, so that they can be translated.
    /// </summary>
    public class BxLanguageDictionary
    {
        protected Dictionary<string, string> myTexts = new Dictionary<string, string>();
        protected string myFilename;

        public void Load(string filename)
        {
            myFilename = filename;
            if (!File.Exists(filename))
                return;
            foreach (string line in File.ReadAllLines(filename))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                    myTexts[line.Substring(0, separator)] = line.Substring(separator + 1);
            }
        }

        public string LanguageTransform(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            string translation;
            if (myTexts.TryGetValue(text, out translation))
                return translation;
            myTexts[text] = text;
            return text;
        }

        public void Save()
        {
            if (myFilename != null && myTexts.Count > 0)
                File.WriteAllLines(myFilename, myTexts.Select(text => text.Key + "=" + text.Value));
        }
    }

    public class CheckpointFailureException : Exception
    {
        public CheckpointFailureException(string message) : base(message) { }
    }

    public class ScriptErrorException : Exception
    {
        public ScriptErrorException(string message) : base(message) { }
    }
}
