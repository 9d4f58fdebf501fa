// Stand-in for the SharpShell library (not served here), holding only what PDCViewerShellExt's handlers use.
// Explorer's part, which the real library plays over COM, is one public call per handler: it hands the
// handler the selected file(s) and takes its result.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        ClassOfExtension
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string displayName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PreviewHandlerAttribute : Attribute
    {
        public bool DisableLowILProcessIsolation { get; set; }
    }
}

namespace SharpShell.SharpInfoTipHandler
{
    public enum RequestedInfoType
    {
        InfoTip,
        Name
    }

    public abstract class SharpInfoTipHandler
    {
        protected string SelectedItemPath { get; private set; }

        protected abstract string GetInfo(RequestedInfoType infoType, bool singleLine);

        /// <summary>Explorer's call: the info of the given type for the file under the pointer.</summary>
        public string GetInfoTip(string selectedItemPath, RequestedInfoType infoType, bool singleLine)
        {
            SelectedItemPath = selectedItemPath;
            return GetInfo(infoType, singleLine);
        }
    }
}

namespace SharpShell.SharpPreviewHandler
{
    public class PreviewHandlerControl : UserControl
    {
    }

    public abstract class SharpPreviewHandler
    {
        protected string SelectedFilePath { get; private set; }

        protected abstract PreviewHandlerControl DoPreview();

        /// <summary>Explorer's call: the control that the preview pane shows for the selected file.</summary>
        public PreviewHandlerControl Preview(string selectedFilePath)
        {
            SelectedFilePath = selectedFilePath;
            return DoPreview();
        }
    }
}

namespace SharpShell.SharpPropertySheet
{
    public class SharpPropertyPage : UserControl
    {
    }

    public abstract class SharpPropertySheet
    {
        protected IEnumerable<string> SelectedItemPaths { get; private set; }

        protected abstract bool CanShowSheet();

        protected abstract IEnumerable<SharpPropertyPage> CreatePages();

        /// <summary>Explorer's call: the pages that the property sheet of the selected files shows, none when it can't show one.</summary>
        public IEnumerable<SharpPropertyPage> AddPages(IEnumerable<string> selectedItemPaths)
        {
            SelectedItemPaths = selectedItemPaths;
            return (CanShowSheet() ? CreatePages() : null) ?? new SharpPropertyPage[0];
        }
    }
}
