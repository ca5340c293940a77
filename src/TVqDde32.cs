/*
 * Declares the vqdde32.dll entry points with ANSI strings and stdcall, and wraps them in internal
 * methods that TVisiQuickLink calls. The wrappers pass calls straight through, except that the
 * error text is copied into a managed string and init exceptions become a return code.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Test_CS {
    public class TVqDde32 {
        [DllImport(@"vqdde32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int VISI_INIT2W(String IniPath, IntPtr Pm, IntPtr PrevWnd);
        // Eject from VisiQuick

        [DllImport(@"vqdde32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void VISI_EXIT();
        // execute command

        [DllImport(@"vqdde32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int VISI_COMMAND(String Cmd);
        // basic error..

        // The returned text stays owned by the DLL, so it is copied and never freed here.
        [DllImport(@"vqdde32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr VISI_GETERRORSTR();

        /// <summary>
        /// Copies the DLL's ANSI text into a managed string; a null pointer yields null.
        /// </summary>
        internal String VISIGETERRORSTR() {
            return Marshal.PtrToStringAnsi(VISI_GETERRORSTR());
        }

        internal int VISICOMMAND(String Cmd) {
            return VISI_COMMAND(Cmd);
        }

        internal void VISIEXIT() {
            VISI_EXIT();
        }

        internal int VISIINIT2W(String IniPath, IntPtr Pm, IntPtr PrevWnd) {
            // Any exception from the call, such as the DLL or entry point not being found, shows a
            // message and returns -1, so Connect sees a nonzero code and keeps no link.
            try {
                return VISI_INIT2W(IniPath, Pm, PrevWnd);
            } catch {
                MessageBox.Show("Exception initializing the VisiQuick link.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }
    }
}
