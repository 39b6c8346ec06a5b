/*
 * Runs a LiteTerminal against a device through Rig and checks what it shows and what it sends:
 * text and escape handling, the 128-row ring and widening for long lines. It also covers keys and
 * menu commands, clickable hot spots, clearing, font size limits, and port changes and failures.
 * Private state such as TerminalRow, RowsInBuffer and the hot spot table is read by field name.
 * Menu items are clicked by field name through Click.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using JalmeTix;
using Xunit;

namespace Tests
{
    public class LiteTerminalTests
    {
        static void Click(Rig rig, string menuItem)
        {
            Ui.Run(() => ((ToolStripItem)Ui.Field(rig.Terminal, menuItem)).PerformClick());
        }

        [Fact]
        public void ShowsWhatTheDeviceSends()
        {
            using (Rig rig = new Rig().Open())
            {
                // Byte 0x82 is expected to appear as é. The backspace lets X replace the d. A lone
                // carriage return goes back to column 0, so AB overwrites the start of 12345,
                // leaving AB345.
                rig.Send("Hello\x82\r\nabcd\bX\r\n12345\rAB\r\n");
                Ui.WaitFor(() => (int)Ui.Field(rig.Terminal, "TerminalRow") == 3, "three lines");
                Assert.Equal("Hello\u00e9", rig.Line(0));
                Assert.Equal("abcX", rig.Line(1));
                Assert.Equal("AB345", rig.Line(2));

                rig.Send("\x1b[1;1HZ");
                Ui.WaitFor(() => rig.Line(0) == "Zello\u00e9", "home");
                rig.Send("\x1b[2J");
                Ui.WaitFor(() => rig.Line(0) == "" && rig.Line(1) == "", "clear");

                for (int i = 0; i < 140; i++)
                    rig.Send("line " + i + "\r\n");
                Ui.WaitFor(() => (int)Ui.Field(rig.Terminal, "RowsInBuffer") == 128, "ring full");
                int row = (int)rig.Get("TerminalRow");
                Assert.Equal("line 139", rig.Line((row + 127) % 128));
                Assert.Equal("line 13", rig.Line((int)rig.Get("TerminalFirstRow")));
                // More rows are buffered than fit on screen, and the final Refresh paints that
                // scrolled state.
                Assert.True((int)rig.Get("RowsInBuffer") > (int)rig.Get("TerminalScreenRows"));
                Ui.Run(() => ((Control)Ui.Field(rig.Terminal, "dbpnlPlaceHolder")).Refresh());
            }
        }

        [Fact]
        public void ALineWiderThanTheTerminalWidensIt()
        {
            using (Rig rig = new Rig().Open())
            {
                Control panel = (Control)rig.Get("dbpnlPlaceHolder");
                // A 200-character line is expected to make the drawing panel wider than the
                // terminal's client area and turn on AutoScroll after painting, with the line kept
                // whole.
                rig.Send(new string('W', 200) + "\r\nafter\r\n");
                Ui.WaitFor(() => rig.Line(1) == "after", "the line after the wide one");
                Ui.Run(() => { panel.Refresh(); panel.Refresh(); });
                Assert.True(Ui.Run(() => panel.Width > rig.Terminal.ClientSize.Width && rig.Terminal.AutoScroll));
                Assert.Equal(new string('W', 200), rig.Line(0));
            }
        }

        [Fact]
        public void KeysAndMenuCommandsGoToTheDevice()
        {
            using (Rig rig = new Rig().Open())
            {
                // Typed a, Enter as \r, the Menu item's " menu\r" and the Esc item's ESC arrive in
                // that order, nine characters in all.
                Ui.Run(() => Ui.Call(rig.Terminal, "OnKeyPress", new KeyPressEventArgs('a')));
                Ui.Run(() =>
                {
                    // ProcessCmdKey gets a blank Message and must report Enter as handled.
                    object[] args = { new Message(), Keys.Enter };
                    Assert.True((bool)Ui.Call(rig.Terminal, "ProcessCmdKey", args));
                });
                Click(rig, "toolStripMenuItemTypeMenu");
                Click(rig, "toolStripMenuItemTypeEsc");
                Assert.Equal("a\r menu\r\x1b", rig.Receive(9));
            }
        }

        /// <summary>Repaints, then clicks the hot spot that sends the key, once the line is shown.</summary>
        static void ClickHotSpot(Rig rig, char key, string cursorLine)
        {
            // The wait retries until the cursor row shows the expected line and a repaint has put
            // a spot with that key in the table. It then moves, presses and releases the mouse at
            // the centre of the spot's bounds.
            Control panel = (Control)rig.Get("dbpnlPlaceHolder");
            Ui.WaitFor(() =>
            {
                if (rig.Line((int)Ui.Field(rig.Terminal, "TerminalRow")) != cursorLine)
                    return false;
                panel.Refresh();
                LiteTerminal.HotSpot[] spots = (LiteTerminal.HotSpot[])Ui.Field(rig.Terminal, "hotSpots");
                LiteTerminal.HotSpot spot = spots.Take((int)Ui.Field(rig.Terminal, "numHotSpots")).FirstOrDefault(s => s.key == key);
                if (spot.key != key)
                    return false;
                // Integer division gives the centre, for example bounds 10 and 25 give 17.
                int x = (spot.XLow + spot.XHigh) / 2, y = (spot.YLow + spot.YHigh) / 2;
                Ui.Call(panel, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
                Ui.Call(panel, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                Ui.Call(panel, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                return true;
            }, "hot spot " + key);
        }

        [Fact]
        public void MenuLinesAndPromptsBecomeHotSpots()
        {
            using (Rig rig = new Rig().Open())
            {
                // Digit-dash-word items and the "0 for previous menu" prompt become spots that
                // send their digit. The "x-no" item gets no spot.
                rig.Send("1-Load  2-Save  x-no\r\n0 for previous menu");
                ClickHotSpot(rig, '2', "0 for previous menu");
                Assert.Equal("2", rig.Receive(1));
                ClickHotSpot(rig, '0', "0 for previous menu");
                Assert.Equal("0", rig.Receive(1));
                Assert.DoesNotContain(((LiteTerminal.HotSpot[])rig.Get("hotSpots")).Take((int)rig.Get("numHotSpots")), s => s.key == 'x');

                // A press-any-key prompt offers 0, and a (Y/N) prompt offers both N and Y.
                rig.Send("\r\nPress any key to continue.");
                ClickHotSpot(rig, '0', "Press any key to continue.");
                Assert.Equal("0", rig.Receive(1));

                rig.Send("\r\nOverwrite (Y/N)?");
                ClickHotSpot(rig, 'N', "Overwrite (Y/N)?");
                ClickHotSpot(rig, 'Y', "Overwrite (Y/N)?");
                Assert.Equal("NY", rig.Receive(2));
            }
        }

        [Fact]
        public void EraseTextAndTextSizeLimits()
        {
            using (Rig rig = new Rig().Open())
            {
                rig.Send("one\r\ntwo");
                Ui.WaitFor(() => rig.Line(1) == "two", "text");
                // Clearing returns the cursor to row 0 and leaves the first line empty.
                Click(rig, "toolStripMenuItemClearText");
                Assert.Equal(0, (int)rig.Get("TerminalRow"));
                Assert.Equal("", rig.Line(0));

                ToolStripItem plus = (ToolStripItem)rig.Get("toolStripMenuItemTextSizePlus");
                ToolStripItem minus = (ToolStripItem)rig.Get("toolStripMenuItemTextSizeMinus");
                // From 35, two clicks on plus end at 36 with plus disabled. From 9, two clicks on
                // minus end at 8 with minus disabled and plus enabled again.
                Ui.Run(() => rig.Terminal.SetFontSize(35));
                Click(rig, "toolStripMenuItemTextSizePlus");
                Click(rig, "toolStripMenuItemTextSizePlus");
                Assert.Equal(36, (int)rig.Get("intTextFont"));
                Assert.False(Ui.Run(() => plus.Enabled));
                Ui.Run(() => rig.Terminal.SetFontSize(9));
                Click(rig, "toolStripMenuItemTextSizeMinus");
                Click(rig, "toolStripMenuItemTextSizeMinus");
                Assert.Equal(8, (int)rig.Get("intTextFont"));
                Assert.False(Ui.Run(() => minus.Enabled));
                Assert.True(Ui.Run(() => plus.Enabled));
            }
        }

        [Fact]
        public void PortCommandsAndAMissingPort()
        {
            using (Rig rig = new Rig())
            {
                // Opening a port that does not exist shows a message box, which Rig.Answer reads
                // and closes with OK. The open callback then reports an error.
                Ui.Post(() => rig.Terminal.Open("/tmp/jalmetix-no-such-port", 9600, 10, null, null, e => rig.OpenError = e));
                Assert.Equal("/tmp/jalmetix-no-such-port not available.", Rig.Answer("OK"));
                Ui.WaitFor(() => rig.OpenError == true, "open callback");

                bool? setError = null;
                // Switching to the working port reports no error through the callback.
                Ui.Run(() => rig.Terminal.SetCommPort(rig.Port, e => setError = e));
                Assert.False(setError);
                rig.Open();
                System.IO.Ports.SerialPort port = (System.IO.Ports.SerialPort)rig.Get("spCommPort");
                // Changing the baud rate is expected to reopen the same port at 19200.
                Ui.Run(() => rig.Terminal.SetBaudRate(19200));
                Ui.WaitFor(() => port.IsOpen && port.BaudRate == 19200, "reopened at 19200");

                string oldPort = rig.Port;
                // StartDevice gives the rig a new port name. Switching to it reopens the terminal
                // there, and text from the new device appears.
                rig.StartDevice();
                Ui.Run(() => rig.Terminal.SetCommPort(rig.Port, e => setError = e));
                Ui.WaitFor(() => port.IsOpen && port.PortName == rig.Port, "reopened on the new port");
                rig.Send("new port");
                Ui.WaitFor(() => rig.Line(0) == "new port", "text on the new port");

                bool closed = false;
                // Close calls back once the port is closed. ShutDownBusy then answers true on its
                // first call and false on the next.
                Ui.Run(() => rig.Terminal.Close(() => closed = true));
                Ui.WaitFor(() => closed && !port.IsOpen, "closed");
                Assert.True(Ui.Run(() => rig.Terminal.ShutDownBusy()));
                Assert.False(Ui.Run(() => rig.Terminal.ShutDownBusy()));
            }
        }
    }
}
