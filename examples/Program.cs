/*
 * Runs one imaging-link session from the command line: it parses the patient and tooth arguments,
 * then sends each request through a single TVisiQuickLink and prints each result code. The first
 * VqStart registers the patient; the second adds an X-ray photo for the tooth positions. The photo
 * id used by VqGetImageFullIdCopyData is taken from the VqSearchPhotoIDs reply, so those two calls
 * must stay in this order. The session ends with Disconnect.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace Test_CS {
    /// <summary>
    /// Drives the imaging program as a practice program would: one patient, one X-ray photo of the
    /// given tooth positions, then each search and image call once.
    /// Arguments: patient id, first name, last name, birth date (yyyy-MM-dd), tooth positions.
    /// </summary>
    static class Program {
        static void Main(String[] args) {
            // var
            String PatID = args[0], TPos = args[4], Rt;
            // The parse is exact and culture-independent: "1980-05-01" parses, but "1980-5-1" or
            // "01-05-1980" throws FormatException.
            DateTime DateOfBirth = DateTime.ParseExact(args[3], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            TVisiQuickLink Link = new TVisiQuickLink();
            int fResult;

            // Adds the patient only: the tooth field is empty, and nphf_newpat is passed with
            // npi_defaultview.
            fResult = Link.VqStart(IntPtr.Zero, false, PatID, args[1], args[2], DateOfBirth, "F", "Main Street 1", "1000 AA", "Amsterdam", "NL", "020 1234567", "", "patient@example.com", "", "", "", TVisiQuickLink.nphf_newpat, TVisiQuickLink.npi_defaultview, 0);
            Console.WriteLine("VqStart (new patient) {0}", fResult);
            // Passing true with TPos, flag 0 and nphi_acqxray asks for a new X-ray photo of those
            // tooth positions for the same patient.
            fResult = Link.VqStart(IntPtr.Zero, true, PatID, args[1], args[2], DateOfBirth, "F", "Main Street 1", "1000 AA", "Amsterdam", "NL", "020 1234567", "", "patient@example.com", "", "", TPos, 0, TVisiQuickLink.nphi_acqxray, 0);
            Console.WriteLine("VqStart (new X-ray photo) {0}", fResult);
            fResult = Link.VqStartSimple(IntPtr.Zero, PatID, args[1], args[2], DateOfBirth);
            Console.WriteLine("VqStartSimple {0}", fResult);
            fResult = Link.VqSearch(IntPtr.Zero, PatID, 0, TVisiQuickLink.spii_Keyword, TPos, out Rt);
            Console.WriteLine("VqSearch {0} {1}", fResult, Rt);
            fResult = Link.VqSearchPhotoIDs(IntPtr.Zero, PatID, 0, TVisiQuickLink.spii_Keyword, TPos, out Rt);
            Console.WriteLine("VqSearchPhotoIDs {0} {1}", fResult, Rt);
            // The reply is a '|'-separated id list, oldest first per the tests, so this takes the
            // oldest matching photo. An empty reply splits to one empty string, giving "" instead
            // of an exception.
            String PhID = Rt.Split('|')[0];
            Console.WriteLine("VqSearchTStatus {0}", Link.VqSearchTStatus(PatID));
            fResult = Link.VqGetImage(IntPtr.Zero, TVisiQuickLink.gif_fullimage, TVisiQuickLink.gii_paintrect, new Rectangle(10, 20, 100, 50), PatID, TPos);
            Console.WriteLine("VqGetImage {0}", fResult);
            fResult = Link.VqGetImageFullIdCopyData(IntPtr.Zero, TVisiQuickLink.gii_copydata, 0, PatID, PhID);
            Console.WriteLine("VqGetImageFullIdCopyData {0}", fResult);
            fResult = Link.VqSelectImages(IntPtr.Zero, 0, 0, PatID, "Select the images");
            Console.WriteLine("VqSelectImages {0}", fResult);
            fResult = Link.VqGetXRayInfo(out Rt);
            Console.WriteLine("VqGetXRayInfo {0} {1}", fResult, Rt);
            Link.Disconnect();
            Console.WriteLine("Disconnect");
        }
    }
}
