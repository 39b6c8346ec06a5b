/*
 * Feeds files from a source folder to a LiteTerminal through a Rig and checks the received bytes
 * and the status popup and progress bar. It also covers cancelling mid-transfer, the overwrite
 * question and the settings callback for a missing folder. A SendFile result of 0 is taken as
 * success and any other value as failure. Each test gets its own upload and source folders with a
 * random eight-hex-digit suffix, so runs do not share files. Dispose removes both folders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FancyControls;
using JalmeTix;
using Xunit;

namespace Tests
{
    /// <summary>Files sent by gkermit from the device end into LiteTerminal's upload folder.</summary>
    public class KermitReceiveTests : IDisposable
    {
        /// <summary>
        /// The upload folder sits under the personal folder, so status text can show it as
        /// Documents. It is not created here: tests that need it create it, and Dispose deletes it
        /// only if it exists.
        /// </summary>
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "jalmetix-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        string source = Path.Combine(Path.GetTempPath(), "jalmetix-" + Guid.NewGuid().ToString("N").Substring(0, 8));

        public KermitReceiveTests()
        {
            Directory.CreateDirectory(source);
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.Delete(source, true);
        }

        byte[] Source(string name, int size)
        {
            byte[] data = new byte[size];
            // Random is seeded with the size, so a given size always yields the same bytes, while
            // the 500 and 700 byte files differ.
            new Random(size).NextBytes(data);
            File.WriteAllBytes(Path.Combine(source, name), data);
            return data;
        }

        static Kermit KermitOf(Rig rig)
        {
            return (Kermit)rig.Get("kermit");
        }

        [Fact]
        public void ReceivesAFileWithStatusAndProgress()
        {
            Directory.CreateDirectory(folder);
            byte[] data = Source("fw.bin", 3000);
            using (Rig rig = new Rig(folder).Open())
            {
                List<string> statuses = new List<string>();
                float progress = 0;
                bool shown = false;
                FancyProgressBar bar = (FancyProgressBar)rig.Get("fancyProgressBar1");
                Control popup = (Control)rig.Get("dbpnlKermitStatus");
                Ui.Run(() =>
                {
                    // Shown records whether the popup was visible at any status event. Progress
                    // keeps the highest bar value seen while the bar is visible.
                    KermitOf(rig).KermitTransfer += (s, e) => { statuses.Add(e.Status); shown |= popup.Visible; };
                    KermitOf(rig).KermitBytesTransfered += (s, e) => { if (bar.Visible) progress = Math.Max(progress, bar.Value); };
                });
                rig.Send("size [$B:3000] bytes\r\n");
                Assert.Equal(0, rig.SendFile(Path.Combine(source, "fw.bin")));
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "fw.bin")));
                Ui.WaitFor(() => !popup.Visible, "status closed");
                Assert.True(shown);
                // The bar must have reached exactly 1.0 while visible for the 3000-byte file.
                Assert.Equal(1.0f, progress);
                string name = Path.GetFileName(folder);
                string[] seen = Ui.Run(() => statuses.ToArray());
                // The expected status names the folder by its shell name, Documents, then the
                // random folder, with a backslash before the file name whatever the platform
                // separator is.
                Assert.Contains(seen, s => s.StartsWith("Uploading to:\r\nDocuments" + Path.DirectorySeparatorChar + name + "\\fw.bin"));
                Assert.Contains(seen, s => s.EndsWith("Transfer complete."));

                // A repaint of the closed status panel reopens the port; the terminal shows text again.
                System.IO.Ports.SerialPort port = (System.IO.Ports.SerialPort)rig.Get("spCommPort");
                Ui.Post(() =>
                {
                    using (Bitmap bmp = new Bitmap(1, 1))
                    using (Graphics g = Graphics.FromImage(bmp))
                        Ui.Call(popup, "OnPaint", new PaintEventArgs(g, Rectangle.Empty));
                });
                Ui.WaitFor(() => rig.Terminal.Showing && port.IsOpen, "terminal reopened");
                rig.Send("\x1b[2Jafter");
                Ui.WaitFor(() => rig.Line(0) == "after", "text after the transfer");
            }
        }

        [Fact]
        public void CancelAbortsAndDeletesThePartialFile()
        {
            Directory.CreateDirectory(folder);
            // 200000 bytes gives a transfer long enough to cancel after the first bytes arrive.
            Source("big.bin", 200000);
            using (Rig rig = new Rig(folder).Open())
            {
                long received = 0;
                Ui.Run(() => KermitOf(rig).KermitBytesTransfered += (s, e) => received = e.Bytes);
                // The action passed to SendFile waits for received bytes, checks that the partial
                // file exists, then clicks Cancel. Afterwards the exit code must be non-zero and
                // the file gone.
                int exitCode = rig.SendFile(Path.Combine(source, "big.bin"), () =>
                {
                    Ui.WaitFor(() => received > 0, "first bytes");
                    Assert.True(File.Exists(Path.Combine(folder, "big.bin")));
                    Ui.Run(() => ((Button)rig.Get("buttonCancel")).PerformClick());
                });
                Assert.NotEqual(0, exitCode);
                Assert.False(File.Exists(Path.Combine(folder, "big.bin")));
            }
        }

        [Fact]
        public void AnExistingFileAsksBeforeItIsOverwritten()
        {
            Directory.CreateDirectory(folder);
            byte[] first = Source("same.bin", 500);
            string target = Path.Combine(folder, "same.bin");
            using (Rig rig = new Rig(folder).Open())
            {
                // The first send creates the file without a question. The second, answered Cancel,
                // fails and keeps the 500-byte content. The third, answered Yes, replaces it with
                // the 700 bytes.
                Assert.Equal(0, rig.SendFile(Path.Combine(source, "same.bin")));
                byte[] second = Source("same.bin", 700);
                string question = null;
                Assert.NotEqual(0, rig.SendFile(Path.Combine(source, "same.bin"), () => question = Rig.Answer("Cancel")));
                Assert.StartsWith("same.bin already exists. Overwrite?", question);
                Assert.Equal(first, File.ReadAllBytes(target));
                Assert.Equal(0, rig.SendFile(Path.Combine(source, "same.bin"), () => Rig.Answer("Yes")));
                Assert.Equal(second, File.ReadAllBytes(target));
            }
        }

        [Fact]
        public void AMissingFolderCallsTheSettingsCallback()
        {
            // The upload folder is not created beforehand. The settings callback creates it and
            // returns OK, and the test expects exactly one call and the file received.
            byte[] data = Source("a.txt", 100);
            using (Rig rig = new Rig(folder).Open())
            {
                rig.Settings = () =>
                {
                    Directory.CreateDirectory(folder);
                    return DialogResult.OK;
                };
                Assert.Equal(0, rig.SendFile(Path.Combine(source, "a.txt")));
                Assert.Equal(1, rig.SettingsCalls);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "a.txt")));
            }
        }
    }
}
