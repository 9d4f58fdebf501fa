/*
 * Registers COM shell handlers for .llv, .pdc and .llw files: a tooltip handler and a preview-pane
 * handler, plus a Win32 import for volume information. Both handlers pick a reader by file ending,
 * pass the path to PDCReaderUtils and show the lines it returns. The tooltip joins them into one
 * string, and the preview puts them into text box rows. Both pass the shared placeholder bitmap
 * and path list from the static holders on unchanged. Exceptions inside the reading blocks are
 * caught and shown as text instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using SharpShell.Attributes;
using SharpShell.SharpInfoTipHandler;
using SharpShell.SharpPreviewHandler;
using SharpShell.SharpPropertySheet;
using PDCViewerShellExt.PDCFileUtils;
using System.Security.Cryptography;
[assembly: AssemblyVersion("3.0.2.10")]
[assembly: AssemblyDescription("Velrito File Shell extension")]
[assembly: AssemblyTitle("PDCViewerShellExt")]

namespace PDCViewerShellExt.Handlers
{
    public static class NativeMethods
    {
        /// <summary>
        /// Win32 call that reports a volume's label, serial number, maximum component length, flags
        /// and file system name for a root path; the two buffer sizes are counted in characters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        public static extern long GetVolumeInformation
        (
          string PathName,
          StringBuilder VolumeNameBuffer,
          UInt32 VolumeNameSize,
          ref UInt32 VolumeSerialNumber,
          ref UInt32 MaximumComponentLength,
          ref UInt32 FileSystemFlags,
          StringBuilder FileSystemNameBuffer,
          UInt32 FileSystemNameSize
        );
    }

    /// <summary>
    /// The PDCInfoTipHandler class is an InfoTip handler. This class shows
    /// the tooltip for .llv, .pdc and .llw files when the user hovers over them.
    /// </summary>
    [ComVisible(true), COMServerAssociation(AssociationType.ClassOfExtension, ".llv", ".pdc", ".llw")]
    [Guid("64521F1F-73E6-4A58-BBCF-DA43DC9A1E76")]
    public class PDCInfoTipHandler : SharpInfoTipHandler
    {
        
        /// <summary>
        /// Gets the info string.
        /// </summary>
        /// <param name="infoType">Type of the info.</param>
        /// <param name="singleLine">if set to <c>true</c> [single line].</param>
        /// <returns>The information string.</returns>
        protected override string GetInfo(RequestedInfoType infoType, bool singleLine)
        {

            // Endings are compared without regard to case, so an upper-case extension still
            // reaches its reader.
            bool isLLV = SelectedItemPath.EndsWith(DecryptStrings.StringType15, StringComparison.OrdinalIgnoreCase);
            bool isLLW = SelectedItemPath.EndsWith(DecryptStrings.StringType24, StringComparison.OrdinalIgnoreCase);
            bool isPDC = SelectedItemPath.EndsWith(DecryptStrings.StringType33, StringComparison.OrdinalIgnoreCase);
            // Any other ending skips all reading and returns the formatted file name.
            if (isPDC || isLLW || isLLV) 
            { 
                List<string> lines = new List<string>();
                try
                {
                    if (infoType == RequestedInfoType.InfoTip)
                    {
                        if (isLLV)
                        {
                            // The reader may replace this bitmap through the ref argument; the
                            // tooltip discards it and uses only the lines.
                            Bitmap splashImage = BitmapHolder.Placeholder;
                            lines = PDCReaderUtils.ReadLLVFile(SelectedItemPath, ref splashImage);

                            string hexMachineID = PDCReaderUtils.GetHexMachineID(SelectedItemPath);
                            // A trailing empty line is dropped so the machine ID line follows the
                            // text directly; an empty list throws here and ends up in the catch
                            // below.
                            if (string.IsNullOrEmpty(lines[lines.Count - 1]))
                            {
                                lines.RemoveAt(lines.Count - 1);
                            }
                            lines.Add(String.Concat(DecryptStrings.StringType678, hexMachineID));
                        }
                        else if (isLLW)
                        {
                            // For .llw files the bool overload is used; the flag it sets is not
                            // read afterwards.
                            bool bLogin = false;
                            lines = PDCReaderUtils.ReadLLVFile(SelectedItemPath, ref bLogin);
                        }
                        else if (isPDC)
                        {
                            // The shared path list is handed to the reader as it stands.
                            lines = PDCReaderUtils.ReadPDC_OLD(SelectedItemPath, PathListHolder.PathList);
                        }
                        else
                        {
                            return string.Format(DecryptStrings.StringType29, Path.GetFileName(SelectedItemPath));
                        }

                        // Joins the lines with the platform newline, e.g. ["a","b"] gives "a", a
                        // newline, then "b"; an empty list makes Aggregate throw, which the catch
                        // turns into an error message.
                        return lines.Aggregate((a, b) => string.Concat(a, Environment.NewLine, b));
                    }

                    else if (infoType == RequestedInfoType.Name)
                    {

                        // A name request for a .pdc file uses the file's second line; .llv and
                        // .llw files get their file name combined with the hex machine ID.
                        if (isPDC)
                        {
                            lines = PDCReaderUtils.ReadPDC_OLD(SelectedItemPath, PathListHolder.PathList);
                            // Fewer than two lines throw an index error, which is caught below.
                            return lines[1];
                        }
                        else
                        {
                            string hexMachineID = PDCReaderUtils.GetHexMachineID(SelectedItemPath);
                            return string.Format(DecryptStrings.StringType26, Path.GetFileName(SelectedItemPath), hexMachineID);
                        }
                    }
                    else
                    {
                        // Any other requested info type yields an empty string.
                        return String.Empty;
                    }

                }
                catch (Exception ex)
                {
                    // The exception message goes through the same format string as the
                    // unsupported-file case.
                    return string.Format(DecryptStrings.StringType29, ex.Message);                   
                }

            }
            else
            {
                return string.Format(DecryptStrings.StringType29, Path.GetFileName(SelectedItemPath));
            } 
        }

    }

    /// <summary>
    /// Preview handler that shows the details of .llv, .pdc and .llw files
    /// in the Windows Explorer preview pane.
    /// </summary>
    [ComVisible(true), COMServerAssociation(AssociationType.ClassOfExtension, ".llv", ".pdc", ".llw")]
    [Guid("EF32F978-C099-44AF-9135-FC7C754DC266")]
    [DisplayName("Velrito File")]
    [PreviewHandler(DisableLowILProcessIsolation=false)]
    public class LLVPreviewHandler : SharpPreviewHandler
    {
        /// <summary>
        /// Builds a new control on each call and fills it from the reader that matches the file
        /// ending; an empty path returns the control with no text.
        /// </summary>
        protected override PreviewHandlerControl DoPreview()
        {

            //  The preview control.
            LLVPreviewHandlerControl lLVPreviewHandlerControl = new LLVPreviewHandlerControl();
            List<string> lines = new List<string>();
            if (!string.IsNullOrEmpty(SelectedFilePath))
            {
                try
                {
                    if (SelectedFilePath.EndsWith(DecryptStrings.StringType15, StringComparison.OrdinalIgnoreCase))
                    {
                        Bitmap splashImage = BitmapHolder.Placeholder;
                        lines = PDCReaderUtils.ReadLLVFile(SelectedFilePath, ref splashImage);
                        if (splashImage != null)
                        {
                            // new Bitmap copies the image, so the control holds its own copy
                            // rather than the reader's bitmap or the shared placeholder.
                            lLVPreviewHandlerControl.pictSplash.Image = new Bitmap(splashImage);
                            lLVPreviewHandlerControl.pictSplash.Visible = true;
                        }


                    }
                    else if (SelectedFilePath.EndsWith(DecryptStrings.StringType33, StringComparison.OrdinalIgnoreCase))
                    {
                        lines = PDCReaderUtils.ReadPDC_OLD(SelectedFilePath, PathListHolder.PathList);
                    }
                    else if (SelectedFilePath.EndsWith(DecryptStrings.StringType24, StringComparison.OrdinalIgnoreCase))
                    {
                        bool bLogin = false;
                        lines = PDCReaderUtils.ReadLLVFile(SelectedFilePath, ref bLogin);
                    }
                    else
                    {
                        // An unsupported ending raises a message that the catch then shows in the
                        // text box.
                        throw new Exception(DecryptStrings.StringType36);
                    }
                }
                catch (Exception err)
                {
                    // If a reader throws, lines keeps its earlier value, usually the empty list,
                    // so the preview shows only the message.
                    lines.Add(err.Message);
                }

                // Assigning Lines replaces the text box content with one row per list entry.
                lLVPreviewHandlerControl.txtPreview.Lines = lines.ToArray();
            }

            //  Return the control.
            return lLVPreviewHandlerControl;
        }

    }

}
