using System;
using System.Drawing;
using System.Windows.Forms;
using PDCViewerShellExt;
using PDCViewerShellExt.Handlers;
using SharpShell.SharpInfoTipHandler;
using SharpShell.SharpPropertySheet;

// Explorer's part for one file: ExplorerExample file.llv
// prints the info tip and the Name, then shows the preview pane's control and the property sheet's pages.
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        PDCInfoTipHandler infoTip = new PDCInfoTipHandler();
        Console.WriteLine("Info tip: " + infoTip.GetInfoTip(args[0], RequestedInfoType.InfoTip, false));
        Console.WriteLine("Name: " + infoTip.GetInfoTip(args[0], RequestedInfoType.Name, false));

        Form window = new Form { Text = "Explorer - " + args[0], ClientSize = new Size(860, 420) };
        FlowLayoutPanel panes = new FlowLayoutPanel { Dock = DockStyle.Fill };
        window.Controls.Add(panes);
        Control preview = new LLVPreviewHandler().Preview(args[0]);
        panes.Controls.Add(preview);
        foreach (SharpPropertyPage page in new PDCViewerPropertySheet().AddPages(new[] { args[0] }))
        {
            page.Size = preview.Size;
            panes.Controls.Add(page);
        }
        Application.Run(window);
    }
}
