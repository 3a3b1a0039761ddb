/*
 * Starts the Windows Forms app on an STA thread and runs the Main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace Image_Spoofer {
    static class Program {
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
        }
    }
}
