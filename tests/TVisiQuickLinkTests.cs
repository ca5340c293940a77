/*
 * Tests each TVisiQuickLink request through xUnit facts. xUnit builds a new class instance per
 * test, so each test gets its own Link, and Dispose disconnects it afterwards. Patients persist
 * for the whole process, so each test uses its own patient ids to keep counts and ids from mixing.
 * The helpers StartPhoto, Search and PhotoIDs wrap the long calls. Search and PhotoIDs assert a
 * zero result code before returning the reply text.
 */
using System;
using System.Drawing;
using Xunit;

namespace Test_CS {
    // The stand-in keeps one store per process: each test uses its own patient ids.
    public class TVisiQuickLinkTests : IDisposable {
        readonly TVisiQuickLink Link = new TVisiQuickLink();
        static readonly DateTime BirthDate = new DateTime(1980, 5, 1);

        public void Dispose() {
            Link.Disconnect();
        }

        /// <summary>
        /// Returns the result code without asserting it, so some tests ignore it. Index selects the
        /// photo kind, and XrayBtnIndex is later reported by VqGetXRayInfo.
        /// </summary>
        int StartPhoto(String PatID, String TPos, int Index, int XrayBtnIndex) {
            return Link.VqStart(IntPtr.Zero, true, PatID, "Ann", "Smith", BirthDate, "F", "Main St 1", "1000", "Town", "NL", "", "", "", "", "", TPos, 0, Index, XrayBtnIndex);
        }

        /// <summary>
        /// The reply is read as the number of matching photos: "0" for a patient with none, and "2"
        /// when the empty Elm matches both photos.
        /// </summary>
        String Search(String PatID, String Elm) {
            // var
            String Rt;
            Assert.Equal(0, Link.VqSearch(IntPtr.Zero, PatID, 0, TVisiQuickLink.spii_Keyword, Elm, out Rt));
            return Rt;
        }

        /// <summary>
        /// Returns matching photo ids joined by '|'.
        /// </summary>
        String PhotoIDs(String PatID, String Elm) {
            // var
            String Rt;
            Assert.Equal(0, Link.VqSearchPhotoIDs(IntPtr.Zero, PatID, 0, TVisiQuickLink.spii_Keyword, Elm, out Rt));
            return Rt;
        }

        [Fact]
        public void ConnectKeepsOneLinkAndReconnectsAfterDisconnect() {
            Assert.Equal(0, Link.Connect(IntPtr.Zero));
            // A second Connect on a live link still returns 0.
            Assert.Equal(0, Link.Connect(IntPtr.Zero));
            Assert.True(Link.Connected());
            Link.Disconnect();
            Assert.False(Link.Connected());
            // After Disconnect, a request reconnects on its own, as the following Connected check
            // shows.
            Assert.Equal(0, Link.VqStartSimple(IntPtr.Zero, "link-1", "Ann", "Smith", BirthDate));
            Assert.True(Link.Connected());
        }

        [Fact]
        public void VqStartNewPatientIsFound() {
            Assert.Equal(0, Link.VqStart(IntPtr.Zero, false, "start-1", "Ann", "Smith", BirthDate, "F", "Main St 1", "1000", "Town", "NL", "", "", "", "", "", "", TVisiQuickLink.nphf_newpat, TVisiQuickLink.npi_defaultview, 0));
            Assert.Equal("0", Search("start-1", ""));
        }

        [Fact]
        public void VqStartNewPhotoIsFoundByTooth() {
            Assert.Equal(0, StartPhoto("photo-1", "11 12", TVisiQuickLink.nphi_acqxray, 0));
            // Tooth positions separated by a space are matched one by one, so "12" finds the photo
            // of "11 12".
            Assert.Equal("1", Search("photo-1", "12"));
            // A '|' between the tooth positions stays within the tooth field.
            Assert.Equal(0, StartPhoto("photo-2", "21|22", TVisiQuickLink.nphi_acqxray, 0));
            Assert.Equal("1", Search("photo-2", "22"));
        }

        [Fact]
        public void VqStartSimpleStoresThePatient() {
            Assert.Equal(0, Link.VqStartSimple(IntPtr.Zero, "simple-1", "Bob", "Jones", BirthDate));
            Assert.Equal("0", Search("simple-1", ""));
        }

        [Fact]
        public void VqSearchMatchesByToothOrAll() {
            // Result codes are ignored here. "21" matches only the second photo, "31" matches
            // none, and "" counts both.
            StartPhoto("search-1", "11,12", TVisiQuickLink.nphi_acqvideo, 0);
            StartPhoto("search-1", "21", TVisiQuickLink.nphi_acqvideo, 0);
            Assert.Equal("1", Search("search-1", "21"));
            Assert.Equal("0", Search("search-1", "31"));
            Assert.Equal("2", Search("search-1", ""));
        }

