/*
 * Drives the VisiQuick link through the TVqDde32 wrapper by building text commands and sending
 * them one at a time. Each command is "%VQCMD%=" plus a verb, followed by "|code~value" fields
 * whose codes come from the constants below. The FVqDde32 field is the only shared state. VqStart,
 * VqStartSimple, VqSearch and VqSearchPhotoIDs open the link themselves through Connect, while the
 * other Vq methods send nothing until a link exists. Disconnect, or the finalizer, closes the
 * link.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Test_CS {
    public class TVisiQuickLink {
        /// <summary>
        /// Each field is written as a code, then '~', then a value, and fields are joined with '|',
        /// so neither character may appear inside a value.
        /// </summary>
        const char FldCodeSep = '~';
        const char FldSep = '|';
        /// <summary>
        /// Field codes 10 to 16 carry the flags word, an index and up to five numeric arguments;
        /// the getimage commands put the window handle and rectangle into 12 to 16.
        /// </summary>
        const int FlagsFld = 10;
        const int Index1Fld = 11;
        const int Arg1Fld = 12;
        const int Arg2Fld = 13;
        const int Arg3Fld = 14;
        const int Arg4Fld = 15;
        const int Arg5Fld = 16;

        const int DentistIdFld = 50;
        const int DentistNameFld = 51;

        /// <summary>
        /// Patient field codes. VqStart sends 100 to 112 and then 116, and skips 113 to 115 and
        /// 117.
        /// </summary>
        const int PatIdFld = 100;
        const int patfnamefld = 101;
        const int patlnamefld = 102;
        const int patbdatefld = 103;
        const int patgenderfld = 104;
        const int patstreetfld = 105;
        const int patzipfld = 106;
        const int patcityfld = 107;
        const int patcountryfld = 108;
        const int PatPhoneFld = 109;
        const int patfaxfld = 110;
        const int patemailfld = 111;
        const int patnotesfld = 112;
        const int patsofinumfld = 113;
        const int PatSrcIdFld = 114;
        const int patordernumfld = 115;
        const int patdiagnosefld = 116;
        const int PatGuidFld = 117;

        /// <summary>
        /// Code 201 carries the tooth position in VqStart, and the Elm, Msg-free element or PhID
        /// string in the search and image commands.
        /// </summary>
        const int PhotoIdFld = 200;
        const int photosrchfld = 201;

        const int OrgPatIdFld = 300;

        const int wordlinkdotfld = 400;
        const int wordlinkbm1fld = 401;
        const int wordlinkbm2fld = 402;
        const int wordlinkbm3fld = 403;
        const int wordlinkbm4fld = 404;
        const int wordlinkbm5fld = 405;
        const int wordlinkbm6fld = 406;
        const int wordlinkbm7fld = 407;
        const int wordlinkbm8fld = 408;
        const int wordlinkbm9fld = 409;
        const int wordlinkbm10fld = 410;

        const int ReplicationLevel = 500;

        const int npf_showmenu = 0x00000001;

        /// <summary>
        /// View indices for the Index field. The spi_ values name the same views two higher, after
        /// spi_bitewings at 1; for example npi_CtView 9 matches spi_CtView 11.
        /// </summary>
        public const int npi_defaultview = 0;
        public const int npi_compareview = 1;
        public const int npi_xrayview = 2;
        public const int npi_colorview = 3;
        public const int npi_panview = 4;
        public const int npi_cephview = 5;
        public const int npi_docview = 6;
        public const int npi_fileview = 7;
        public const int npi_irsproview = 8;
        public const int npi_CtView = 9;

        public const int nphf_newpat = 0x00000001;

        public const int nphi_acqxray = 0;
        public const int nphi_acqvideo = 1;

        /// <summary>
        /// The gii_ values run from 1 to 4 and are not distinct bits: gii_paintrectdc equals
        /// gii_paintclient | gii_paintrect.
        /// </summary>
        public const int gii_paintclient = 0x00000001;
        public const int gii_paintrect = 0x00000002;
        public const int gii_paintrectdc = 0x00000003;
        public const int gii_copydata = 0x00000004;

        /// <summary>
        /// These are single-bit flags that can be combined with '|'; the 3 sent by
        /// VqGetImageFullIdCopyData equals gif_fullimage | gif_photoid.
        /// </summary>
        public const int gif_fullimage = 0x00000001;
        public const int gif_photoid = 0x00000002;
        public const int gif_asjpeg = 0x00000004;

        /// <summary>
        /// The spf_ flags are single bits that can be combined; spf_tinymode jumps to 0x100.
        /// </summary>
        public const int spf_onlycheck = 0x00000001;
        public const int spf_oldfirst = 0x00000002;
        public const int spf_addtoend = 0x00000004;
        public const int spf_2horizontal = 0x00000008;
        public const int spf_single = 0x00000010;
        public const int spf_bwsep = 0x00000020;
        public const int spf_tinymode = 0x00000100;

        public const int spi_bitewings = 0x00000001;
        public const int spi_defaultview = 0x00000002;
        public const int spi_compareview = 0x00000003;
        public const int spi_xrayview = 0x00000004;
        public const int spi_colorview = 0x00000005;
        public const int spi_panview = 0x00000006;
        public const int spi_cephview = 0x00000007;
        public const int spi_docview = 0x00000008;
        public const int spi_fileview = 0x00000009;
        public const int spi_irsproview = 0x0000000A;
        public const int spi_CtView = 0x0000000B;

        const int pht_unknown = 0;
        const int pht_xray = 1;
        const int pht_color = 2;
        const int pht_doc = 3;
        const int pht_imp = 4;
        const int pht_ceph = 5;

        const int spis_toothpos = 0x00000001;

        const int lf_setclipresult = 0x00001000;
        const int lf_oem2ansi = 0x00002000;

        public const int spii_Keyword = 0;
        public const int spii_All = 1;

        /// <summary>
        /// Null while no link is open. Only a successful Connect sets it and Disconnect clears it,
        /// and every command is sent through it.
        /// </summary>
        private TVqDde32 FVqDde32 = null;

        /// <summary>
        /// The value with FldSep and FldCodeSep replaced by spaces, so it cannot split its field.
        /// </summary>
        static String FldValue(String Value) {
            // For example, "Smith|Jones" becomes "Smith Jones", and null becomes an empty string.
            return (Value ?? "").Replace(FldSep, ' ').Replace(FldCodeSep, ' ');
        }

        /// <summary>
        /// Closes a link that is still open when the object is collected. Disconnect's null check
        /// keeps this from calling VISIEXIT a second time after an explicit Disconnect.
        /// </summary>
        ~TVisiQuickLink() {
            Disconnect();
        }
        public bool Connected() {
            return FVqDde32 != null;
        }

        public int Connect(IntPtr PrevWnd) {

            // An open link is reused and reported as success, and PrevWnd is ignored in that case.
            if (FVqDde32 != null) return 0;

            // var
            TVqDde32 iVqDde32 = new TVqDde32();

            // The new link is kept only when init returned 0, so after a failed init Connected()
            // reports false and a later call retries init.
            int fResult = iVqDde32.VISIINIT2W("", IntPtr.Zero, PrevWnd);
            if (fResult == 0) FVqDde32 = iVqDde32;
            return fResult;

        }

        public void Disconnect() {

            if (FVqDde32 == null) return;
            // Clearing the field after VISIEXIT makes Connected() false and lets a later Connect
            // start a fresh link.
            FVqDde32.VISIEXIT();
            FVqDde32 = null;

        }

        public int VqStart(IntPtr PrevWnd, bool NewPhoto, String PatID, String FirstName, String LastName, DateTime DateOfBirth, String Gender, String Street, String Zip, String City, String Country, String Phone, String Fax, String Email, String Notes, String Diagnose, String TPos, int Flags, int Index, int XrayBtnIndex) {

            // var
            String s, iCmd;
            // Opens the link on demand. An init failure code is returned before any command is
            // built.
            int fResult = this.Connect(PrevWnd);
            if (fResult != 0) return fResult;

            // newphoto and newpat share the patient fields; only newphoto also gets the tooth
            // position and button index appended below.
            if (NewPhoto) {
                s = "newphoto";
            } else {
                s = "newpat";
            }

            // Fields are "code~value" pairs joined by '|', with codes matching the constants above
            // (100 PatIdFld, 10 FlagsFld, 11 Index1Fld). A '~' or '|' in a value is sent as a space,
            // and the birth date uses the current culture's short date pattern.
            iCmd = string.Format("%VQCMD%={0}|100~{1}|101~{2}|102~{3}|103~{4}|104~{5}|105~{6}|106~{7}|107~{8}|108~{9}|109~{10}|110~{11}|111~{12}|112~{13}|116~{14}|10~{15}|11~{16}", s, FldValue(PatID), FldValue(FirstName), FldValue(LastName), DateOfBirth.ToString("d"), FldValue(Gender), FldValue(Street), FldValue(Zip), FldValue(City), FldValue(Country), FldValue(Phone), FldValue(Fax), FldValue(Email), FldValue(Notes), FldValue(Diagnose), Flags, Index);
            if (NewPhoto) {
                // Code 600 has no named constant here, and XrayBtnIndex is sent as a plain number.
                iCmd += string.Format("|201~{0}|600~{1}", FldValue(TPos), XrayBtnIndex);
            }
            fResult = FVqDde32.VISICOMMAND(iCmd);
            // A failure is shown to the user here and is still returned to the caller.
            if (fResult != 0) MessageBox.Show("Error in the VisiQuick link: " + FVqDde32.VISIGETERRORSTR(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            return fResult;
        }

        public int VqStartSimple(IntPtr PrevWnd, String PatID, String FirstName, String LastName, DateTime DateOfBirth) {

            // var
            String iCmd;
            int fResult = this.Connect(PrevWnd);
            if (fResult != 0) return fResult;


            // Sends only the four core fields, 100 to 103, and leaves out flags, index and the
            // other details.
            iCmd = string.Format("%VQCMD%=newpat|100~{0}|101~{1}|102~{2}|103~{3}", FldValue(PatID), FldValue(FirstName), FldValue(LastName), DateOfBirth.ToString("d"));
            fResult = FVqDde32.VISICOMMAND(iCmd);
            if (fResult != 0) MessageBox.Show("Error in the VisiQuick link: " + FVqDde32.VISIGETERRORSTR(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            return fResult;
        }

        public int VqSearch(IntPtr PrevWnd, String PatID, int Flags, int Index, String Elm, out String Rt) {
            Rt = "";
            // var
            String iCmd;
            int fResult = this.Connect(PrevWnd);
            if (fResult != 0) return fResult;


            // The search result comes back through VISIGETERRORSTR, which is read only on success.
            // On failure Rt stays empty and no message is shown.
            iCmd = string.Format("%VQCMD%=searchphotos|100~{0}|10~{1}|11~{2}|201~{3}", FldValue(PatID), Flags, Index, FldValue(Elm));
            fResult = FVqDde32.VISICOMMAND(iCmd);
            if (fResult == 0) Rt = FVqDde32.VISIGETERRORSTR();

            return fResult;

        }

        public int VqSearchPhotoIDs(IntPtr PrevWnd, String PatID, int Flags, int Index, String Elm, out String Rt) {
            Rt = "";
            // var
            String iCmd;
            int fResult = this.Connect(PrevWnd);
            if (fResult != 0) return fResult;


            // Uses the same field layout as VqSearch; only the verb differs.
            iCmd = string.Format("%VQCMD%=searchphotoids|100~{0}|10~{1}|11~{2}|201~{3}", FldValue(PatID), Flags, Index, FldValue(Elm));
            fResult = FVqDde32.VISICOMMAND(iCmd);
            if (fResult == 0) Rt = FVqDde32.VISIGETERRORSTR();

            return fResult;

        }

        public String VqSearchTStatus(String PatID) {
            String Rt = "";

            // var
            String iCmd;
            int fResult;
            // Does not connect on its own. Without a link it returns an empty string, which is
            // also what the caller gets when the command fails.
            if (!this.Connected()) return Rt;

            // The Index field is fixed at 1.
            iCmd = string.Format("%VQCMD%=searchtstatus|100~{0}|11~{1}", FldValue(PatID), 1);
            fResult = FVqDde32.VISICOMMAND(iCmd);
            if (fResult == 0) Rt = FVqDde32.VISIGETERRORSTR();

            return Rt;
        }

        public int VqGetImageFullIdCopyData(IntPtr Wnd, int Index, int SessID, String PatID, String PhID) {

            int Result = 0;
            // var
            String iCmd;
            // Without a link this returns 0 without sending anything, which is the same value a
            // successful command returns.
            if (!this.Connected()) return Result;


            // Fields 12 to 16 carry the window handle as a decimal number, then 0, 0, 100 and 100
            // (the value of PatIdFld); the photo id goes in 201.
            iCmd = string.Format("%VQCMD%=getimage|100~{0}|10~{1}|11~{2}|12~{3}|13~{4}|14~{5}|15~{6}|16~{7}|201~{8}", FldValue(PatID), 3, Index, Wnd, 0, 0, PatIdFld, PatIdFld, FldValue(PhID));
            Result = FVqDde32.VISICOMMAND(iCmd);
            if (Result != 0) iCmd = FVqDde32.VISIGETERRORSTR();

            return Result;

        }

        public int VqGetImage(IntPtr Wnd, int Flags, int Index, Rectangle rect, String PatID, String Elm) {

            int Result = 0;
            // var
            String iCmd;
            // As in the other non-connecting methods, 0 is returned without sending when there is
            // no link.
            if (!this.Connected()) return Result;

            // System.Drawing's Right and Bottom are Left+Width and Top+Height, so Rectangle(10,
            // 20, 100, 50) sends 13~10|14~20|15~110|16~70.
            iCmd = string.Format("%VQCMD%=getimage|100~{0}|10~{1}|11~{2}|12~{3}|13~{4}|14~{5}|15~{6}|16~{7}|201~{8}", FldValue(PatID), Flags, Index, Wnd, rect.Left, rect.Top, rect.Right, rect.Bottom, FldValue(Elm));
            Result = FVqDde32.VISICOMMAND(iCmd);
            if (Result != 0) iCmd = FVqDde32.VISIGETERRORSTR();

            return Result;
        }

        public int VqSelectImages(IntPtr Wnd, int Flags, int Index, String PatID, String Msg) {

            int Result = 0;
            // var
            String iCmd;
            if (!this.Connected()) return Result;


            // Field 13 carries the Msg text instead of a number, after FldValue has replaced its
            // separators with spaces.
            iCmd = string.Format("%VQCMD%=selectimages|100~{0}|10~{1}|11~{2}|12~{3}|13~{4}", FldValue(PatID), Flags, Index, Wnd, FldValue(Msg));
            Result = FVqDde32.VISICOMMAND(iCmd);
            if (Result != 0) iCmd = FVqDde32.VISIGETERRORSTR();

            return Result;

        }

        public int VqGetXRayInfo(out String Rt) {

            int Result = 0;
            // var
            String iCmd;
            Rt = "";
            if (!this.Connected()) return Result;

            // This is the only command sent without any fields; its reply text is read from
            // VISIGETERRORSTR on success.
            iCmd = "%VQCMD%=getxrayinfo";
            Result = FVqDde32.VISICOMMAND(iCmd);
            if (Result == 0) Rt = FVqDde32.VISIGETERRORSTR();

            return Result;
        }
    }
}
