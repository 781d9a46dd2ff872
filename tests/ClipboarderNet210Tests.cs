using System;
using System.Windows.Forms;
using Xunit;

namespace Clipboarder.Tests
{
    public class ClipboarderNet210Tests
    {
        [Fact]
        public void CancellingTheSoundFileDialogKeepsThePath()
        {
            Timer cancel = new Timer { Interval = 500 };
            cancel.Tick += (sender, e) => { if (Application.OpenForms.Count > 0) Application.OpenForms[0].Close(); };
            cancel.Start();
            Assert.Equal("/gadget/sound.wav", new ClipboarderNet210().GetSoundFile("/gadget/sound.wav", "Sound"));
            cancel.Stop();
        }
    }
}
