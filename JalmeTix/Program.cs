using System;
using System.Windows.Forms;

namespace JalmeTix
{
    static class Program
    {
        /// <summary>
        /// Arguments: PORT BAUD UPLOADFOLDER. A window with one terminal on that port.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form();
            form.Text = "JalmeTix";
            LiteTerminal terminal = new LiteTerminal();
            terminal.Dock = DockStyle.Fill;
            form.Controls.Add(terminal);
            terminal.SetUploadFolder(args[2]);
            form.Load += delegate
            {
                // If the upload folder is missing, the folder dialog's result becomes the answer.
                // Choosing a folder also makes it the new upload folder. The last callback ignores
                // whether opening failed.
                terminal.Open(args[0], int.Parse(args[1]), 10, null, delegate
                {
                    // Called when the upload folder does not exist.
                    using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                    {
                        if (dialog.ShowDialog() != DialogResult.OK)
                            return DialogResult.Cancel;
                        terminal.SetUploadFolder(dialog.SelectedPath);
                        return DialogResult.OK;
                    }
                }, delegate (bool wasError) { });
            };
            Application.Run(form);
        }
    }
}
