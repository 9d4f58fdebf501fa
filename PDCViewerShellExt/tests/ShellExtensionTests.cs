/*
 * Checks the shell extension by writing throwaway files under the temp folder and passing them
 * through the handlers' public Explorer calls and through the readers directly. Keystore files are
 * written with BinaryFormatter, optionally followed by PNG bytes, which is the layout ReadKeystore
 * reads back; .pdc files are a text header, a blank line, then other bytes. Each test builds its
 * own uniquely named files, so tests share no state.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using PDCViewerShellExt;
using PDCViewerShellExt.Handlers;
using PDCViewerShellExt.PDCFileUtils;
using SharpShell.SharpInfoTipHandler;
using SharpShell.SharpPropertySheet;
using Xunit;

namespace PDCViewerShellExt.Tests
{
    public class ShellExtensionTests
    {
        static string NewPath(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        }

        // A keystore with one licence record, followed by the splash image's bytes when there are any.
        static string WriteKeystore(string extension, string serverURL, byte[] splash)
        {
            KeystoreLLVs keystore = new KeystoreLLVs();
            keystore.records.Add(new KeystoreLLVs.LLVLicense { UserName = "alice", PublisherName = "Velrito", ServerURL = serverURL });
            string path = NewPath(extension);
            using (FileStream file = File.Create(path))
            {
                new BinaryFormatter().Serialize(file, keystore);
                // An empty array writes nothing, leaving the stream at its end after the keystore
                // so the reader finds no splash image.
                file.Write(splash, 0, splash.Length);
            }
            return path;
        }

        /// <summary>
        /// A 4 × 3 image lets tests tell the splash read back from any other bitmap by its size.
        /// </summary>
        static byte[] Png()
        {
            using (Bitmap splash = new Bitmap(4, 3))
            using (MemoryStream png = new MemoryStream())
            {
                splash.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        static string WritePdc()
        {
            string path = NewPath(".pdc");
            // The reader must stop at the blank line, before the PDF marker and the non-text bytes
            // 0, 0xFF and a newline.
            File.WriteAllBytes(path, Encoding.UTF8.GetBytes("PDC\nReport\n\n%PDF-1.4\n").Concat(new byte[] { 0, 0xFF, 0x0A }).ToArray());
            return path;
        }

        static string[] Details(SharpPropertyPage page)
        {
            // Single throws unless the page holds exactly one details control, so each use also
            // checks the page's layout.
            return page.Controls.OfType<LLVPreviewHandlerControl>().Single().txtPreview.Lines;
        }

        [Fact]
        public void InfoTipAndNameTakeTheNotSupportedBranchUnderTheStandIn()
        {
            PDCInfoTipHandler handler = new PDCInfoTipHandler();
            string llv = WriteKeystore(".llv", null, Png());

            Assert.NotEmpty(handler.GetInfoTip(llv, RequestedInfoType.InfoTip, false));
            // The .llv file's info tip and the .pdc file's name must match what a .txt path gets,
            // so these files get no file-specific text.
            Assert.Equal(handler.GetInfoTip("notes.txt", RequestedInfoType.InfoTip, false), handler.GetInfoTip(llv, RequestedInfoType.InfoTip, false));
            Assert.Equal(handler.GetInfoTip("notes.txt", RequestedInfoType.Name, false), handler.GetInfoTip(WritePdc(), RequestedInfoType.Name, false));
        }

        [Fact]
        public void PreviewTakesTheNotSupportedBranchUnderTheStandIn()
        {
            LLVPreviewHandlerControl llv = (LLVPreviewHandlerControl)new LLVPreviewHandler().Preview(WriteKeystore(".llv", null, Png()));
            LLVPreviewHandlerControl txt = (LLVPreviewHandlerControl)new LLVPreviewHandler().Preview("notes.txt");

            // Only one text line comes back, identical to the .txt path's, and the splash picture
            // keeps its hidden default.
            Assert.Single(llv.txtPreview.Lines);
            Assert.Equal(txt.txtPreview.Lines, llv.txtPreview.Lines);
            Assert.False(llv.pictSplash.Visible);
        }

        [Fact]
        public void PropertySheetShowsOnePageWithTheFilesDetails()
        {
            SharpPropertyPage page = new PDCViewerPropertySheet().AddPages(new[] { WriteKeystore(".llv", null, Png()) }).Single();

            Assert.IsType<PDCPropertyPage>(page);
            Assert.Contains("[UserName, alice]", Details(page));
            Assert.Equal(new Size(4, 3), page.Controls.OfType<LLVPreviewHandlerControl>().Single().pictSplash.Image.Size);
            // Of the .pdc file only the two lines before the blank line appear.
            Assert.Equal(new[] { "PDC", "Report" }, Details(new PDCViewerPropertySheet().AddPages(new[] { WritePdc() }).Single()));
        }

        [Fact]
        public void PropertySheetIsShownForExactlyOneFileOfTheThreeExtensionsInAnyCase()
        {
            // The upper-case extension checks that the sheet matches extensions regardless of
            // case.
            string llw = WriteKeystore(".LLW", null, new byte[0]);

            Assert.Contains("[PublisherName, Velrito]", Details(new PDCViewerPropertySheet().AddPages(new[] { llw }).Single()));
            // Two selected files give no pages, and AddPages turns a missing sheet into an empty
            // sequence rather than null.
            Assert.Empty(new PDCViewerPropertySheet().AddPages(new[] { llw, WritePdc() }));
            Assert.Empty(new PDCViewerPropertySheet().AddPages(new[] { "notes.txt" }));
        }

        [Fact]
        public void LLVReaderTakesTheSplashAfterTheKeystoreOnlyWhenThereIsOne()
        {
            Bitmap splashImage = null;
            PDCReaderUtils.ReadLLVFile(WriteKeystore(".llv", null, Png()), ref splashImage);
            Assert.Equal(new Size(4, 3), splashImage.Size);

            // The handed-in bitmap must come back as the same object, since with no bytes after
            // the keystore the reader never assigns splashImage.
            Bitmap handedIn = new Bitmap(1, 1);
            splashImage = handedIn;
            PDCReaderUtils.ReadLLVFile(WriteKeystore(".llv", null, new byte[0]), ref splashImage);
            Assert.Same(handedIn, splashImage);
        }

        [Fact]
        public void LLWReaderTellsWhetherARecordNamesAServerToLogInTo()
        {
            bool bLogin = false;
            Assert.Contains("[ServerURL, https://licences.example]", PDCReaderUtils.ReadLLVFile(WriteKeystore(".llw", "https://licences.example", new byte[0]), ref bLogin));
            Assert.True(bLogin);

            // An empty ServerURL counts as none, because the check uses string.IsNullOrEmpty;
            // bLogin goes from true to false.
            PDCReaderUtils.ReadLLVFile(WriteKeystore(".llw", "", new byte[0]), ref bLogin);
            Assert.False(bLogin);
        }

        [Fact]
        public void PDCReaderGivesTheHeaderLinesBeforeTheDocument()
        {
            Assert.Equal(new[] { "PDC", "Report" }, PDCReaderUtils.ReadPDC_OLD(WritePdc(), null));
        }

        [Fact]
        public void MachineIDIsTheVolumeSerialInHex()
        {
            // Eight upper-case hex digits come from formatting the volume serial with "X8",
            // zero-padded.
            Assert.Matches("^[0-9A-F]{8}$", PDCReaderUtils.GetHexMachineID(Path.GetTempPath()));
        }
    }
}
