/*
 * Builds one property page by picking a reader from the path's extension, ignoring case, then puts
 * the lines, plus an .llv file's splash image, into an LLVPreviewHandlerControl that fills the
 * page. Any path that is neither .llv nor .llw is read as an old .pdc header.
 */
using PDCViewerShellExt.Handlers;
using PDCViewerShellExt.PDCFileUtils;
using SharpShell.SharpPropertySheet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PDCViewerShellExt
{
    /// <summary>
    /// The property page of a .pdc, .llv or .llw file: the same details as the preview pane shows.
    /// </summary>
    public class PDCPropertyPage : SharpPropertyPage
    {
        public PDCPropertyPage(string path)
        {
            LLVPreviewHandlerControl details = new LLVPreviewHandlerControl();
            List<string> lines;
            if (path.EndsWith(".llv", StringComparison.OrdinalIgnoreCase))
            {
                // ReadLLVFile only replaces this value when bytes follow the keystore, so
                // otherwise the null check below sees the value set here.
                Bitmap splashImage = BitmapHolder.Placeholder;
                lines = PDCReaderUtils.ReadLLVFile(path, ref splashImage);
                if (splashImage != null)
                {
                    details.pictSplash.Image = splashImage;
                    details.pictSplash.Visible = true;
                }
            }
            else if (path.EndsWith(".llw", StringComparison.OrdinalIgnoreCase))
            {
                bool bLogin = false;
                lines = PDCReaderUtils.ReadLLVFile(path, ref bLogin);
            }
            else
            {
                lines = PDCReaderUtils.ReadPDC_OLD(path, PathListHolder.PathList);
            }
            details.txtPreview.Lines = lines.ToArray();
            details.Dock = DockStyle.Fill;
            Controls.Add(details);
        }
    }
}
