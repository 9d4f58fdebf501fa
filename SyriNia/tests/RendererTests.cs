/*
 * Exercises the renderer on a PDF built in memory: loading, rendering to PNG bytes and closing
 * through PDCCOMRendPlus, rendering a caller-held page through LorromexFoxitRenderer, and the
 * error dialogs that bad input raises. Dialog tests run the failing call while a timer finds and
 * closes the owned message box, so the call can return.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using SyriNia;
using Xunit;

namespace SyriNia.Tests
{
    public class RendererTests
    {
        // A 200 x 100 pt page: a line of text, and a black rectangle from (20, 10) to (80, 50).
        static byte[] WritePdf()
        {
            // The rectangle operands are x 20, y 10, width 60, height 40, filled black after the
            // rg colour change.
            string content = "BT /F1 12 Tf 10 80 Td (SyriNia) Tj ET 0 0 0 rg 20 10 60 40 re f";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                // The text is all ASCII, so the builder's length equals the byte offset the xref
                // table needs.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The table starts at object 0, whose fixed free entry precedes the five objects, so
            // it and /Size both count six.
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            // Each offset is zero-padded to ten digits to keep every xref entry the same fixed
            // width.
            offsets.ForEach(offset => pdf.Append(offset.ToString("D10")).Append(" 00000 n \n"));
            // startxref points at the byte where the xref keyword begins.
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        // Runs the call with a shown form as the foreground window, and closes the dialog that the call
        // opens over it; returns the dialog's caption and message, or null when none came up.
        static string DialogDuring(Action call)
        {
            using (Form owner = new Form())
            using (Timer timer = new Timer { Interval = 200 })
            {
                string seen = null;
                owner.Show();
                Application.DoEvents();
                timer.Tick += delegate
                {
                    // Only a form owned by the test's window counts, so other open forms are
                    // ignored.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Owner == owner);
                    if (dialog != null)
                    {
                        seen = dialog.Text + ": " + dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                        dialog.Close();
                    }
                };
                timer.Start();
                // The call blocks while its modal dialog runs a message loop, which still delivers
                // these ticks every 200 ms.
                call();
                return seen;
            }
        }

        [Fact]
        public void LoadsRendersAndClosesADocument()
        {
            PDCCOMRendPlus renderer = new PDCCOMRendPlus();
            Assert.True(renderer.InitFoxitRenderer(AppDomain.CurrentDomain.BaseDirectory));
            byte[] pdf = WritePdf();
            Assert.NotEqual(0, renderer.LoadDocumentFromMemoryStream(pdf, pdf.Length, ""));

            using (Bitmap page = new Bitmap(new MemoryStream(renderer.RenderPageToBitmap(0, 0, 200, 100, false, false))))
            {
                Assert.Equal(new Size(200, 100), page.Size);
                // With 200 × 100 pixels for 200 × 100 points and PDF y pointing up, pixel (50, 70)
                // is page point (50, 30), inside the rectangle; (150, 70) lies right of both the
                // rectangle and the text.
                Assert.True(page.GetPixel(50, 70).GetBrightness() < 0.2f);
                Assert.Equal(Color.White.ToArgb(), page.GetPixel(150, 70).ToArgb());
            }

            renderer.CloseDocument();
            // After closing, the stored stream pointer is cleared and a render returns only two
            // bytes.
            Assert.Equal(IntPtr.Zero, renderer.pFoxitByteStreamFixed);
            Assert.Equal(2, renderer.RenderPageToBitmap(0, 0, 200, 100, false, false).Length);
        }

        // The caller's own page stays open after it is rendered.
        [Fact]
        public void RendersTheCallersPageAndGivesItsSizeInPixels()
        {
            LorromexFoxitRenderer renderer = new LorromexFoxitRenderer();
            byte[] pdf = WritePdf();
            // The PDF is copied to unmanaged memory, freed only after the page and document are
            // closed.
            IntPtr stream = Marshal.AllocHGlobal(pdf.Length);
            Marshal.Copy(pdf, 0, stream, pdf.Length);
            int page = LorromexFoxitRenderer.FPDF_LoadPage(renderer.LoadDocumentFromMemoryStream(stream, pdf.Length, ""), 0);
            renderer.RenderPageToBitmap(page, 0, 200, 100, false, false).Dispose();

            // 266 and 133 equal 200 and 100 points times 96/72, truncated.
            Assert.Equal(266, renderer.GetPageWidthPx(new IntPtr(page)));
            Assert.Equal(133, renderer.GetPageHeightPx(new IntPtr(page)));
            LorromexFoxitRenderer.FPDF_ClosePage(page);
            renderer.CloseDocument();
            Marshal.FreeHGlobal(stream);
        }

        [Fact]
        public void ShowsTheErrorDialogForAFileThatIsNotAPdf()
        {
            PDCCOMRendPlus renderer = new PDCCOMRendPlus();
            renderer.InitFoxitRenderer(AppDomain.CurrentDomain.BaseDirectory);
            byte[] text = Encoding.ASCII.GetBytes("not a PDF");
            // Starting at -1 proves that the load really returned 0 instead of leaving the
            // variable untouched.
            int document = -1;

            string dialog = DialogDuring(() => document = renderer.LoadDocumentFromMemoryStream(text, text.Length, ""));

            Assert.Equal(0, document);
            Assert.StartsWith("Error: Failed to load document in compatibility rendering mode. Error 3", dialog);
        }

        [Fact]
        public void ShowsTheErrorDialogForAPageThatDoesNotExist()
        {
            PDCCOMRendPlus renderer = new PDCCOMRendPlus();
            renderer.InitFoxitRenderer(AppDomain.CurrentDomain.BaseDirectory);
            byte[] pdf = WritePdf();
            renderer.LoadDocumentFromMemoryStream(pdf, pdf.Length, "");
            byte[] result = null;

            string dialog = DialogDuring(() => result = renderer.RenderPageToBitmap(0, 5, 200, 100, false, false));

            Assert.Equal(2, result.Length);
            // Page index 5 is reported as page 6, since the message counts pages from one.
            Assert.StartsWith("Error: Failed to load document page 6", dialog);
            renderer.CloseDocument();
        }
    }
}
