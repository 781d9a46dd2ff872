/*
 * Wraps a native library, built for 32-bit and 64-bit, in a COM-visible class so a script host can
 * drive it, and lets the native side call back into script functions. CheckVersion must run first:
 * it compares the script's version with this class's version, and if the 32-bit library call
 * throws it switches every later call to the 64-bit library. Init then wraps three script function
 * objects in delegates, hands them to the native create call and keeps the returned handle.
 * SetSettings and Dispose pass that handle back. Each callback reaches its script object by
 * invoking the object's default member through reflection.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace Clipboarder
{
    /// <summary>
    /// Registers the class for COM under a fixed ProgId and GUID, with a late-bound dispatch
    /// interface built from its public members.
    /// </summary>
    [ProgId("Clipboarder.ClipboarderNet210")]
    [Guid("296B6870-B7E8-46A0-BCF3-31C9B9A0891D")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class ClipboarderNet210 : IDisposable
    {
        /// <summary>
        /// Compared with the script's version in CheckVersion and passed to the native version
        /// check.
        /// </summary>
        private const int Version = 210;
        private const string NativeDLL32 = "Clipboarder.32.210.dll";
        private const string NativeDLL64 = "Clipboarder.64.210.dll";

        [DllImport(NativeDLL32, CharSet = CharSet.Unicode)] static extern long CreateNative32(NewSizeProc NewSizeCallback, LocalizedProc LocalizedCallback, WriteSettingProc WriteSettingCallback, string GadgetPath);
        [DllImport(NativeDLL32)] static extern void ReleaseNative32(long Pointer);
        [DllImport(NativeDLL32)] static extern void CheckVersionNative32(int Version);
        [DllImport(NativeDLL32, CharSet = CharSet.Unicode)] static extern void SetSettingsNative32(long Pointer, int PrevVersion, bool UseHotkeys, int HotKeyModifer1, int HotKey1, int HotKeyModifer2, int HotKey2, int MaxContents, int FixedVisibleContents, bool UseGlass, bool UseAnimation, bool UseNumpadHotkey, bool UseForeground, string UseSave, bool UseSound, string SoundFile, string Browser, bool MonitoringClipboard);
        [DllImport(NativeDLL64, CharSet = CharSet.Unicode)] static extern long CreateNative64(NewSizeProc NewSizeCallback, LocalizedProc LocalizedCallback, WriteSettingProc WriteSettingCallback, string GadgetPath);
        [DllImport(NativeDLL64)] static extern void ReleaseNative64(long Pointer);
        [DllImport(NativeDLL64)] static extern void CheckVersionNative64(int Version);
        [DllImport(NativeDLL64, CharSet = CharSet.Unicode)] static extern void SetSettingsNative64(long Pointer, int PrevVersion, bool UseHotkeys, int HotKeyModifer1, int HotKey1, int HotKeyModifer2, int HotKey2, int MaxContents, int FixedVisibleContents, bool UseGlass, bool UseAnimation, bool UseNumpadHotkey, bool UseForeground, string UseSave, bool UseSound, string SoundFile, string Browser, bool MonitoringClipboard);

        /// <summary>
        /// Handle returned by the native create call; it stays zero until Init runs.
        /// </summary>
        long Pointer;
        /// <summary>
        /// Set only by CheckVersion; it picks which library every later native call goes to.
        /// </summary>
        bool Is64;
        object jsNewSize;
        /// <summary>
        /// Kept in fields so the garbage collector cannot reclaim them while native code still
        /// holds them as function pointers.
        /// </summary>
        NewSizeProc NewSizeCallback;
        object jsLocalized;
        LocalizedProc LocalizedCallback;
        object jsWriteSetting;
        WriteSettingProc WriteSettingCallback;

        /// <summary>
        /// Must follow CheckVersion, because Is64 decides which create function gets the delegates
        /// and the handle.
        /// </summary>
        public void Init(object jsNewSize, object jsLocalized, object jsWriteSetting, string GadgetPath)
        {
            this.jsNewSize = jsNewSize;
            NewSizeCallback = NewSize;
            this.jsLocalized = jsLocalized;
            LocalizedCallback = Localized;
            this.jsWriteSetting = jsWriteSetting;
            WriteSettingCallback = WriteSetting;
            if (Is64)
                Pointer = CreateNative64(NewSizeCallback, LocalizedCallback, WriteSettingCallback, GadgetPath);
            else
                Pointer = CreateNative32(NewSizeCallback, LocalizedCallback, WriteSettingCallback, GadgetPath);
        }

        /// <summary>
        /// Releases the handle through the same library that created it, as chosen by Is64.
        /// </summary>
        public void Dispose()
        {
            if (Is64)
                ReleaseNative64(Pointer);
            else
                ReleaseNative32(Pointer);
        }

        /// <summary>
        /// A mismatch only shows a message, in German, and does not stop the steps that follow.
        /// </summary>
        public void CheckVersion(int Version)
        {
            if (ClipboarderNet210.Version != Version)
                MessageBox.Show("Version " + Version + " (Javascript) ungleich " + ClipboarderNet210.Version + " (.NET)", "Clipboarder");
            // Any exception from the 32-bit call selects the 64-bit library; if that call also
            // throws, the exception reaches the caller.
            try
            {
                CheckVersionNative32(ClipboarderNet210.Version);
            }
            catch (Exception)
            {
                Is64 = true;
                CheckVersionNative64(ClipboarderNet210.Version);
            }
        }

        /// <summary>
        /// Returns the chosen path, or the path passed in unchanged if the dialog is cancelled.
        /// </summary>
        public string GetSoundFile(string SoundFile, string SoundFileTitle)
        {
            using (OpenFileDialog OpenSoundFileDialog = new OpenFileDialog())
            {
                // An empty path has no directory, and the dialog then opens in its default one.
                OpenSoundFileDialog.InitialDirectory = string.IsNullOrEmpty(SoundFile) ? null : Path.GetDirectoryName(SoundFile);
                // Filter entries come in display/pattern pairs: WAV files first, then all files.
                OpenSoundFileDialog.Filter = "*.wav|*.wav|*.*|*.*";
                OpenSoundFileDialog.RestoreDirectory = true;
                OpenSoundFileDialog.Title = SoundFileTitle;
                if (OpenSoundFileDialog.ShowDialog() == DialogResult.OK)
                    return OpenSoundFileDialog.FileName;
            }
            return SoundFile;
        }

        public void SetSettings(
            int prevVersion,
            int UseHotkeys, int HotKeyModifer1, string HotKey1, int HotKeyModifer2, string HotKey2,
            int MaxContents, int FixedVisibleContents,
            int UseGlass, int UseAnimation, int UseNumpadHotkey, int UseForeground, string UseSave,
            int UseSound, string SoundFile,
            string Browser,
            int MonitoringClipboard)
        {
            // Keeps the first character as its code only if it is an uppercase letter, a digit or
            // a space; anything else gives 0. For example "K" gives 75, while "k", "" and null all
            // give 0.
            int HotKey1Ascii = 0;
            if (HotKey1 != null && HotKey1.Length > 0 && HotKey1[0] != 0)
                if ((HotKey1[0] >= 'A' && HotKey1[0] <= 'Z') || (HotKey1[0] >= '0' && HotKey1[0] <= '9'))
                    HotKey1Ascii = HotKey1[0];
                else if (HotKey1[0] == ' ')
                    HotKey1Ascii = ' ';
            int HotKey2Ascii = 0;
            if (HotKey2 != null && HotKey2.Length > 0 && HotKey2[0] != 0)
                if ((HotKey2[0] >= 'A' && HotKey2[0] <= 'Z') || (HotKey2[0] >= '0' && HotKey2[0] <= '9'))
                    HotKey2Ascii = HotKey2[0];
                else if (HotKey2[0] == ' ')
                    HotKey2Ascii = ' ';
            // The script passes flags as integers; any nonzero value becomes true for the native
            // call.
            if (Is64)
                SetSettingsNative64(Pointer, prevVersion,
                    UseHotkeys != 0, HotKeyModifer1, HotKey1Ascii, HotKeyModifer2, HotKey2Ascii,
                    MaxContents, FixedVisibleContents,
                    UseGlass != 0, UseAnimation != 0, UseNumpadHotkey != 0, UseForeground != 0, UseSave,
                    UseSound != 0, SoundFile,
                    Browser,
                    MonitoringClipboard != 0);
            else
                SetSettingsNative32(Pointer, prevVersion,
                    UseHotkeys != 0, HotKeyModifer1, HotKey1Ascii, HotKeyModifer2, HotKey2Ascii,
                    MaxContents, FixedVisibleContents,
                    UseGlass != 0, UseAnimation != 0, UseNumpadHotkey != 0, UseForeground != 0, UseSave,
                    UseSound != 0, SoundFile,
                    Browser,
                    MonitoringClipboard != 0);
        }

        /// <summary>
        /// StdCall matches the calling convention the native library uses for this callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate void NewSizeProc(int size);

        internal void NewSize(int size)
        {
            // An empty member name with InvokeMethod calls the COM object's default member, which
            // runs the script function with the new size.
            jsNewSize.GetType().InvokeMember("", BindingFlags.InvokeMethod, null, jsNewSize, new Object[] { size });
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        delegate void LocalizedProc(string Name, IntPtr Local);

        internal void Localized(string Name, IntPtr Local)
        {
            string Localized;
            try
            {
                // A failed call or a non-string result ends up in the catch, which writes an error
                // text in place of the localized string.
                Localized = (string)jsLocalized.GetType().InvokeMember("", BindingFlags.InvokeMethod, null, jsLocalized, new Object[] { Name });
            }
            catch (Exception Exc) { Localized = "Error: " + Name + ": " + Exc.Message; }
            // Copies at most 0xBFF characters into the native buffer, so a 5000-character string
            // copies 3071.
            if (Localized != null)
                Marshal.Copy(Localized.ToCharArray(), 0, Local, Math.Min(Localized.Length, 0xBFF));
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate void WriteSettingProc(string Var, string Val);

        internal void WriteSetting(string Var, string Val)
        {
            // Forwards the setting name and value to the script function in that order.
            jsWriteSetting.GetType().InvokeMember("", BindingFlags.InvokeMethod, null, jsWriteSetting, new Object[] { Var, Val });
        }
    }
}
