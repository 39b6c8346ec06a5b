/*
 * Windows Forms helpers. ThreadSafe runs a callback on a control's thread, either at once or
 * through a one-shot timer that hands the call to that thread with Invoke. MiscForm turns paths
 * under special folders into shell display names by calling shell32 through P/Invoke. It also
 * fills a combo box or a tool-strip collection with serial port names in numeric order, returns
 * the folder of the executable and measures text width without GDI+ end-of-string spacing. The
 * classes share no state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Linq;

namespace MiscLib
{
    /// <summary>
    /// Each instance handles one callback. Nothing cancels it once it is scheduled.
    /// </summary>
    public class ThreadSafe
    {
        private Control ctl = null;
        private System.Timers.Timer timer = null;
        public delegate void Delegate_ThreadSafeCallBack();
        private Delegate_ThreadSafeCallBack callback = null;

        public ThreadSafe(Control ctl, Delegate_ThreadSafeCallBack callback)
        {
            // When called off the control's thread, the constructor returns before the callback
            // has run. The timer fires about 10 ms later on a pool thread, and OnTimer then moves
            // the call onto the control's thread.
            if (ctl.InvokeRequired)
            {
                this.ctl = ctl;
                this.callback = callback;
                this.timer = new System.Timers.Timer(10); // milliseconds
                this.timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimer);
                // With AutoReset off the timer fires only once, so the callback runs once per
                // instance.
                this.timer.AutoReset = false;
                this.timer.Enabled = true;
            }
            else
            {
                callback();
            }
        }

        private delegate void Delegate_ElapsedEvent(object sender, System.Timers.ElapsedEventArgs e);
        private void OnTimer(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed is raised on a pool thread, so this branch is normally taken. Invoke
            // re-enters OnTimer on the control's thread, where the else branch runs the callback.
            // The pool thread blocks until the callback returns.
            if (ctl.InvokeRequired)
            {
                ctl.Invoke(new Delegate_ElapsedEvent(OnTimer), source, e);
            }
            else
            {
                callback();
            }
        }
    }

    public static class MiscForm
    {

        #region "Name of special folders"
        /// <summary>
        /// This wraps the raw int that SHGetFolderLocation returns. Negative values are failures,
        /// and zero or positive values are successes.
        /// </summary>
        public struct HResult
        {
            private int _value;
            public int Value { get { return _value; } }
            public Exception Exception { get { return Marshal.GetExceptionForHR(_value); } }
            public bool IsSuccess { get { return _value >= 0; } }
            public bool IsFailure { get { return _value < 0; } }
        }

        /// <summary>
        /// The layout must match the native structure. The two strings are inline buffers of 260
        /// and 80 characters.
        /// </summary>
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        /// <summary>
        /// SHGFI_PIDL makes SHGetFileInfo read its first argument as an item ID list rather than a
        /// path string.
        /// </summary>
        private const uint SHGFI_PIDL = 0x000000008;
        private const uint SHGFI_DISPLAYNAME = 0x000000200;

        [DllImport("shell32")]
        private static extern int SHGetFileInfo(
            IntPtr pidl,
            uint dwFileAttributes,
            out SHFILEINFO psfi,
            uint cbFileInfo,
            uint flags);

        [DllImport("shell32")]
        private static extern HResult SHGetFolderLocation(
            IntPtr hwnd,
            int nFolder,
            IntPtr token,
            int dwReserved,
            out IntPtr pidl);

        [DllImport("shell32")]
        private static extern void ILFree(IntPtr pidl);

        public static string SmartPathName(this string path)
        {
            if (path == null) return null;

            foreach (Environment.SpecialFolder sf in Enum.GetValues(typeof(Environment.SpecialFolder)))
            {
                string specialFolderPath = Environment.GetFolderPath(sf);
                // Folders that do not exist on this machine give an empty path and are skipped.
                // For example, if the Desktop path is C:\Users\Name\Desktop, then
                // C:\Users\Name\Desktop\a.txt becomes the Desktop display name followed by \a.txt.
                if ((specialFolderPath != null) && (specialFolderPath.Length > 0))
                {
                    if (path.StartsWith(specialFolderPath) && (path.Length == specialFolderPath.Length || path[specialFolderPath.Length] == '\\' || path[specialFolderPath.Length] == '/'))
                    {
                        string name = GetDisplayName(sf);
                        if (name != null)
                        {
                            // The display name replaces the matched prefix and the rest of the
                            // path is kept. The first special folder whose path is a prefix wins,
                            // in enum order. The prefix test is case-sensitive and ends at a folder
                            // boundary, so a sibling such as Desktop2 is not taken for Desktop.
                            return name + path.Substring(specialFolderPath.Length);
                        }
                    }
                }
            }

            // A path under no special folder is returned unchanged. So is a path whose folder has
            // no display name.
            return path;
        }

        public static string GetDisplayName(Environment.SpecialFolder specialFolder)
        {
            IntPtr pidl = IntPtr.Zero;

            try
            {
                // The PIDL is written here and freed in the finally block.
                HResult hr = SHGetFolderLocation(IntPtr.Zero, (int)specialFolder, IntPtr.Zero, 0, out pidl);

                if (hr.IsFailure)
                    return (null);

                SHFILEINFO shFileInfo;

                // A nonzero result means the shell filled szDisplayName.
                if (0 != SHGetFileInfo(
                    pidl,
                    FILE_ATTRIBUTE_NORMAL,
                    out shFileInfo,
                    (uint)Marshal.SizeOf(typeof(SHFILEINFO)),
                    SHGFI_PIDL | SHGFI_DISPLAYNAME))
                {
                    return (shFileInfo.szDisplayName);
                }
            }
            finally
            {
                // This runs on every exit, including the early null return, so the ID list from
                // SHGetFolderLocation is always released.
                if (pidl != IntPtr.Zero)
                    ILFree(pidl);
            }

            return (null);
        }
        #endregion "Name of special folders"


        #region "COM Port"
        public static void FillComboWithPortNames(ComboBox.ObjectCollection Items)
        {
            // Ports are ordered by the number after the first three characters, so COM2 comes
            // before COM10, which plain string order would reverse. The query is deferred and only
            // runs in the foreach, after Items has been cleared.
            var sortedPortNames = from el in SerialPort.GetPortNames() orderby Convert.ToInt32(el.Substring(3)) select el;
            Items.Clear();

            foreach (string item in sortedPortNames)
                Items.Add(item);
        }


        public static void FillDropDownButtonWithPortNames(ToolStripItemCollection Items)
        {
            // This matches the combo box version, but each name becomes a tool-strip item showing
            // that text.
            var sortedPortNames = from el in SerialPort.GetPortNames() orderby Convert.ToInt32(el.Substring(3)) select el;
            Items.Clear();

            foreach (string item in sortedPortNames)
                Items.Add(item);
        }
        #endregion "COM Port"


        public static string AppPath()
        {
            String path = Application.ExecutablePath;
            int len = path.LastIndexOf("\\");// pour <xxx>\\bin\\debug\\yyyy.exe  => .NET utilise le \ salon la syntaxe, il faut mettre \\

            // The result has no trailing backslash. For example, C:\App\bin\Debug\app.exe gives
            // C:\App\bin\Debug.
            return path.Substring(0, len);
        }


        // mesure la longueur sans prendre en compte le fait que le GDI+ tient compte
        // de la fin du mot pour le calcul de la longueur du text.  
        // Exemple  g.MeasureString("ISO 9001", arg_font) ==> 52
        //          g.MeasureString("ISO ", arg_font)     ==> 25 aussi bien que  g.MeasureString("ISO", arg_font) ==> 25
        //
        // avec cette fonction  MeasureStringWidthWithoutBias(g, "ISO", arg_font)  ==>  27   (et pas 25)
        //

        public static float MeasureStringWidthWithoutBias(Graphics g,
                                                          string text,
                                                          Font font)
        {
            // The dot keeps the text's last characters from being measured as the end of the
            // string, so their spacing is counted. Subtracting the width of the dot on its own
            // removes the dot again.
            return g.MeasureString(text + ".", font).Width - g.MeasureString(".", font).Width;
        }

    }
}
