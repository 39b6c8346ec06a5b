/*
 * Runs xunit facts against the helper library: string encryption with hex conversion, release-key
 * parsing, a signed manifest file, keyed file hashes, ordering and text of manifest entries,
 * leading-number parsing, running a callback on a control's thread, and measuring text width. Most
 * facts need only temporary files. The manifest fact sets the static HexManifest.ManifestPath, and
 * the thread fact uses the shared message-loop thread from Ui.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MiscLib;
using Xunit;

namespace Tests
{
    public class MiscLibTests
    {
        /// <summary>
        /// Eight bytes passed as both byte-array arguments of every encryption call and used as the
        /// HMAC-SHA1 key in the manifest and hash facts.
        /// </summary>
        static readonly byte[] Key = { 1, 2, 3, 4, 5, 6, 7, 8 };

        [Fact]
        public void DesRoundTripAndHex()
        {
            byte[] cipher = EncryptString.EncryptStringToBytes("serial terminal", Key, Key);
            Assert.NotEqual("serial terminal", Encoding.ASCII.GetString(cipher));
            string hex = EncryptString.ByteArrayToHex(cipher);
            // Each byte becomes two hex digits, so a 16-byte cipher gives 32 characters.
            Assert.Equal(cipher.Length * 2, hex.Length);
            // HexToByteArray is expected to ignore surrounding spaces and accept uppercase digits.
            Assert.Equal(cipher, EncryptString.HexToByteArray(" " + hex.ToUpper() + " "));
            Assert.Equal("serial terminal", EncryptString.DecryptStringFromBytes(cipher, Key, Key));
            // The non-hex pair "zz" is expected to give a 0 byte rather than an error, and the odd
            // trailing digit "1" is dropped.
            Assert.Equal(new byte[] { 0x0a, 0, 0xff }, EncryptString.HexToByteArray("0azzff1"));
            // An empty plaintext is expected to throw, so callers must not pass "".
            Assert.Throws<ArgumentNullException>(() => EncryptString.EncryptStringToBytes("", Key, Key));
        }

        [Fact]
        public void GetKeynameRefusesWhatIsNotAReleaseKey()
        {
            // Each case below must give an empty name rather than throw: text that is not hex,
            // empty text, a plaintext with only two '|' fields, and a three-field plaintext ending
            // in "expired".
            Assert.Equal("", EncryptString.GetKeyname("not hex at all", Key));
            Assert.Equal("", EncryptString.GetKeyname("", Key));
            string twoFields = EncryptString.ByteArrayToHex(EncryptString.EncryptStringToBytes("a|valid", Key, Key));
            Assert.Equal("", EncryptString.GetKeyname(twoFields, Key));
            string notValid = EncryptString.ByteArrayToHex(EncryptString.EncryptStringToBytes("a|b|expired", Key, Key));
            Assert.Equal("", EncryptString.GetKeyname(notValid, Key));
            // A key other than the one used to encrypt must also give "" instead of an exception.
            Assert.Equal("", EncryptString.GetKeyname(notValid, new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 }));
        }

        /// <summary>
        /// Defaults for release, language and date let each comparison below change a single field.
        /// </summary>
        static ManifestHexFileInfo Info(string instType, string version, string release = "rel", string lang = "en", string date = "2020")
        {
            return new ManifestHexFileInfo { InstType = instType, Lang = lang, Version = version, Release = release, VersionDateTime = date };
        }

        [Fact]
        public void LoadManifestChecksSignatureAndSorts()
        {
            // A fresh name means no file exists yet, and LoadManifest is expected to return 1 for
            // that case.
            string path = Path.Combine(Path.GetTempPath(), "manifest-" + Guid.NewGuid() + ".bin");
            HexManifest.ManifestPath = path;
            Manifest manifest;
            Assert.Equal(1, HexManifest.LoadManifest(Key, out manifest));

            string xml = "<Manifest><files>" +
                "<ManifestHexFileInfo><InstType>10</InstType><Lang>en</Lang><Version>200</Version><Release>rel</Release><VersionDateTime>d</VersionDateTime><Filesize>3</Filesize></ManifestHexFileInfo>" +
                "<ManifestHexFileInfo><InstType>9</InstType><Lang>fr</Lang><Version>100</Version><Release>pre</Release><VersionDateTime>d</VersionDateTime><Filesize>4</Filesize></ManifestHexFileInfo>" +
                "</files></Manifest>";
            byte[] body = Encoding.UTF8.GetBytes(xml);
            // The file layout is the 20-byte HMAC-SHA1 of the XML body followed by the body
            // itself.
            byte[] signed = new byte[20 + body.Length];
            new HMACSHA1(Key).ComputeHash(body).CopyTo(signed, 0);
            body.CopyTo(signed, 20);
            try
            {
                File.WriteAllBytes(path, signed);
                // A return of 0 means the signature matched and the XML was read.
                Assert.Equal(0, HexManifest.LoadManifest(Key, out manifest));
                // The XML lists InstType 10 first, yet 9 comes back first: entries are sorted
                // numerically, and Filename gives InstType_Lang_Version.bin.
                Assert.Equal(new[] { "9_fr_100.bin", "10_en_200.bin" }, Array.ConvertAll(manifest.files, f => f.Filename()));
                // Filesize moves with its entry: 4 belonged to the InstType 9 entry.
                Assert.Equal(4, manifest.files[0].Filesize);

                // Offset 30 lies inside the body, past the 20 hash bytes, so one flipped bit makes
                // the stored hash wrong and LoadManifest return 2.
                signed[30] ^= 1;
                File.WriteAllBytes(path, signed);
                Assert.Equal(2, HexManifest.LoadManifest(Key, out manifest));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FileHashesMatchOnlyForSameContent()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "firmware");
                byte[] hash = HexManifest.GetFileHash(Key, path);
                // WriteAllText writes UTF-8 without a byte-order mark, so the file bytes equal the
                // ASCII bytes hashed here.
                Assert.Equal(new HMACSHA1(Key).ComputeHash(Encoding.ASCII.GetBytes("firmware")), hash);
                Assert.True(HexManifest.HashsMatch(hash, HexManifest.GetFileHash(Key, path)));
                File.WriteAllText(path, "firmwarE");
                Assert.False(HexManifest.HashsMatch(hash, HexManifest.GetFileHash(Key, path)));
                // A hash of a different length must compare unequal rather than throw.
                Assert.False(HexManifest.HashsMatch(hash, new byte[3]));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ManifestEntriesOrderAndText()
        {
            // InstType compares as a number when both are numbers, else as text.
            Assert.True(Info("9", "100").CompareTo(Info("10", "100")) < 0);
            // "1x" is not a number, so text order applies and '9' sorts after '1'.
            Assert.True(Info("9", "100").CompareTo(Info("1x", "100")) > 0);
            // Then version, release, language and date.
            Assert.True(Info("5", "100").CompareTo(Info("5", "2.00")) < 0);
            // Release compares as text, so "rel" sorts after "pre".
            Assert.True(Info("5", "100", "rel").CompareTo(Info("5", "100", "pre")) > 0);
            Assert.True(Info("5", "100", lang: "de").CompareTo(Info("5", "100", lang: "en")) < 0);
            Assert.True(Info("5", "100", date: "2021").CompareTo(Info("5", "100", date: "2020")) > 0);
            Assert.Equal(0, Info("5", "100").CompareTo(Info("5", "100")));

            Assert.Equal("5_en_100.bin", Info("5", "100").Filename());
            // The version "100" shows as "1.00" and the release "pre" shows as "Pre-released".
            Assert.Equal("5 en ver 1.00 Pre-released 2020", Info("5", "100", "pre").ToString());
            // A version that already has a dot is kept. "1234" stays unchanged, and a null version
            // gives "".
            Assert.Equal("1.23", Info("5", "1.23").VersionWithDot());
            Assert.Equal("1234", Info("5", "1234").VersionWithDot());
            Assert.Equal("", Info("5", null).VersionWithDot());
            // "rel" maps to "Released", and unknown values such as "beta" pass through unchanged.
            Assert.Equal("Released", ManifestHexFileInfo.ShowRelease("rel"));
            Assert.Equal("beta", ManifestHexFileInfo.ShowRelease("beta"));
        }

        [Fact]
        public void IntValReadsTheLeadingNumber()
        {
            // Digits are read up to the first non-digit. Text that starts with a non-digit, empty
            // text and null give 0.
            Assert.Equal(2048, Misc.intVal("2048] bytes"));
            Assert.Equal(12, Misc.intVal("12"));
            Assert.Equal(0, Misc.intVal("abc12"));
            Assert.Equal(0, Misc.intVal(""));
            Assert.Equal(0, Misc.intVal(null));
            // Eleven digits overflow an int, and 0 is expected instead of an exception.
            Assert.Equal(0, Misc.intVal("99999999999]"));
        }

        [Fact]
        public void ThreadSafeRunsTheCallbackOnTheControlsThread()
        {
            int controlThread = Ui.Run(() => Thread.CurrentThread.ManagedThreadId);
            // The control is created and given a handle on the UI thread, so that thread is the
            // one callbacks must reach.
            Control control = Ui.Run(() => { Control c = new Control(); c.CreateControl(); return c; });
            int ranOn = -1;
            var done = new ManualResetEventSlim();
            // The callback is built on the test thread, so it must be marshalled; the wait allows
            // up to 5 seconds.
            new ThreadSafe(control, () => { ranOn = Thread.CurrentThread.ManagedThreadId; done.Set(); });
            Assert.True(done.Wait(5000));
            Assert.Equal(controlThread, ranOn);

            // Built on the control's own thread, the callback must run inside the constructor, so
            // ran is already true on return.
            bool ranAtOnce = Ui.Run(() => { bool ran = false; new ThreadSafe(control, () => ran = true); return ran; });
            Assert.True(ranAtOnce);
        }

        [Fact]
        public void MeasureStringWidthCountsTrailingSpaces()
        {
            // The bitmap exists only to supply a Graphics to measure with.
            using (Bitmap bmp = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font("Arial", 12))
            {
                float plain = MiscForm.MeasureStringWidthWithoutBias(g, "ISO", font);
                float spaced = MiscForm.MeasureStringWidthWithoutBias(g, "ISO   ", font);
                // Three trailing spaces at 12 points must add more than 5 pixels; the message
                // shows both widths on failure.
                Assert.True(spaced > plain + 5, plain + " " + spaced);
            }
        }
    }
}
