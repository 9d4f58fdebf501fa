/*
 * Opens a PDF named on the command line and shows one page, rendered to PNG bytes at the picture
 * box's size, in a window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SyriNia;

// The calling program's part: SyriNiaExample file.pdf [password] [page]
// shows that page of the PDF, as the component renders it, in a window.
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Form window = new Form { Text = "SyriNia - " + args[0], ClientSize = new Size(612, 792) };
        PictureBox picture = new PictureBox { Dock = DockStyle.Fill };
        window.Controls.Add(picture);
        // Rendering waits for Shown so the docked picture box already has its client-area size.
        window.Shown += delegate
        {
            PDCCOMRendPlus renderer = new PDCCOMRendPlus();
            if (renderer.InitFoxitRenderer(AppDomain.CurrentDomain.BaseDirectory))
            {
                byte[] pdf = File.ReadAllBytes(args[0]);
                if (renderer.LoadDocumentFromMemoryStream(pdf, pdf.Length, args.Length > 1 ? args[1] : "") != 0)
                {
                    // The page argument is one-based and becomes a zero-based index below, so page
                    // 1 renders index 0.
                    int page = args.Length > 2 ? int.Parse(args[2]) : 1;
                    byte[] png = renderer.RenderPageToBitmap(0, page - 1, picture.Width, picture.Height, false, false);
                    // A result of two bytes or fewer carries no image, as a failed render returns
                    // two bytes.
                    if (png.Length > 2)
                    {
                        picture.Image = new Bitmap(new MemoryStream(png));
                    }
                }
                renderer.CloseDocument();
            }
        };
        Application.Run(window);
    }
}