        [Fact]
        public void VqSearchPhotoIDsListsMatchesOldestFirst() {
            StartPhoto("ids-1", "11", TVisiQuickLink.nphi_acqvideo, 0);
            StartPhoto("ids-1", "11 21", TVisiQuickLink.nphi_acqvideo, 0);
            String[] ids = PhotoIDs("ids-1", "11").Split('|');
            Assert.Equal(2, ids.Length);
            // Ids are consecutive: the second photo's id is exactly one more than the first. Only
            // that second photo carries tooth 21.
            Assert.Equal(int.Parse(ids[0]) + 1, int.Parse(ids[1]));
            Assert.Equal(ids[1], PhotoIDs("ids-1", "21"));
        }

        [Fact]
        public void VqSearchTStatusGivesTheToothMask() {
            StartPhoto("tstatus-1", "11 48", TVisiQuickLink.nphi_acqxray, 0);
            StartPhoto("tstatus-1", "21", TVisiQuickLink.nphi_acqxray, 0);
            // The expected value combines the teeth of both photos of this patient into one mask
            // string.
            Assert.Equal("2147483905", Link.VqSearchTStatus("tstatus-1"));
        }

        [Fact]
        public void VqGetImageFindsAPhotoOfTheTooth() {
            StartPhoto("image-1", "36", TVisiQuickLink.nphi_acqxray, 0);
            Rectangle rect = new Rectangle(10, 20, 100, 50);
            Assert.Equal(0, Link.VqGetImage(IntPtr.Zero, TVisiQuickLink.gif_fullimage, TVisiQuickLink.gii_paintrect, rect, "image-1", "36"));
            // No photo exists for tooth 37, so a nonzero code is expected.
            Assert.NotEqual(0, Link.VqGetImage(IntPtr.Zero, TVisiQuickLink.gif_fullimage, TVisiQuickLink.gii_paintrect, rect, "image-1", "37"));
        }

        [Fact]
        public void VqGetImageFullIdCopyDataFindsThePhotoById() {
            StartPhoto("copy-1", "11", TVisiQuickLink.nphi_acqxray, 0);
            StartPhoto("copy-1", "12", TVisiQuickLink.nphi_acqxray, 0);
            String[] ids = PhotoIDs("copy-1", "").Split('|');
            Assert.Equal(0, Link.VqGetImageFullIdCopyData(IntPtr.Zero, TVisiQuickLink.gii_copydata, 0, "copy-1", ids[0]));
            // "0" was not returned as an id for this patient, so the lookup must fail.
            Assert.NotEqual(0, Link.VqGetImageFullIdCopyData(IntPtr.Zero, TVisiQuickLink.gii_copydata, 0, "copy-1", "0"));
        }

        [Fact]
        public void VqSelectImagesSucceedsForAStoredPatient() {
            StartPhoto("select-1", "11", TVisiQuickLink.nphi_acqxray, 0);
            Assert.Equal(0, Link.VqSelectImages(IntPtr.Zero, 0, 0, "select-1", "Pick the images"));
        }

        [Fact]
        public void VqGetXRayInfoDescribesTheNewestXRay() {
            // var
            String Rt;
            // Button index 2 shows up as "600~2". The newer video photo at the next call is not an
            // X-ray, so the info still describes this one.
            StartPhoto("xray-1", "11 12", TVisiQuickLink.nphi_acqxray, 2);
            StartPhoto("xray-1", "13", TVisiQuickLink.nphi_acqvideo, 0);
            String id = PhotoIDs("xray-1", "11");
            Assert.Equal(0, Link.VqGetXRayInfo(out Rt));
            // The reply holds key~value pairs joined by '|': photo id, patient id, tooth positions
            // and button index.
            Assert.Equal("200~" + id + "|100~xray-1|201~11 12|600~2", Rt);
        }

        [Fact]
        public void SearchForAPatientNeverStartedFails() {
            // var
            String Rt;
            // A patient that was never started gives a nonzero code even with spii_All, and Rt
            // comes back empty.
            Assert.NotEqual(0, Link.VqSearch(IntPtr.Zero, "never-1", 0, TVisiQuickLink.spii_All, "", out Rt));
            Assert.Equal("", Rt);
        }

        [Fact]
        public void WithNoLinkTStatusAndGetImageDoNotConnect() {
            Assert.Equal("", Link.VqSearchTStatus("nolink-1"));
            // Without a link, VqSearchTStatus returns "" and VqGetImage returns 0. Neither call
            // opens a connection.
            Assert.Equal(0, Link.VqGetImage(IntPtr.Zero, 0, TVisiQuickLink.gii_paintrect, new Rectangle(0, 0, 1, 1), "nolink-1", ""));
            Assert.False(Link.Connected());
        }
    }
}
