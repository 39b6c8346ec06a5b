/*
 * Plays the serial device for one terminal control. socat links a pair of pseudo-terminals: the
 * terminal opens one end on the shared UI thread, and the test reads and writes the other end
 * through Device from its own thread. Each touch of the form or terminal goes through Ui.Run.
 * SendFile lends the device end to gkermit for a transfer. Dispose closes the terminal, waits for
 * its port to close, then stops socat.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using JalmeTix;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A window holding one LiteTerminal, joined as Program joins it, opened on one end of a
    /// socat pty pair; the test is the device on the other end.
    /// </summary>
    sealed class Rig : IDisposable
    {
        public string Port;
        string devicePath;
        Process socat;
        public SerialPort Device;
        public Form Form;
        public LiteTerminal Terminal;
        /// <summary>
        /// Null until Open's error callback reports; Open asserts false.
        /// </summary>
        public bool? OpenError;
        /// <summary>
        /// Counts how often the terminal asked for settings; Settings answers Cancel unless a test
        /// replaces it.
        /// </summary>
        public int SettingsCalls;
        public Func<DialogResult> Settings = () => DialogResult.Cancel;

        public Rig(string uploadFolder = null)
        {
            StartDevice();
            Ui.Run(() =>
            {
                Form = new Form();
                Form.Size = new Size(800, 500);
                Terminal = new LiteTerminal();
                Terminal.Dock = DockStyle.Fill;
                Form.Controls.Add(Terminal);
                Form.Show();
                Terminal.SetUploadFolder(uploadFolder);
            });
        }

        public void StartDevice()
        {
            // A second call first closes the old device and kills the old socat.
            if (socat != null)
                Stop();
            // Eight random hex characters keep the link names of rigs apart.
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            Port = "/tmp/jt-" + id + "-port";
            devicePath = "/tmp/jt-" + id + "-device";
            // Raw mode with echo off passes bytes unchanged, and neither end sees its own writes
            // echoed back.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + devicePath) { UseShellExecute = false });
            // Polls up to 100 times 50 ms, that is 5 seconds, for both links, then continues
            // either way.
            for (int i = 0; i < 100 && !(File.Exists(Port) && File.Exists(devicePath)); i++)
                Thread.Sleep(50);
            Device = new SerialPort(devicePath, 9600);
            Device.Encoding = Encoding.GetEncoding(28591);
            Device.Open();
        }

        public Rig Open()
        {
            // The baud rate 9600 matches the device end. The settings callback counts each call
            // before answering.
            Ui.Run(() => Terminal.Open(Port, 9600, 10, null, () => { SettingsCalls++; return Settings(); }, e => OpenError = e));
            Assert.False(OpenError);
            return this;
        }

        public void Send(string text)
        {
            Device.Write(text);
        }

        /// <summary>
        /// Polls every 20 ms until count characters arrive or 5 seconds pass, so it can return
        /// fewer; callers compare the result.
        /// </summary>
        public string Receive(int count)
        {
            string got = "";
            Stopwatch sw = Stopwatch.StartNew();
            while (got.Length < count && sw.ElapsedMilliseconds < 5000)
            {
                if (Device.BytesToRead > 0)
                    got += Device.ReadExisting();
                Thread.Sleep(20);
            }
            return got;
        }

        /// <summary>
        /// Reads a private field of the terminal on the UI thread.
        /// </summary>
        public object Get(string field)
        {
            return Ui.Run(() => Ui.Field(Terminal, field));
        }

        public string Line(int row)
        {
            return (string)Ui.Run(() => Ui.Call(Terminal, "TerminalLine", row));
        }

        /// <summary>Runs gkermit as the device's Kermit sender; returns its exit code.</summary>
        public int SendFile(string path, Action whileSending = null)
        {
            // The device end is closed while gkermit owns the pty, and reopened afterwards.
            Device.Close();
            // The shell joins both gkermit's input and output to the device end of the pair.
            Process gkermit = Process.Start(new ProcessStartInfo("sh", "-c \"gkermit -P -s '" + path + "' < " + devicePath + " > " + devicePath + " 2>/dev/null\"") { UseShellExecute = false });
            // whileSending runs on the test thread while the transfer is in progress.
            if (whileSending != null)
                whileSending();
            Assert.True(gkermit.WaitForExit(60000), "gkermit did not finish");
            Device.Open();
            return gkermit.ExitCode;
        }

        /// <summary>Presses the button of the message box once it shows; returns its message.</summary>
        public static string Answer(string button)
        {
            string text = null;
            Ui.WaitFor(() =>
            {
                // The message box is found by its form's type name, and its text is read from a
                // private field.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                // Once the box is gone, the wait ends only if it was seen and answered. Before it
                // appears, polling goes on.
                if (box == null)
                    return text != null;
                if (box.Visible)
                {
                    text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    // '&' mnemonic markers are removed before the button text is compared.
                    box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
                }
                return false;
            }, "message box answered");
            return text;
        }

        void Stop()
        {
            Device.Close();
            socat.Kill();
            socat.WaitForExit();
        }

        public void Dispose()
        {
            // The port is fetched before Close so the wait below can watch it shut.
            SerialPort port = (SerialPort)Get("spCommPort");
            Ui.Run(() => Terminal.Close(delegate { }));
            Ui.WaitFor(() => !port.IsOpen, "port closed");
            Ui.Run(() => Form.Dispose());
            // socat is stopped only after the form is disposed.
            Stop();
        }
    }
}
