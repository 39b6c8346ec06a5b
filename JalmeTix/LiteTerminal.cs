/*
 * Implements a serial-port terminal control. Bytes from the port are offered first to a Kermit
 * file-transfer object; bytes it does not claim go into a ring buffer of text rows, which the
 * panel's Paint handler draws into an off-screen bitmap. Received data arrives on a port thread
 * and is marshalled to the UI thread, where escape codes, control characters and a
 * byte-to-character map are applied. The cursor line is then scanned for prompts that turn parts
 * of the text into clickable hot spots, each sending a key back to the port. Open must run first,
 * because it sets the font the bitmap metrics depend on, opens the port and subscribes to received
 * data. During a Kermit transfer, keyboard input is blocked and a status pop-up slides in, widens
 * and shows progress against totals announced in the received text, then shrinks away before the
 * port is closed and reopened.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO.Ports;
using System.Media;
using System.Diagnostics;
using System.Threading;
using MiscLib;
using System.Drawing.Drawing2D;

namespace JalmeTix
{
    public partial class LiteTerminal : UserControl
    {
        /// <summary>
        /// Upper and lower bounds for the terminal font size; the size menu items are disabled at
        /// these limits and the +/- handlers never step past them.
        /// </summary>
        const int MaxTextSize = 36;
        const int MinTextSize = 8;

        /// <summary>
        /// Both fonts are rebuilt by SetFontSize; the hover variant adds an underline and is used
        /// for the hot spot under the mouse.
        /// </summary>
        Font fontTerminal;
        Font fontTerminalHover;
        /// <summary>
        /// Current point size, passed to the host through updateTerminalFontSize whenever the user
        /// changes it.
        /// </summary>
        int intTextFont;

        /// <summary>
        /// Maximum number of lines
        /// </summary>
        private int MaxRows = 128;

        /// <summary>
        /// Maximum number of characters in a line
        /// </summary>
        private int MaxColumns = 256;

        /// <summary>
        /// The contents of the terminal
        /// </summary>
        char[] TerminalBuffer;

        /// <summary>
        /// The number of characters on each line
        /// </summary>
        int[] TerminalBufferCharsOnLine;

        /// <summary>
        /// The size of the inside of the terminal, including the border
        /// </summary>
        int currentMaxTextPixelWidth = 8;

        /// <summary>
        /// Border size in pixels
        /// </summary>
        int BorderSize = 2;

        /// <summary>
        /// Off-screen image the whole terminal is drawn into before being copied to the panel; it
        /// is disposed and set to null whenever size or font changes, and InitializeTerminalBuffer
        /// recreates it lazily.
        /// </summary>
        Bitmap bmpTerminalBuffer;

        /// <summary>
        /// Set by an ESC byte; the bytes that follow are collected into EscapeSequence until one in
        /// 'A'..'Z' ends the sequence.
        /// </summary>
        bool IsEscapeSequence = false;

        string EscapeSequence = "";

        /// <summary>
        /// Receives each incoming byte first and writes its outgoing packets through KermitOut.
        /// </summary>
        Kermit kermit;

        Font fontKermitUpload = new Font("Microsoft Sans Serif", 11, FontStyle.Regular);
        /// <summary>
        /// Ring-buffer state: TerminalFirstRow is the oldest kept row, TerminalRow and
        /// TerminalColumn are the cursor, RowsInBuffer counts rows from first to cursor inclusive
        /// (1 for an empty terminal), TerminalScreenRows is how many rows fit the panel, and
        /// ScreenRow is the panel row used when drawing the current line and cursor.
        /// </summary>
        int RowsInBuffer = 1;
        int TerminalScreenRows = 0;
        int TerminalRow = 0;
        int TerminalColumn = 0;
        int TerminalFirstRow = 0;
        int ScreenRow = 0;
        /// <summary>
        /// Paint clears this flag; SizeChanged only invalidates the panel while it is set.
        /// </summary>
        bool redraw = false;
        /// <summary>
        /// Line height and character advance in pixels, measured from fontTerminal by
        /// InitializeTerminalBuffer.
        /// </summary>
        int TerminalCharHeight = 0;
        float TerminalCharWidth = 0;

        long redoBmpCount = 0;

        /// <summary>
        /// ExtOldToNewMap translates each received byte value into the character stored in the
        /// buffer; ExtNewToOldMap is the reverse table, also built by InitExtMap.
        /// </summary>
        char[] ExtOldToNewMap;
        char[] ExtNewToOldMap;

        /// <summary>
        /// colorTerminal is overwritten in the constructor and is the end colour of the gradient
        /// drawn behind the text; colorTerminalLineBackground is given the same value.
        /// </summary>
        Color colorTerminal = Color.CornflowerBlue;
        Color colorTerminalLineBackground = Color.CornflowerBlue;

        /// <summary>
        /// Mirrors kermit.active as of the last KermitTransfer event; while true, SendKey and
        /// SendString drop keyboard input.
        /// </summary>
        bool kermitTransferActive = false;
        string kermitStatus = "";
        /// <summary>
        /// Totals announced in the received text by "[$B:" or "[$L:" markers, plus the running
        /// counts reported by Kermit; a marker of one kind zeroes the other total, and whichever
        /// total is non-zero decides how progress is computed.
        /// </summary>
        long kermitBytesToTransfer = 0;
        long kermitLinesToTransfer = 0;
        long kermitBytesTransfered = 0;
        long kermitLinesTransfered = 0;

        /// <summary>
        /// Prompts, in three languages, that switch the cursor line into menu mode;
        /// GetTriggerTextLoc tries them in this order.
        /// </summary>
        string[] textMenuTrigger = { 
                "0 for previous menu",
                "0 pour menu précédent",
                "0 für vorheriges Menü"
        };

        /// <summary>
        /// Prompts that switch the cursor line into press-any-key mode; for both trigger lists,
        /// clicking the matched text sends the key '0'.
        /// </summary>
        string[] textPressAnyKey = {
                "Press any key to continue.",
                "Appuyer une touche pour continuer.",
                "Weiter mit belieb. Taste"
        };

        /// <summary>
        /// One drawn segment of a line: its pixel box, the key it sends when clicked ('\0' marks
        /// plain text), and its length in characters.
        /// </summary>
        public struct HotSpot
        {
            public int XLow;
            public int XHigh;
            public int YLow;
            public int YHigh;
            public char key;
            /// <summary>
            /// While PrintRow splits a menu line, this first holds the column of the entry's key
            /// character and is later replaced by the character count.
            /// </summary>
            public int strLength;
        }

        /// <summary>
        /// Keyed hot spots, collected afresh during each full paint of the panel and used by the
        /// mouse handlers; an index is only meaningful until the next paint.
        /// </summary>
        int         numHotSpots = 0;
        HotSpot[]   hotSpots;

        /// <summary>
        /// Chosen from the cursor line after each batch of received data; decides how PrintRow
        /// splits the cursor row, and on menu screens the other rows, into segments.
        /// </summary>
        enum HotSpotMode 
        {
            None,
            Menu,
            PressAnyKey,
            YesNo
        };

        HotSpotMode hotSpotMode = HotSpotMode.None;
        /// <summary>
        /// Columns, within the cursor row, of the two answer characters of a "(x/y)?" style prompt.
        /// </summary>
        int         indexYes = 0;
        int         indexNo = 0;

        SerialPortHelper serialPortHelper;

        /// <summary>
        /// True only after a successful open; while false, received data is ignored, SetCommPort
        /// and SetBaudRate do not reopen the port, and Repaint does nothing.
        /// </summary>
        public bool Showing = false;
        /// <summary>
        /// Prevents DataReceived from being subscribed twice when TryOpen runs more than once.
        /// </summary>
        bool dataReceivedEventHandlerSet = false;

        /// <summary>
        /// Animation state of the Kermit status pop-up: the start time of the current phase and the
        /// start and end Top positions of the slide.
        /// </summary>
        DateTime kermitStatusMoveStartTime;
        int kermitStatusTopStart = 0;
        int kermitStatusTopEnd = 0;

        /// <summary>
        /// Copy of the hidden picBackground image, drawn as the pop-up's background.
        /// </summary>
        Bitmap bmpStatusBackground;

        /// <summary>
        /// Last mouse position over the panel; PrintRow uses it to draw the hovered hot spot
        /// underlined.
        /// </summary>
        int hotSpotX = -1;
        int hotSpotY = -1;
        /// <summary>
        /// hotSpotIndex is the hot spot under the mouse (-1 for none); hotSpotDownIndex is the one
        /// under it at mouse-down, so a click only counts when press and release hit the same spot.
        /// </summary>
        int hotSpotIndex = -1;
        int hotSpotDownIndex = -1;
        /// <summary>
        /// Line height of fontKermitUpload, remeasured on each status-panel paint.
        /// </summary>
        int KermitUploadCharHeight = 0;
        /// <summary>
        /// Phases of the pop-up: Start slides it down, Expand widens it, Close shrinks its height,
        /// and Reshow brings the control back after it was hidden.
        /// </summary>
        enum PopUpMode
        {
            Start,
            Expand,
            Close,
            Reshow
        }

        PopUpMode popUpMode = PopUpMode.Start;
        /// <summary>
        /// Animated pop-up geometry: target width, full height, width at the start of Expand, and
        /// the current clip size that the status Paint handler applies as a region.
        /// </summary>
        int popupTargetWidth = 50;
        int popupHeight = 200;

        int popupWidthStart = 50;
        float popupRate = 150;//time in ms for whole animation

        int popupCurrentWidth = 50;
        int popupCurrentTop = 50;
        int popupCurrentHeight = 50;

        /// <summary>
        /// Widening speed, in pixels per second, used by the Expand phase.
        /// </summary>
        int popupExpandRate = 10000;

        /// <summary>
        /// One-shot timer armed by the Cancel button; if the transfer has not ended when it fires,
        /// Kermit is closed directly.
        /// </summary>
        System.Timers.Timer tmrAbort;
        bool showStatus = false;
 
        /// <summary>
        /// Host callback invoked when the user changes the font size from the context menu.
        /// </summary>
        public delegate void Delegate_UpdateTerminalFontSize(int fontSize);
        Delegate_UpdateTerminalFontSize updateTerminalFontSize;

        /// <summary>
        /// Host callback for an invalid upload folder, reached by Kermit through
        /// ShowSettingsDialogFileUploadLocationInvalid.
        /// </summary>
        public delegate DialogResult Delegate_ShowSettingsDialogFileUploadLocationInvalid();
        Delegate_ShowSettingsDialogFileUploadLocationInvalid showSettingsDialogFileUploadLocationInvalid;

        /// <summary>
        /// Port settings kept by Open because TryOpen may run later, from the delegate passed to
        /// serialPortHelper.Close.
        /// </summary>
        string PortName;
        int    BaudRate;

        /// <summary>
        /// Invoked by TryOpen with true when the port could not be opened and false otherwise.
        /// </summary>
        public delegate void Delegate_LiteTerminalOpen_Callback(bool wasError);
        Delegate_LiteTerminalOpen_Callback openCallback;

        public LiteTerminal()
        {
            InitializeComponent();

            // Replaces the progress bar's designer font and text mode so it shows a percentage.
            fancyProgressBar1.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
            fancyProgressBar1.TextMode = FancyControls.FancyProgressBar.ProgressBarTextMode.Percent;

            // Opens, closes and writes go through this helper, which wraps the designer's port.
            serialPortHelper = new SerialPortHelper(spCommPort);

            colorTerminal = FancyControls.FancyUtils.ColorShift(Color.CornflowerBlue, 30);
            colorTerminalLineBackground = colorTerminal;

            // The buffer holds MaxRows rows of MaxColumns characters, 128 x 256 = 32768, with row
            // r starting at index r * MaxColumns; hotSpots has one slot per row.
            hotSpots = new HotSpot[MaxRows];
            TerminalBuffer = new char[MaxRows * MaxColumns];
            TerminalBufferCharsOnLine = new int[MaxRows];

            // Fixed line settings: 8 data bits, two stop bits, no flow control and 500 ms read and
            // write timeouts; port name and baud rate come later from Open or the setters.
            spCommPort.DataBits = 8;
            spCommPort.StopBits = StopBits.Two;
            spCommPort.Handshake = Handshake.None;
            spCommPort.ReadTimeout = 500;
            spCommPort.WriteTimeout = 500;

            // Kermit gets KermitOut to send its packets and the dialog callback; its two events
            // drive the status pop-up and the progress bar.
            kermit = new Kermit(KermitOut, ShowSettingsDialogFileUploadLocationInvalid);
            kermit.KermitTransfer += new KermitTransferEventHandler(KermitTransfer);
            kermit.KermitBytesTransfered += new KermitBytesTransferedEventHandler(KermitBytesTransfered);

            InitExtMap();//map the extended character set

            // picBackground is never made visible; its image is only copied here.
            bmpStatusBackground = new System.Drawing.Bitmap(picBackground.Image);

            // tmrAbort is a System.Timers.Timer, so Elapsed fires off the UI thread and
            // tmrAbort_Elapsed marshals back.
            tmrAbort = new System.Timers.Timer();
            tmrAbort.Elapsed +=tmrAbort_Elapsed;
        }

        /// <summary>
        /// Unsubscribes from received data and reports whether a subscription existed. Removing a
        /// freshly created delegate works because delegates compare equal by target and method.
        /// </summary>
        public bool ShutDownBusy()
        {
            if (dataReceivedEventHandlerSet)
            {
                spCommPort.DataReceived -= new SerialDataReceivedEventHandler(spCommPort_DataReceived);
                dataReceivedEventHandlerSet = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passed to Kermit; forwards to the host's callback and answers Cancel when Open has not
        /// supplied one.
        /// </summary>
        private DialogResult ShowSettingsDialogFileUploadLocationInvalid()
        {
            if (showSettingsDialogFileUploadLocationInvalid != null)
                return showSettingsDialogFileUploadLocationInvalid.Invoke();

            return DialogResult.Cancel;
        }

        /// <summary>
        /// White while the port is open and light grey while closed; used to clear the bitmap, to
        /// erase the cursor and for the border when unfocused.
        /// </summary>
        public Color TerminalBackColor()
        {

            return (spCommPort.IsOpen ? Color.FromArgb(255, 255, 255, 255) : Color.FromArgb(255, 192, 192, 192));
        }

        /// <summary>
        /// Rebuilds both fonts and disables the size menu items at the limits, e.g. size 36
        /// disables "Text size +". RedoBmp drops the bitmap so line metrics are remeasured from the
        /// new font on the next paint.
        /// </summary>
        public void SetFontSize(int fontSize)
        {
            intTextFont = fontSize;

            this.toolStripMenuItemTextSizePlus.Enabled = (fontSize < MaxTextSize);
            this.toolStripMenuItemTextSizeMinus.Enabled = (fontSize > MinTextSize);

            fontTerminal = new Font("Courier New", fontSize, FontStyle.Bold);
            fontTerminalHover = new Font("Courier New", fontSize, FontStyle.Bold | FontStyle.Underline);


            RedoBmp();

            dbpnlPlaceHolder.Invalidate();
        }

        /// <summary>
        /// Kermit's output path; bytes are dropped while the port is closed.
        /// </summary>
        private void KermitOut(Byte[] SendBuf, Byte numBytes)
        {
            if (spCommPort.IsOpen)
                serialPortHelper.Write(SendBuf, 0, numBytes);
        }


        public delegate void Delegate_SetCommPort_Callback(bool WasError);

        /// <summary>
        /// If the port is open, the rename is passed as a delegate to serialPortHelper.Close;
        /// otherwise it happens at once.
        /// </summary>
        public void SetCommPort(string PortName, Delegate_SetCommPort_Callback Callback)
        {

            if (spCommPort.IsOpen)
            {
                serialPortHelper.Close(delegate() {
                    SetCommPortHelper(PortName, Callback);
                });

            }
            else
            {
                SetCommPortHelper(PortName, Callback);
            }
        }

        /// <summary>
        /// Setting the name can throw, which counts as an error. The port is only reopened while
        /// Showing, so before a successful Open the new name is stored but not opened. Callback
        /// receives the outcome on both paths.
        /// </summary>
        private void SetCommPortHelper(string PortName, Delegate_SetCommPort_Callback Callback)
        {
            bool WasError = false;
            try
            {
                spCommPort.PortName = PortName;
                if (Showing)
                    WasError = SafeOpen();
            }
            catch
            {
                WasError = true;
            }
            Callback(WasError);
        }

        /// <summary>
        /// Same pattern as SetCommPort but with no callback; an open failure only surfaces through
        /// SafeOpen's message box.
        /// </summary>
        public void SetBaudRate(int BaudRate)
        {
            if (spCommPort.IsOpen)
            {
                serialPortHelper.Close(delegate()
                {
                    spCommPort.BaudRate = BaudRate;
                    if(Showing)
                        SafeOpen();
                });
            }
            else
            {
                spCommPort.BaudRate = BaudRate;
                if (Showing)
                    SafeOpen();
            }
        }

        /// <summary>
        /// Entry point the host must call before the terminal shows anything: it stores the
        /// callbacks, sets the font that InitializeTerminalBuffer requires, then opens the port
        /// with the given settings, closing an open port first.
        /// </summary>
        public void Open(string PortName, int BaudRate, int TextSize, 
            Delegate_UpdateTerminalFontSize callbackUpdateTerminalFontSize, 
            Delegate_ShowSettingsDialogFileUploadLocationInvalid callbackShowSettingsDialogFileUploadLocationInvalid, 
            Delegate_LiteTerminalOpen_Callback callback)
        {

            this.openCallback = callback;
            dbpnlPlaceHolder.Invalidate();
            updateTerminalFontSize = callbackUpdateTerminalFontSize;
            showSettingsDialogFileUploadLocationInvalid = callbackShowSettingsDialogFileUploadLocationInvalid;

            intTextFont = TextSize;
            SetFontSize(intTextFont);

            this.PortName = PortName;
            this.BaudRate = BaudRate;
            if (spCommPort.IsOpen)
            {
                serialPortHelper.Close(delegate() { TryOpen();});
            }
            else
            {
                TryOpen();
            }
        }

        /// <summary>
        /// Applies the stored settings and opens the port; either step failing sets WasError. Only
        /// a successful open subscribes to received data and sets Showing, while openCallback runs
        /// in both cases.
        /// </summary>
        private void TryOpen()
        { 
            bool WasError = false;
            try
            {
                spCommPort.PortName = PortName;
                spCommPort.BaudRate = BaudRate;
                WasError = SafeOpen();
            }
            catch
            {
                WasError = true;
            }

            if (!WasError)
            {
                if (!dataReceivedEventHandlerSet)
                {
                    spCommPort.DataReceived += new SerialDataReceivedEventHandler(spCommPort_DataReceived);
                    dataReceivedEventHandlerSet = true;
                }
            }
            Showing = !WasError;

            openCallback(WasError);
        }
        
        /// <summary>
        /// Returns true on failure, the reverse of the usual success flag; a failure also shows a
        /// message box naming the port. Both paths invalidate the panel so the text is redrawn in
        /// the colour of the new port state.
        /// </summary>
        public bool SafeOpen() // true on error
        {
            try
            {
                dbpnlPlaceHolder.Invalidate();
                serialPortHelper.Open();
                return false;
            }
            catch 
            {
                MessageBox.Show(spCommPort.PortName + " not available.", Application.ProductName);
                dbpnlPlaceHolder.Invalidate();
                return true;
            }
        }
        
        public delegate void Delegate_Close_Callback();

        /// <summary>
        /// Showing is cleared first so received data is ignored while the close proceeds; the
        /// cleanup is handed to serialPortHelper.Close as a delegate.
        /// </summary>
        public void Close(Delegate_Close_Callback Callback)
        {
            Showing = false;
            if (spCommPort.IsOpen)
                serialPortHelper.Close(delegate () {CloseCleanup(Callback); });
        }

        private delegate void CloseCleanupCallback(Delegate_Close_Callback Callback);

        /// <summary>
        /// May be called off the UI thread, so it re-invokes itself through Invoke; an exception
        /// from Invoke is only printed to the debug output and the callback then does not run. On
        /// the UI thread it hides the pop-up, closes Kermit, clears the transfer flag and calls the
        /// callback.
        /// </summary>
        private void CloseCleanup(Delegate_Close_Callback Callback)
        {
            if (this.InvokeRequired)
            {
                CloseCleanupCallback d = new CloseCleanupCallback(CloseCleanup);
                try
                {
                    this.Invoke(d, new object[] { Callback });
                    Debug.Print("CloseCleanup Invoked OK");
                }
                catch
                {
                    Debug.Print("CloseCleanup Invoked NOT OK");
                }
            }
            else
            {
                dbpnlKermitStatus.Visible = false;
                showStatus = false;

                kermit.Close();
                kermitTransferActive = false;
                Callback();
            }
        }

        /// <summary>
        /// Forwarded to Kermit unchanged.
        /// </summary>
        public void SetUploadFolder(string folder)
        {
            kermit.SetUploadFolder(folder);
        }

        /// <summary>
        /// Resets the ring to one empty row by zeroing each row's character count; the characters
        /// stay in TerminalBuffer but are no longer shown. The panel shrinks back to the control's
        /// width, and the announced transfer totals are zeroed so progress falls back to hidden.
        /// </summary>
        public void Clear()
        {
            TerminalRow = 0;
            for (; TerminalRow < MaxRows; TerminalRow++)
            {
                TerminalBufferCharsOnLine[TerminalRow] = 0;
            }

            TerminalRow = 0;
            TerminalColumn = 0;
            TerminalFirstRow = 0;
            RowsInBuffer = 1;
            hotSpotMode = HotSpotMode.None;
            redraw = true;
            currentMaxTextPixelWidth = 8;

            dbpnlPlaceHolder.Width = Math.Max(currentMaxTextPixelWidth, this.ClientSize.Width);
            dbpnlPlaceHolder.Invalidate();

            kermitBytesToTransfer = 0;
            kermitLinesToTransfer = 0;

        }

        /// <summary>
        /// Draws ring row r at panel row ScreenRow. A row with hot spots is drawn as consecutive
        /// segments, each positioned by measuring the line from its start so spacing matches a
        /// single DrawString; keyed segments are appended to hotSpots.
        /// </summary>
        private void PrintRow(Graphics g, int r)
        {
            int x = BorderSize;
            int y = ScreenRow * TerminalCharHeight + BorderSize;

            string s = TerminalLine(r);
            // MeasureString leaves trailing spaces out of the width, so a "." is appended to count
            // them; dotWidth is subtracted from segment measurements below for the same reason.
            int textWidth = (int)g.MeasureString(s + ".", fontTerminal).Width;
            float dotWidth = g.MeasureString(".", fontTerminal).Width;
            // currentMaxTextPixelWidth only grows here; when the panel must widen, the bitmap is
            // dropped and the Paint loop stops on the null bitmap.
            if (currentMaxTextPixelWidth < textWidth)
            {
                currentMaxTextPixelWidth = textWidth;
                if (dbpnlPlaceHolder.Width < currentMaxTextPixelWidth)
                {
                    dbpnlPlaceHolder.Width = currentMaxTextPixelWidth;
                    RedoBmp();
                    return;//next cycle will complete things
                }
            }

            // Drawing starts 2 pixels left of x; the segment path below uses the same offset so
            // both paths line up.
            Point p = new Point(x - 2, y);
            Brush selectedBrush = new SolidBrush(Color.FromArgb(255, 0, 0x33, 0x99));
            Brush hoverBrush = new SolidBrush(Color.FromArgb(255, 0xCC, 0x66, 0));
            Brush normalBrush = (spCommPort.IsOpen ? System.Drawing.Brushes.Black : System.Drawing.Brushes.Gray);

            // Scratch segment list for this line, with MaxRows slots; each menu entry uses two.
            HotSpot[] lineHotSpots = new HotSpot[MaxRows];
            int numLineHotspots = 0;
            bool lineHasHotSpots = false;

            if (spCommPort.IsOpen)
            {
                // Yes/No prompts split into five segments. Example: "Save (Y/N)?" with indexYes 6
                // and indexNo 8 gives lengths 6, 1, 1, 1 and 2, i.e. "Save (", "Y", "/", "N",
                // ")?", with only the two answer letters keyed.
                if (hotSpotMode == HotSpotMode.YesNo)
                {
                    if (r == TerminalRow)
                    {
                        lineHasHotSpots = true;
                        lineHotSpots[0].key = '\0';
                        lineHotSpots[0].strLength = indexYes;
                        lineHotSpots[1].key = TerminalBuffer[r * MaxColumns + indexYes];
                        lineHotSpots[1].strLength = 1;
                        lineHotSpots[2].key = '\0';
                        lineHotSpots[2].strLength = indexNo - indexYes - 1;
                        lineHotSpots[3].key = TerminalBuffer[r * MaxColumns + indexNo];
                        lineHotSpots[3].strLength = 1;
                        lineHotSpots[4].key = '\0';
                        lineHotSpots[4].strLength = s.Length - indexNo - 1;
                        numLineHotspots = 5;
                    }
                }

                // Trigger-text modes only apply to the cursor row, where the prompt was detected.
                if (hotSpotMode == HotSpotMode.PressAnyKey)
                {
                    if (r == TerminalRow)
                    {
                        lineHasHotSpots = SetHotSpotFromTriggerText(s, ref lineHotSpots, ref numLineHotspots, textPressAnyKey);
                    }
                }

                if (hotSpotMode == HotSpotMode.Menu)
                {
                    if (r == TerminalRow)
                    {
                        lineHasHotSpots = SetHotSpotFromTriggerText(s, ref lineHotSpots, ref numLineHotspots, textMenuTrigger);
                    }
                    else
                    {
                        // On the other rows of a menu screen, an entry is a digit or capital
                        // letter followed by '-', at the start of the line or after a space; each
                        // hit adds a keyed segment and a plain spacer, the keyed one holding the
                        // entry's start column for now.
                        char[] line = s.ToCharArray();
                        int i = 0;
                        int j = 0;
                        while (j + 1 < s.Length)
                        {
                            // The search starts at j + 1, so a dash at column 0 is never taken as
                            // an entry.
                            j = s.IndexOf('-', j + 1);
                            if (j == -1)
                                break;

                            // The j == 1 test is evaluated first, so line[j - 2] is never read
                            // before the start of the line.
                            if ((j == 1 || line[j - 2] == ' ') && IsMenuCharacter(line[j - 1]))
                            {
                                lineHasHotSpots = true;
                                lineHotSpots[i].key = line[j - 1];
                                lineHotSpots[i++].strLength = j - 1;

                                lineHotSpots[i++].key = '\0';

                                numLineHotspots += 2;
                            }
                        }
                        // Walks the pairs from the last entry back, turning start columns into
                        // lengths. Example "1-Open  2-Save": starts 0 and 8; the last entry covers
                        // "2-Save", length 6 with spacer 0; the first covers "1-Open  ", trimmed
                        // to 6 with spacer 2.
                        int jPrevious = s.Length;

                        while (i > 0)
                        {
                            i -= 2;

                            j = lineHotSpots[i].strLength;//j points to dash char;
                            int length = s.Substring(j, jPrevious - j).TrimEnd().Length;//length of text that should be black

                            lineHotSpots[i].strLength = length;//must be converted to char count
                            lineHotSpots[i + 1].strLength = jPrevious - j - length;//space until next field
                            jPrevious = j;
                        }
                    }
                }
            }


            if (lineHasHotSpots)
            {
                int StartString = 0;
                int EndString = 0;


                float prevWordWidth = 0;
                float wordWidth = 0;

                // Segments are laid end to end: EndString is the running character count, and each
                // box runs from the width of the text before the segment to the width including
                // it. Zero-length segments are not drawn but still advance StartString.
                int i = 0;
                for(;i<numLineHotspots;i++)
                {
                    EndString += lineHotSpots[i].strLength;
                    if (lineHotSpots[i].strLength > 0)
                    {
                        wordWidth = g.MeasureString(s.Substring(0, EndString) + ".", fontTerminal).Width - dotWidth;
                        lineHotSpots[i].XLow = x + (int)prevWordWidth;
                        lineHotSpots[i].XHigh = x + (int)wordWidth;
                        lineHotSpots[i].YLow = y;
                        // The box ends 2 pixels short of the next line so boxes on adjacent rows
                        // do not touch.
                        lineHotSpots[i].YHigh = y + TerminalCharHeight - 2;

                        bool inHotSpot = false;

                        //pack active hotspots
                        if (lineHotSpots[i].key != 0)
                        {
                            hotSpots[numHotSpots++] = lineHotSpots[i];

                            // Hover is tested against the last mouse position, so the segment
                            // under the mouse is drawn underlined in the hover colour.
                            inHotSpot = IsInHotSpot(numHotSpots - 1, hotSpotX, hotSpotY);
                        }


                        g.DrawString(s.Substring(StartString, lineHotSpots[i].strLength), (inHotSpot ? fontTerminalHover : fontTerminal), (lineHotSpots[i].key == '\0' ? normalBrush : (inHotSpot ? hoverBrush : selectedBrush)), new PointF(x - 2 + prevWordWidth, y));

                        prevWordWidth = wordWidth;
                    }
                    StartString = EndString;
                }
            }
            else
            {
                g.DrawString(s, fontTerminal, normalBrush, p);
            }
            // normalBrush is a shared system brush and is not disposed here.
            selectedBrush.Dispose();
            hoverBrush.Dispose();
        }

        /// <summary>
        /// Splits s into the text before the prompt, the prompt itself keyed to '0', and the rest.
        /// Example: "Press any key to continue." at column 0 gives lengths 0, 26 and s.Length - 26.
        /// With no prompt found it returns false and leaves the list untouched.
        /// </summary>
        private bool SetHotSpotFromTriggerText(string s, ref HotSpot[] lineHotSpot, ref int numLineHotspots,string[] triggerText)
        {
            int i;
            int length = 0;
            i = GetTriggerTextLoc(s, triggerText, ref length);
            if (i != -1)
            {
                lineHotSpot[0].key = '\0';
                lineHotSpot[0].strLength = i;
                lineHotSpot[1].key = '0';
                lineHotSpot[1].strLength = length;
                lineHotSpot[2].key = '\0';
                lineHotSpot[2].strLength = s.Length - (i + length);
                numLineHotspots = 3;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries each language variant in order and returns the first match's index, with length
        /// set to that variant's length; with no match it returns -1 and sets length to 0.
        /// </summary>
        private int GetTriggerTextLoc(string s, string[] triggerText, ref int length)
        {
            int i;
            for (int j = 0; j < triggerText.Length; j++)
            {
                i = s.IndexOf(triggerText[j]);
                if (i != -1)
                {
                    length = triggerText[j].Length;
                    return i;
                }
            }

            length = 0;
            return -1;
        }

        /// <summary>
        /// Only '0'..'9' and 'A'..'Z' can start a menu entry; lower-case letters cannot.
        /// </summary>
        private bool IsMenuCharacter(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z');
        }

        /// <summary>
        /// Does nothing while Showing is false.
        /// </summary>
        public void Repaint()
        {
            if (Showing)
            {
                dbpnlPlaceHolder.Invalidate();
                Invalidate();
            }
        }

        /// <summary>
        /// Focus changes repaint because the border is black only while the control has focus.
        /// </summary>
        private void LiteTerminal_Enter(object sender, EventArgs e)
        {
            Debug.Print("enter");
            Repaint();
        }

        private void LiteTerminal_Leave(object sender, EventArgs e)
        {
            Debug.Print("leave");
            Repaint();
        }

        private delegate void Delegate_DataReceived(object sender, SerialDataReceivedEventArgs e);

        /// <summary>
        /// SerialPort raises DataReceived on a secondary thread, so the handler re-invokes itself
        /// synchronously on the UI thread before touching the buffer or controls. Data is only read
        /// while the port is open and Showing.
        /// </summary>
        private void spCommPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                Delegate_DataReceived d = new Delegate_DataReceived(spCommPort_DataReceived);
                this.Invoke(d, new object[] { sender, e });
            }
            else
            {
                if (spCommPort.IsOpen)
                {
                    if (Showing)
                        spCommPortOnComm(spCommPort);
                }
            }
        }

        /// <summary>
        /// Drains the bytes available now. Each byte is offered to Kermit first; when Input returns
        /// false it is terminal text and is handled as part of an escape sequence, a control
        /// character or a printable character.
        /// </summary>
        private void spCommPortOnComm(SerialPort sp)
        {

            // Makes sure line metrics exist before DrawCursor and the row logic use them.
            InitializeTerminalBuffer();
            byte CharInByte;
            char CharIn;
            Graphics g = null;
            while (sp.BytesToRead > 0)
            {
                CharInByte = (byte)sp.ReadByte();
                CharIn = (char)CharInByte;

                if (!kermit.Input(CharInByte))
                {//not kermit data
                    if (IsEscapeSequence)
                    {
                        EscapeSequence += CharIn.ToString();
                        // Example: ESC followed by "[2J" collects '[', '2' and 'J'; 'J' (74) ends
                        // the sequence, which clears the terminal. Completed sequences other than
                        // the two below have no effect.
                        if ((CharInByte >= 65) && (CharInByte <= 90))//check EOS
                        {//ex.: [##;##H or [2J or [C
                            switch (EscapeSequence)
                            {

                                case "[2J":
                                    {
                                        this.Clear();
                                        if (g != null)
                                            g.Clear(colorTerminal);
                                        break;
                                    }

                                // Cursor home moves only the buffer position; ScreenRow is left
                                // unchanged here.
                                case "[1;1H":
                                    {
                                        this.TerminalRow = 0;
                                        this.TerminalColumn = 0;
                                        break;
                                    }
                            }
                            IsEscapeSequence = false;
                        }
                    }
                    else
                    {

                        switch (CharInByte)
                        {
                            case 27://ESC
                                {
                                    IsEscapeSequence = true;
                                    EscapeSequence = "";
                                    break;
                                }
                            case 7://BELL
                                {
                                    SystemSounds.Beep.Play();
                                    break;
                                }
                            // Backspace only moves the cursor back, stopping at column 0; the
                            // character stays in the buffer.
                            case 8://BS
                                {
                                    DrawCursor(false);
                                    if (TerminalColumn > 0)
                                    {
                                        TerminalColumn--;
                                    }
                                    DrawCursor(true);
                                    break;
                                }
                            // Newline: the finished line is checked for transfer-size markers,
                            // then the cursor row advances in the ring.
                            case (int)'\n':
                                {
                                    DrawCursor(false);//must be inside loop, for some reason
                                    //detect debug markers
                                    string s = TerminalLine(TerminalRow);

                                    // A line such as "... [$B:2048" sets the expected byte total
                                    // from the text after the marker; the split yields two parts
                                    // only when the marker occurs once.
                                    if (s.Contains("[$B:"))
                                    {
                                        string[] ss = s.Split(new string[] { "[$B:" }, StringSplitOptions.None);
                                        if (ss.Length == 2)
                                        {
                                            kermitBytesToTransfer = MiscLib.Misc.intVal(ss[1]);
                                            kermitLinesToTransfer = 0;
                                        }
                                    }

                                    if (s.Contains("[$L:"))
                                    {
                                        string[] ss = s.Split(new string[] { "[$L:" }, StringSplitOptions.None);
                                        if (ss.Length == 2)
                                        {
                                            kermitLinesToTransfer = MiscLib.Misc.intVal(ss[1]);
                                            kermitBytesToTransfer = 0;
                                        }
                                    }
                            
                                    // ScreenRow moves with the cursor so the cursor is drawn on
                                    // the new line before the next full paint.
                                    TerminalRow++;
                                    ScreenRow++;
                                    if (TerminalRow >= MaxRows)
                                    {
                                        TerminalRow = 0;
                                    }
                                    // When the cursor wraps onto the oldest row, that row is
                                    // dropped by advancing TerminalFirstRow, so at most MaxRows
                                    // rows are kept.
                                    if (TerminalFirstRow == TerminalRow)
                                    {
                                        redraw = true;
                                        TerminalFirstRow++;
                                        if (TerminalFirstRow >= MaxRows)
                                        {
                                            TerminalFirstRow = 0;
                                        }
                                    }
                               

                                    // The new row starts empty even if it held an older line.
                                    TerminalBufferCharsOnLine[TerminalRow] = 0;

                                    // Counts rows from first to cursor inclusive, modulo MaxRows.
                                    // Example with MaxRows 128: TerminalFirstRow 5 and TerminalRow
                                    // 2 give -3, then 125, then 126.
                                    RowsInBuffer = (TerminalRow - TerminalFirstRow);
                                    if (RowsInBuffer < 0)
                                        RowsInBuffer += MaxRows;
                                    RowsInBuffer++;

                                    if (RowsInBuffer > TerminalScreenRows)
                                        redraw = true;

                                    DrawCursor(true);
                                    break;
                                }
                            // Carriage return only moves to column 0; the row changes only on a
                            // newline.
                            case (int)'\r':
                                {
                                    DrawCursor(false);
                                    TerminalColumn = 0;
                                    DrawCursor(true);
                                    break;
                                }
                            // Printable bytes are stored as their mapped character. Past
                            // MaxColumns the characters are dropped and the column stays at
                            // MaxColumns.
                            default:
                                {
                                    //translate extended characters
                                    if (TerminalColumn < MaxColumns)
                                        TerminalBuffer[TerminalRow * MaxColumns + TerminalColumn] = 
                                            (ExtOldToNewMap[CharInByte] == 0? CharIn : ExtOldToNewMap[CharInByte]);
                                    if (TerminalColumn < MaxColumns)
                                    {
                                        TerminalColumn++;
                                        // The line length only grows, so text overwritten after a
                                        // carriage return keeps the longer original length.
                                        TerminalBufferCharsOnLine[TerminalRow] = 
                                            Math.Max(TerminalBufferCharsOnLine[TerminalRow], TerminalColumn);
                                    }
                                    if (g != null)
                                    {
                                        PrintRow(g, TerminalRow);
                                        DrawCursor(true);
                                    }

                                    break;
                                }

                        }
                    }//undecoded
                }//not kermit data
            }
            if (g != null)
                g.Dispose();

            //check for special values in current line
            string cursorLine = TerminalLine(TerminalRow);
            // After the batch, the cursor line decides the hot-spot mode: a press-any-key prompt
            // wins over a menu prompt, and a Yes/No prompt is looked for only when neither is
            // present.
            HotSpotMode changedHotSpotMode = HotSpotMode.None;

            int length = 0;
            
            if(GetTriggerTextLoc(cursorLine,textPressAnyKey,ref length) != -1)
            {
                changedHotSpotMode = HotSpotMode.PressAnyKey;
            }
            else if (GetTriggerTextLoc(cursorLine, textMenuTrigger, ref length) != -1)
            {
                changedHotSpotMode = HotSpotMode.Menu;
            }
            else
            {
                //check for trigger Yes/No
                int i = TerminalRow * MaxColumns + TerminalColumn;
                // i is the flat buffer index of the cursor, and this test keeps i - 6 inside the
                // buffer. A prompt ending right before the cursor is detected by '(' six places
                // back, ')' two back and '?' one back; e.g. "Save (Y/N)?" with the cursor at
                // column 11 gives indexYes 6 and indexNo 8.
                if (i > 6)
                {
                    if (TerminalBuffer[i - 1] == '?')
                    {
                        if (TerminalBuffer[i - 2] == ')')
                        {
                            if (TerminalBuffer[i - 6] == '(')
                            {
                                changedHotSpotMode = HotSpotMode.YesNo;
                                indexYes = i - 5 - TerminalRow * MaxColumns;
                                indexNo = i - 3 - TerminalRow * MaxColumns;
                            }
                        }
                    }
                }
            }
            // A changed mode needs a repaint because segments are only computed while drawing.
            if (hotSpotMode != changedHotSpotMode)
            {
                hotSpotMode = changedHotSpotMode;
                redraw = true;
            }

            dbpnlPlaceHolder.Invalidate();
        }

        /// <summary>
        /// Returns only the used characters of the row, as counted in TerminalBufferCharsOnLine.
        /// </summary>
        private string TerminalLine(int r)
        {
            return new string(TerminalBuffer, r * MaxColumns, TerminalBufferCharsOnLine[r]);
        }

        /// <summary>
        /// Recreates the bitmap only when it is missing, the panel has a size and a font is set;
        /// until then the Paint handler draws nothing.
        /// </summary>
        private void InitializeTerminalBuffer()
        {
            if ((bmpTerminalBuffer == null) && (dbpnlPlaceHolder.ClientSize.Width != 0) && (dbpnlPlaceHolder.ClientSize.Height != 0) && (fontTerminal != null))
            {
                bmpTerminalBuffer = new Bitmap(dbpnlPlaceHolder.ClientSize.Width, dbpnlPlaceHolder.ClientSize.Height);
                Graphics g = Graphics.FromImage(bmpTerminalBuffer);

                // Measuring two lines and subtracting one cancels the padding MeasureString adds
                // and leaves the line spacing; the character width is taken the same way from "AA"
                // and "A".
                TerminalCharHeight = (int)(g.MeasureString("A\r\nA", fontTerminal).Height - g.MeasureString("A", fontTerminal).Height);
                TerminalCharWidth = g.MeasureString("AA", fontTerminal).Width - g.MeasureString("A", fontTerminal).Width;

                // Whole rows that fit inside the border. Example: panel height 261 and line height
                // 18 give (261 - 4) / 18 = 14 rows.
                TerminalScreenRows = (dbpnlPlaceHolder.ClientSize.Height - (2 * BorderSize)) / TerminalCharHeight;
                g.Clear(TerminalBackColor());
                g.Dispose();


            }
        }


        /// <summary>
        /// The panel follows the control's width unless the longest line is wider, in which case
        /// the wider panel is kept and AutoScroll exposes it. Its height fills the control below
        /// its top and is at least 1 pixel.
        /// </summary>
        private void LiteTerminal_SizeChanged(object sender, EventArgs e)
        {
            if ((currentMaxTextPixelWidth < this.ClientSize.Width) && (dbpnlPlaceHolder.Width != this.ClientSize.Width))
            {
                dbpnlPlaceHolder.Width = this.ClientSize.Width;
                RedoBmp();
            }

            int n = Math.Max(1, this.ClientSize.Height - dbpnlPlaceHolder.Top);

            if (dbpnlPlaceHolder.Height != n)
            {
                dbpnlPlaceHolder.Height = n;
                RedoBmp();
            }
            SetAutoScroll();
            if (redraw)
                dbpnlPlaceHolder.Invalidate();
        }

        /// <summary>
        /// Drops the bitmap so the next paint recreates it at the panel's size and remeasures the
        /// font.
        /// </summary>
        private void RedoBmp()
        {
            SetAutoScroll();
            redoBmpCount++;
            if (bmpTerminalBuffer != null)
            {
                bmpTerminalBuffer.Dispose();
                bmpTerminalBuffer = null;
            }
            redraw = true;
        }

        /// <summary>
        /// Scrolling is needed only when the panel is wider than the control.
        /// </summary>
        private void SetAutoScroll()
        {
            this.AutoScroll = dbpnlPlaceHolder.Width > this.ClientSize.Width; 
        }

        private void LiteTerminal_ControlRemoved(object sender, ControlEventArgs e)
        {

        }

        /// <summary>
        /// Redraws the whole terminal into the bitmap and then copies it to the panel; the visible
        /// rows and the hot-spot list are rebuilt on each such paint.
        /// </summary>
        private void dbpnlPlaceHolder_Paint(object sender, PaintEventArgs e)
        {
            InitializeTerminalBuffer();

            if (bmpTerminalBuffer == null)
                return;

            int rowStart;
            Graphics bmpTerminalBufferGraphics = Graphics.FromImage(bmpTerminalBuffer);
            int numScreenRows = 0;
            if (fontTerminal != null)
            {
                redraw = false;
                if (bmpTerminalBufferGraphics != null)
                {
                    bmpTerminalBufferGraphics.Clear(TerminalBackColor());

                    // The gradient covers the whole panel and forms the background behind the
                    // text.
                    DrawFilledRectangleGradient(bmpTerminalBufferGraphics, 0, 0, dbpnlPlaceHolder.Width, dbpnlPlaceHolder.Height, Color.White, colorTerminal);


                }


                //determine number of lines to show
                if (RowsInBuffer > TerminalScreenRows)
                {
                    // With more rows than fit, the last TerminalScreenRows rows ending at the
                    // cursor row are shown. Example with 10 screen rows and TerminalRow 3: 3 - 10
                    // + 1 = -6, wrapped to 122, showing rows 122 to 127 and 0 to 3.
                    rowStart = TerminalRow - TerminalScreenRows + 1;
                    if (rowStart < 0)//wrap
                        rowStart += MaxRows;
                    numScreenRows = TerminalScreenRows;
                }
                else
                {
                    rowStart = TerminalFirstRow;
                    numScreenRows = RowsInBuffer;
                }

                int currentLine = rowStart;
                // Reset so the list holds only hot spots of the rows drawn now; PrintRow appends
                // to it.
                numHotSpots = 0;
                for (int i = 0; i < numScreenRows && bmpTerminalBuffer != null; i++)
                {
                    // ScreenRow ends on the last drawn row, which is the cursor row, so the
                    // DrawCursor call after the loop places the cursor there.
                    ScreenRow = i;
                    PrintRow(bmpTerminalBufferGraphics, currentLine);
                    currentLine++;
                    if (currentLine >= MaxRows)
                        currentLine = 0;

                }
                DrawCursor(true);
            }

            // A row that widened the panel disposed the bitmap: the next paint draws it all.
            if (bmpTerminalBuffer == null)
            {
                bmpTerminalBufferGraphics.Dispose();
                return;
            }

            //DrawTerminalBorder
            Pen penBorder = new Pen(this.Focused ? Color.Black : TerminalBackColor());
            // Nested rectangles make a border BorderSize pixels thick, black while focused and in
            // the background colour otherwise.
            for (int i = 0; i < BorderSize; i++)
                bmpTerminalBufferGraphics.DrawRectangle(penBorder, i, i, dbpnlPlaceHolder.Width - 1 - 2 * i, dbpnlPlaceHolder.Height - 1 - 2 * i);
            penBorder.Dispose();

            bmpTerminalBufferGraphics.Dispose();


            if (bmpTerminalBuffer != null)
            {
                e.Graphics.DrawImageUnscaled(bmpTerminalBuffer, 0, 0);
            }

        }

        /// <summary>
        /// The gradient's rectangle starts one pixel higher and is one pixel taller than the filled
        /// area.
        /// </summary>
        private void DrawFilledRectangleGradient(Graphics g, int x, int y, int w, int h, Color color1, Color color2)
        {
            Rectangle r = new Rectangle(x, y - 1, w, h + 1);
            LinearGradientBrush b = new LinearGradientBrush(r, color1, color2, LinearGradientMode.ForwardDiagonal);
            g.FillRectangle(b, x, y, w, h);
            b.Dispose();
        }

        /// <summary>
        /// Draws an underline cursor into the bitmap, or erases it in the background colour; it
        /// reaches the screen with the next paint. Callers erase with false before moving the
        /// cursor and draw with true afterwards.
        /// </summary>
        private void DrawCursor(bool show)
        {
            if (bmpTerminalBuffer != null)
            {
                if (TerminalColumn <= MaxColumns)
                {

                    Brush b = new SolidBrush(show ? Color.Black : TerminalBackColor());
                    // x below is the width of TerminalColumn + 1 letters minus one letter, which
                    // cancels MeasureString's padding; column 0 gives 0. y is the top of the
                    // cursor's screen row.
                    Graphics g = Graphics.FromImage(bmpTerminalBuffer);

                    //measure a little more forward to figure the offset for the underline

                    float x = g.MeasureString(new string('A', TerminalColumn + 1), fontTerminal).Width - g.MeasureString("A", fontTerminal).Width;
                    float y = (ScreenRow * TerminalCharHeight + BorderSize);

                    // The underline sits in the bottom fifth of the line and is 80% of a character
                    // wide.
                    g.FillRectangle(b, x, y + 0.8F * TerminalCharHeight, 0.8F * TerminalCharWidth - 1, 0.2F * TerminalCharHeight  - 1);
                    g.Dispose();
                    b.Dispose();

                }


            }
        }

        /// <summary>
        /// Focusing the control routes keystrokes to LiteTerminal_KeyPress.
        /// </summary>
        private void dbpnlPlaceHolder_Click(object sender, EventArgs e)
        {
            Debug.Print("dbpnlPlaceHolder_Click");
            this.Focus();
        }

        /// <summary>
        /// Marks each key as handled and sends it to the port as typed.
        /// </summary>
        private void LiteTerminal_KeyPress(object sender, KeyPressEventArgs e)
        {
            Debug.Print("KeyPress=" + (int)e.KeyChar);
            e.Handled = true;
            SendKey(e.KeyChar);
        }

        /// <summary>
        /// Nothing is sent while the port is closed or a Kermit transfer is active.
        /// </summary>
        private void SendKey(char KeyChar)
        {
            if (spCommPort.IsOpen && !kermitTransferActive)
            {
                Debug.Print("sending KeyChar:" + KeyChar);
                serialPortHelper.Write(KeyChar.ToString());
            }
        }


        private void SendString(string s)
        {
            if (spCommPort.IsOpen && !kermitTransferActive)
            {
                Debug.Print("sending string:" + s);
                serialPortHelper.Write(s);
            }
        }

        /// <summary>
        /// Opens the pop-up when kermit.active turns true and closes it when it turns false,
        /// stopping the abort timer because the transfer has ended. The status text is redrawn on
        /// each event.
        /// </summary>
        public void KermitTransfer(object sender, KermitTransferEventArgs e)
        {
            kermitStatus = e.Status;
            if (kermitTransferActive != kermit.active)
            { //has it changed from last time
                if (kermit.active)
                {
                    OpenPopUp();
                }
                else
                {
                    tmrAbort.Enabled = false;
                    ClosePopUp();
                }
            }


            kermitTransferActive = kermit.active;
            if (kermitTransferActive == false)
            {
                fancyProgressBar1.Visible = false;
                fancyProgressBar1.Start();
            }


            dbpnlKermitStatus.Invalidate();
        }

        /// <summary>
        /// Progress is bytes over the announced byte total, else lines over the line total; e.g.
        /// 512 of 2048 bytes gives 0.25. With no total, Value is -1 and the bar is hidden, a value
        /// the status paint also checks.
        /// </summary>
        public void KermitBytesTransfered(object sender, KermitBytesTransferedEventArgs e)
        {
            kermitBytesTransfered = e.Bytes;
            kermitLinesTransfered = e.Lines;
            if (kermitBytesToTransfer > 0)
            {
                fancyProgressBar1.Value = ((float)kermitBytesTransfered) / kermitBytesToTransfer;
                fancyProgressBar1.Visible = true;
            }
            else
            {
                if (kermitLinesToTransfer > 0)
                {
                    fancyProgressBar1.Value = ((float)kermitLinesTransfered) / kermitLinesToTransfer;
                    fancyProgressBar1.Visible = true;
                }
                else
                {
                    fancyProgressBar1.Value = -1;
                    fancyProgressBar1.Visible = false;
                }
            }

        }

        /// <summary>
        /// Starts from the identity mapping for all 256 byte values, then replaces the listed high
        /// values with the characters shown.
        /// </summary>
        private void InitExtMap()
        {
            ExtOldToNewMap = new char[256];

            for (int i = 0; i < 256; i++)
                ExtOldToNewMap[i] = (char)i;

            ExtOldToNewMap[128] = 'Ç';
            ExtOldToNewMap[129] = 'ü';
            ExtOldToNewMap[130] = 'é';
            ExtOldToNewMap[131] = 'â';
            ExtOldToNewMap[132] = 'ä';
            ExtOldToNewMap[133] = 'à';
            ExtOldToNewMap[134] = 'å';
            ExtOldToNewMap[135] = 'ç';
            ExtOldToNewMap[136] = 'ê';
            ExtOldToNewMap[137] = 'ë';
            ExtOldToNewMap[138] = 'è';
            ExtOldToNewMap[139] = 'ï';
            ExtOldToNewMap[140] = 'î';
            ExtOldToNewMap[141] = 'ì';
            ExtOldToNewMap[142] = 'Ä';
            ExtOldToNewMap[143] = 'Å';
            ExtOldToNewMap[144] = 'É';
            ExtOldToNewMap[145] = 'æ';
            ExtOldToNewMap[146] = 'Æ';
            ExtOldToNewMap[147] = 'ô';
            ExtOldToNewMap[148] = 'ö';
            ExtOldToNewMap[149] = 'ò';
            ExtOldToNewMap[150] = 'û';
            ExtOldToNewMap[151] = 'ù';
            ExtOldToNewMap[152] = 'ÿ';
            ExtOldToNewMap[153] = 'Ö';
            ExtOldToNewMap[154] = 'Ü';

            ExtOldToNewMap[160] = 'á';
            ExtOldToNewMap[161] = 'í';
            ExtOldToNewMap[162] = 'ó';
            ExtOldToNewMap[163] = 'ú';
            ExtOldToNewMap[164] = 'ñ';
            ExtOldToNewMap[165] = 'Ñ';


            ExtOldToNewMap[170] = 'Ø';
            ExtOldToNewMap[171] = 'ø';

            ExtOldToNewMap[248] = '°';




            // Reverse table: each byte is stored under the character it maps to. Byte 0 maps to 0
            // and is skipped, and when two bytes map to the same character the higher byte is
            // kept. The characters in the forward table are all below 256, so they fit as indexes.
            ExtNewToOldMap = new char[256];

            for (int i = 0; i < 256; i++)
                if (ExtOldToNewMap[i] != 0)
                     ExtNewToOldMap[ExtOldToNewMap[i]] = (char)i;
        }


        /// <summary>
        /// Finds the first hot spot under the mouse and repaints only when that changes, so the
        /// hover underline follows the mouse.
        /// </summary>
        private void dbpnlPlaceHolder_MouseMove(object sender, MouseEventArgs e)
        {
            int i = -1;

            hotSpotX = e.X;
            hotSpotY = e.Y;

            for (int j = 0; j < numHotSpots; j++)
            {
                if (IsInHotSpot(j, e.X, e.Y))
                {
                    i = j;
                    break;
                }
            }

            if (hotSpotIndex != i)
            {
                hotSpotIndex = i;
                redraw = true;
                dbpnlPlaceHolder.Invalidate();
            }
        }

        /// <summary>
        /// Bounds are inclusive on all four sides.
        /// </summary>
        private bool IsInHotSpot(int i, int X, int Y)
        {
            return (X >= hotSpots[i].XLow) && (X <= hotSpots[i].XHigh) && (Y >= hotSpots[i].YLow) && (Y <= hotSpots[i].YHigh);
        }

        private void dbpnlPlaceHolder_MouseDown(object sender, MouseEventArgs e)
        {
            hotSpotDownIndex = hotSpotIndex;
        }

        /// <summary>
        /// A click sends the hot spot's key only if mouse-down and mouse-up were over the same
        /// spot.
        /// </summary>
        private void dbpnlPlaceHolder_MouseUp(object sender, MouseEventArgs e)
        {
            if ((hotSpotDownIndex == hotSpotIndex) && (hotSpotIndex != -1))
            {
                SendKey(hotSpots[hotSpotIndex].key);
            }
        }

        private void toolStripMenuItemClearText_Click(object sender, EventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Sends a space, blocks the UI thread for 200 ms, then sends "menu" and a carriage return.
        /// </summary>
        private void toolStripMenuItemTypeMenu_Click(object sender, EventArgs e)
        {
            SendString(" ");
            System.Threading.Thread.Sleep(200);
            SendString("menu\r");
        }

        /// <summary>
        /// Sends ESC, byte 27.
        /// </summary>
        private void toolStripMenuItemTypeEsc_Click(object sender, EventArgs e)
        {
            SendKey((char)27);
        }

  
        /// <summary>
        /// Steps the size by one within MinTextSize..MaxTextSize and tells the host before applying
        /// it.
        /// </summary>
        private void toolStripMenuItemTextSizePlus_Click(object sender, EventArgs e)
        {
            if (intTextFont < MaxTextSize)
            {
                intTextFont++;
                if (updateTerminalFontSize != null)
                    updateTerminalFontSize(intTextFont);
                SetFontSize(intTextFont);
            }
        }

        private void toolStripMenuItemTextSizeMinus_Click(object sender, EventArgs e)
        {
            if (intTextFont > MinTextSize)
            {
                intTextFont--;
                if (updateTerminalFontSize != null)
                    updateTerminalFontSize(intTextFont);
                SetFontSize(intTextFont);
            }
        }

        /// <summary>
        /// While showStatus is set, this lays out and draws the pop-up, and starts the Expand
        /// animation when the target width or the animated width differs from the panel's.
        /// </summary>
        private void dbpnlKermitStatus_Paint(object sender, PaintEventArgs e)
        {
            if (!showStatus)
            {

                // Any paint after the close animation tears the status panel down. It then closes
                // the session through Close and, once the port is closed, reopens it and shows
                // the terminal again.
                dbpnlKermitStatus.Visible = false;
                fancyProgressBar1.Visible = false;
                buttonCancel.Visible = false;

                Close(delegate() { Showing = !SafeOpen(); });//re-open terminal
            }
            else
            {
                Graphics g = e.Graphics;
                KermitUploadCharHeight = (int)(g.MeasureString("A\r\nA", fontKermitUpload).Height - g.MeasureString("A", fontKermitUpload).Height);

                // Pop-up width is at least 50 and at most the smaller of the panel width minus 8
                // and the background width; e.g. a panel of 835 and a 600-pixel background give
                // 600, centred at left (835 - 600) / 2 = 117.
                int panelWidth = Math.Max(50, Math.Min(dbpnlPlaceHolder.Width - 8, bmpStatusBackground.Width));
                dbpnlKermitStatus.Width = panelWidth;
                int panelLeft = Math.Max(0, (dbpnlPlaceHolder.Width - dbpnlKermitStatus.Width) / 2);
                // The panel is hidden before moving and shown again at the end of this paint.
                if (dbpnlKermitStatus.Left != panelLeft)
                {
                    dbpnlKermitStatus.Visible = false;
                    dbpnlKermitStatus.Left = panelLeft;
                }
                int currentPanelWidth = dbpnlKermitStatus.Width;//changed by animation

                if (popupTargetWidth != panelWidth || popupCurrentWidth != currentPanelWidth)
                {
                    popupTargetWidth = panelWidth;
                    // A running timer already drives the animation, so only the target is updated.
                    if (!tmrKermitStatus.Enabled)
                    {
                        popUpMode = PopUpMode.Expand;
                        popupWidthStart = popupCurrentWidth;
                        kermitStatusMoveStartTime = DateTime.Now;

                        tmrKermitStatus.Enabled = true;
                    }
                }


                // Clips to the animated size: inflating by half the difference shrinks the client
                // rectangle around its centre. Example: a 600 x 200 panel with current width 50
                // and height 200 inflates by -275 and 0, leaving a 50-pixel-wide strip in the
                // middle.
                GraphicsPath clipPath = new GraphicsPath();

                Rectangle r = dbpnlKermitStatus.ClientRectangle;
                r.Inflate((popupCurrentWidth - dbpnlKermitStatus.Width) / 2, (popupCurrentHeight - dbpnlKermitStatus.Height) / 2);

                clipPath.AddRectangle(r);

                dbpnlKermitStatus.Region = new Region(clipPath);
                int x = 0;
                int y = 0;

                g.Clear(Color.CornflowerBlue);


                Rectangle sourceRectangle = new Rectangle(0, 0, bmpStatusBackground.Width, bmpStatusBackground.Height);
                // When the background is wider than the panel it is shifted left by half the
                // excess so it stays centred; it is never shifted right.
                int xOffset = Math.Min(0, (dbpnlKermitStatus.Width - bmpStatusBackground.Width) / 2);
                g.DrawImage(bmpStatusBackground, xOffset, y, sourceRectangle, GraphicsUnit.Pixel);



                // x and y start 2 pixels in; the status text uses only x, and the progress bar's
                // top is measured from y.
                int shadowOffset = 2;
                x += shadowOffset;
                y += shadowOffset;

                g.DrawRectangle(Pens.Black, r.Left, r.Top, r.Width - 1, r.Height - 1);

                g.DrawString(kermitStatus, fontKermitUpload, Brushes.Black, new Point(x, 0));

                buttonCancel.Left = (dbpnlKermitStatus.Width - buttonCancel.Width) / 2;

                if (fancyProgressBar1.Value >= 0)
                {
                    // The progress bar is half the usable width, one text line high, centred, and
                    // 4.5 lines below the top; e.g. width 600 and line height 18 give 295 by 18 at
                    // (152, 83).
                    int progWidth = (panelWidth - 10) / 2;
                    int progHeight = KermitUploadCharHeight;

                    x = (panelWidth - progWidth) / 2;
                    y += (int)(1.5 * 3 * KermitUploadCharHeight);
                    fancyProgressBar1.Location = new Point(x, y);
                    fancyProgressBar1.Width = progWidth;
                    fancyProgressBar1.Height = progHeight;

                }
                else
                {
                    fancyProgressBar1.Visible = false;
                }

               
                dbpnlKermitStatus.Visible = true;


            }


        }

        /// <summary>
        /// The end position centres the pop-up vertically and is never above 0; the start position
        /// hides it fully above the panel. Example: panel 261 high and pop-up 200 high give end 30
        /// and start -200.
        /// </summary>
        private void SetKermitStatusTop()
        {

            kermitStatusTopEnd = Math.Max(0, (dbpnlPlaceHolder.Height - dbpnlKermitStatus.Height) / 2);
            kermitStatusTopStart = -dbpnlKermitStatus.Height;

        }

        
        /// <summary>
        /// Begins the Start phase: the pop-up slides down from above over 150 ms at 50 pixels wide,
        /// then the tick switches to Expand.
        /// </summary>
        private void OpenPopUp()
        {
            showStatus = true;
            SetKermitStatusTop();
            popUpMode = PopUpMode.Start;
            popupWidthStart = 50;
            popupRate = 150;//time in ms for whole animation

            kermitStatusMoveStartTime = DateTime.Now;
            tmrKermitStatus.Enabled = true;

            popupCurrentTop = kermitStatusTopStart;
            dbpnlKermitStatus.Top = popupCurrentTop;
            popupCurrentWidth = popupWidthStart;
            popupCurrentHeight = popupHeight;

            dbpnlKermitStatus.Visible = true;


        }

        /// <summary>
        /// The Close phase shrinks the clip height over 300 ms; the tick then hides the control and
        /// re-shows it.
        /// </summary>
        private void ClosePopUp()
        {

            popUpMode = PopUpMode.Close;

            popupRate = 300;//time in ms for whole animation

            kermitStatusMoveStartTime = DateTime.Now;
            tmrKermitStatus.Enabled = true;

        }


        /// <summary>
        /// Runs every 10 ms while enabled. For Start and Close, dt is the elapsed fraction of
        /// popupRate.
        /// </summary>
        private void tmrKermitStatus_Tick(object sender, EventArgs e)
        {
            TimeSpan ts = DateTime.Now - kermitStatusMoveStartTime;
            float dt = (float)ts.TotalMilliseconds / popupRate;
            int currWidth;

            switch (popUpMode)
            {
                case PopUpMode.Start:

                    if (dt >= 1.0)
                    {
                        popupCurrentTop = kermitStatusTopEnd;
                        kermitStatusMoveStartTime = DateTime.Now;

                        popUpMode = PopUpMode.Expand;
                        popupRate = 750;
                    }
                    else
                    {

                        // Linear interpolation of Top from start to end; e.g. dt 0.5 with -200 and
                        // 30 gives -85.
                        float remainder = 1 - dt;
                       
                        popupCurrentTop = (int)(remainder * kermitStatusTopStart + dt * kermitStatusTopEnd);
                    }
                    dbpnlKermitStatus.Top = popupCurrentTop;
                    break;

                case PopUpMode.Expand:
                    {
                        // Expand uses elapsed seconds instead and widens at popupExpandRate; e.g.
                        // starting at 50 pixels, 30 ms later the width is 50 + 0.03 * 10000 = 350.
                        // The timer stops once the target is reached.
                        dt = (float)ts.TotalMilliseconds / 1000;
                        currWidth = (int)(popupWidthStart + dt * popupExpandRate);
                        if (currWidth >= popupTargetWidth)
                        {
                            popupCurrentWidth = popupTargetWidth;
                            tmrKermitStatus.Enabled = false;
                        }
                        else
                        {
                            popupCurrentWidth = currWidth;
                        }
                        break;




                    }
                case PopUpMode.Close:

                    // When closing ends, the control is hidden while the timer keeps running, so
                    // the next tick runs Reshow.
                    if (dt >= 1.0) //animation finished
                    {
                        popUpMode = PopUpMode.Reshow;
                        dbpnlKermitStatus.Visible = false;
                        showStatus = false;

                        Visible = false;
                        return;
                    }
                    else
                    {
                        // Height shrinks linearly but stays at least 1; dt 0.75 gives 50 of 200.
                        popupCurrentHeight = Math.Max(1,(int)((1 - dt) * popupHeight));

                    }
                    break;
                // Makes the control visible again, gives it focus and stops the timer.
                case PopUpMode.Reshow:
                    tmrKermitStatus.Enabled = false;
                    Visible = true;
                    Focus();
                    return;


            }

            dbpnlKermitStatus.Invalidate();
        }

        /// <summary>
        /// Keeps the pop-up centred vertically when the panel resizes, except during the Start
        /// slide, whose Top is set by the tick.
        /// </summary>
        private void dbpnlPlaceHolder_Resize(object sender, EventArgs e)
        {
            if (dbpnlKermitStatus.Visible)
            {
                SetKermitStatusTop();
                if (
                    (!tmrKermitStatus.Enabled) || (popUpMode != PopUpMode.Start)
                    )
                {
                    dbpnlKermitStatus.Top = kermitStatusTopEnd;
                }
            }
        }


        private delegate void Delegate_ElapsedEvent(object sender, System.Timers.ElapsedEventArgs e);

        /// <summary>
        /// Runs on a thread-pool thread, so it re-invokes itself on the UI thread.
        /// </summary>
        private void tmrAbort_Elapsed(object source, System.Timers.ElapsedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                Delegate_ElapsedEvent d = new Delegate_ElapsedEvent(tmrAbort_Elapsed);
                this.Invoke(d, new object[] { source, e });
                return;
            }

            kermit.Close();//Close kermit failed to push Cancel dialog through
        }

        /// <summary>
        /// Asks Kermit to abort and arms the abort timer to fire once after 1 second;
        /// KermitTransfer disables it if the transfer ends in time.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            kermit.Abort();
            tmrAbort.AutoReset = false;
            tmrAbort.Interval = 1000;
            tmrAbort.Enabled = true;
        }

        private void fancyProgressBar1_KeyPress(object sender, KeyPressEventArgs e)
        {
            MessageBox.Show("fancyProgressBar1_KeyPress");
        }

        /// <summary>
        /// Enter is handled here and sent as its key code 13, a carriage return, and reported as
        /// processed. Other keys, and Enter combined with modifiers, follow the base behaviour.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Debug.Print("ProcessCmdKey=" + (int)keyData);

            if (keyData == Keys.Enter)
            {
                SendKey((char)keyData);
                return true;
            }

            //for all remaining keys, call the base method
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
