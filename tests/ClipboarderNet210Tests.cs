/*
 * These tests drive ClipboarderNet210 the way the gadget's script does: CheckVersion, then Init
 * with callback objects, then SetSettings, with disposal at the end. The callback classes record
 * what the class hands back through their default member, so assertions read the resulting
 * settings, sizes and localized texts. Run reuses the test instance's NewSize and WriteSetting
 * objects. Tests that open a modal window start a Windows Forms timer that closes it, so they
 * finish without a user.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Clipboarder.Tests
{
    // The script's functions: the class calls each one by its default member.
    [DefaultMember("Call")]
    public class NewSizeFunction
    {
        /// <summary>
        /// Each reported size is appended in order, so a test can check both the values and how
        /// many calls were made.
        /// </summary>
        public readonly List<int> Sizes = new List<int>();
        public void Call(int size) { Sizes.Add(size); }
    }

    [DefaultMember("Call")]
    public class LocalizeFunction
    {
        /// <summary>
        /// Only "Title" has a text; any other name gets null.
        /// </summary>
        public string Call(string name) { return name == "Title" ? "Zwischenablage" : null; }
    }

    [DefaultMember("Call")]
    public class ThrowingLocalizeFunction
    {
        /// <summary>
        /// Throws on every call, so the test can check how the class reports a failing script
        /// function.
        /// </summary>
        public string Call(string name) { throw new InvalidOperationException("no text"); }
    }

    [DefaultMember("Call")]
    public class WriteSettingFunction
    {
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        /// <summary>
        /// The indexer overwrites, so for a name written twice only the last value is kept.
        /// </summary>
        public void Call(string name, string value) { Settings[name] = value; }
    }

    public class ClipboarderNet210Tests
    {
        readonly NewSizeFunction NewSize = new NewSizeFunction();
        readonly WriteSettingFunction WriteSetting = new WriteSettingFunction();

        /// <summary>
        /// Passes the two hotkey strings into SetSettings and returns the settings written back,
        /// read after the using block has disposed the class.
        /// </summary>
        Dictionary<string, string> Run(object localize, string hotKey1, string hotKey2)
        {
            using (ClipboarderNet210 clipboarder = new ClipboarderNet210())
            {
                clipboarder.CheckVersion(210);
                clipboarder.Init(NewSize, localize, WriteSetting, "/gadget");
                // The 7 is the size the first test expects to find in NewSize.Sizes.
                clipboarder.SetSettings(209, 1, 2, hotKey1, 3, hotKey2, 20, 7, 5, 0, 1, 0, "Always", 1, "/gadget/sound.wav", "firefox", 1);
            }
            return WriteSetting.Settings;
        }

        [Fact]
        public void SettingsReachTheNativePartAndComeBackThroughTheCallbacks()
        {
            Dictionary<string, string> settings = Run(new LocalizeFunction(), "K", " ");
            // A hotkey comes back as its character code: "K" gives 75 and a space gives 32.
            Assert.Equal("75", settings["HotKey1"]);
            Assert.Equal("32", settings["HotKey2"]);
            Assert.Equal("true", settings["UseHotkeys"]);
            Assert.Equal("true", settings["UseGlass"]);
            Assert.Equal("false", settings["UseAnimation"]);
            Assert.Equal("/gadget/sound.wav", settings["SoundFile"]);
            Assert.Equal(new[] { 7 }, NewSize.Sizes);
            Assert.Equal("Zwischenablage", settings["Title"]);
        }

        [Theory]
        [InlineData("k")]
        [InlineData("+")]
        [InlineData("")]
        [InlineData(null)]
        public void HotkeysOutsideUpperCaseDigitsAndSpaceGiveZero(string hotKey)
        {
            // Lower case, a sign, an empty string and null each go into both hotkey positions.
            Dictionary<string, string> settings = Run(new LocalizeFunction(), hotKey, hotKey);
            Assert.Equal("0", settings["HotKey1"]);
            Assert.Equal("0", settings["HotKey2"]);
        }

        [Fact]
        public void ALocalizeFunctionThatThrowsGivesAnErrorText()
        {
            Dictionary<string, string> settings = Run(new ThrowingLocalizeFunction(), "K", " ");
            // The script's exception reaches the class wrapped by the reflection call.
            Assert.Equal("Error: Title: " + new TargetInvocationException(null).Message, settings["Title"]);
        }

        string ClosedFormTitle;

        // Started before a modal call, it ticks inside the call's loop and closes the open form,
        // as a user's Cancel would.
        Timer StartClosingTheOpenForm()
        {
            // Tick is raised by this thread's message loop, so it fires only while a modal call is
            // pumping messages.
            Timer close = new Timer { Interval = 500 };
            close.Tick += (sender, e) =>
            {
                if (Application.OpenForms.Count > 0)
                {
                    ClosedFormTitle = Application.OpenForms[0].Text;
                    Application.OpenForms[0].Close();
                }
            };
            close.Start();
            return close;
        }

        [Fact]
        public void AnotherScriptVersionShowsAWarningAndGoesOn()
        {
            Timer close = StartClosingTheOpenForm();
            using (ClipboarderNet210 clipboarder = new ClipboarderNet210())
            {
                clipboarder.CheckVersion(209);
                // Stopped once CheckVersion returns, so the timer cannot close a window opened
                // later.
                close.Stop();
                clipboarder.Init(NewSize, new LocalizeFunction(), WriteSetting, "/gadget");
            }
            Assert.Equal("Clipboarder", ClosedFormTitle);
        }

        [Theory]
        [InlineData("/gadget/sound.wav")]
        [InlineData("")]
        public void CancellingTheSoundFileDialogKeepsThePath(string soundFile)
        {
            Timer cancel = StartClosingTheOpenForm();
            // Closing the dialog gives back the path passed in unchanged, and this includes the
            // empty string.
            Assert.Equal(soundFile, new ClipboarderNet210().GetSoundFile(soundFile, "Sound"));
            cancel.Stop();
        }
    }
}
