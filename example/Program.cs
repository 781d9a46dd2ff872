using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Clipboarder.Example
{
    // Does the part of the gadget's script: there is no COM here, so it creates ClipboarderNet210
    // directly and hands it the script's functions, each called by its default member.
    [DefaultMember("Call")]
    class NewSizeFunction
    {
        public void Call(int size) { Console.WriteLine("New size: " + size); }
    }

    [DefaultMember("Call")]
    class LocalizeFunction
    {
        static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "Title", "Clipboard" },
            { "SoundFileTitle", "Choose the sound file" },
        };

        public string Call(string name) { return Texts.TryGetValue(name, out string text) ? text : null; }
    }

    [DefaultMember("Call")]
    class WriteSettingFunction
    {
        public void Call(string name, string value) { Console.WriteLine(name + " = " + value); }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            string gadgetPath = AppDomain.CurrentDomain.BaseDirectory;
            LocalizeFunction localize = new LocalizeFunction();
            ClipboarderNet210 clipboarder = new ClipboarderNet210();
            clipboarder.CheckVersion(210);
            clipboarder.Init(new NewSizeFunction(), localize, new WriteSettingFunction(), gadgetPath);
            // The settings page's sound button.
            string soundFile = clipboarder.GetSoundFile(Path.Combine(gadgetPath, "sound.wav"), localize.Call("SoundFileTitle"));
            // The settings page's values: two hotkeys, the counts, the flags, the sound file and a browser.
            clipboarder.SetSettings(210, 1, 2, "V", 3, "C", 20, 5, 1, 1, 0, 1, "Always", 1, soundFile, "firefox", 1);
            clipboarder.Dispose();
        }
    }
}
