/*
 * Registers a property sheet for .pdc, .llv and .llw files. CanShowSheet admits only a single
 * selected file with one of those endings, ignoring case, and CreatePages then builds one
 * PDCPropertyPage for the first selected path.
 */
using PDCViewerShellExt.PDCFileUtils;
using SharpShell.Attributes;
using SharpShell.SharpPropertySheet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace PDCViewerShellExt
{

    [ComVisible(true), COMServerAssociation(AssociationType.ClassOfExtension, ".pdc", ".llv", ".llw")]
    public class PDCViewerPropertySheet :
        SharpPropertySheet
    {
        /// <summary>
        /// Determines whether a property sheet can be shown, for a selected file.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can show sheet; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CanShowSheet()
        {
            if (SelectedItemPaths != null)
            {
                // A multi-selection or an empty selection returns false, so no sheet is offered
                // for more than one file.
                if (SelectedItemPaths.Count() == 1)
                {

                    // Each ending is checked in turn against the single path; the first match
                    // returns true and an unmatched path falls through to false.
                    if (SelectedItemPaths.Single().EndsWith(".pdc", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    if (SelectedItemPaths.Single().EndsWith(".llv", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    if (SelectedItemPaths.Single().EndsWith(".llw", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }


        }

        /// <summary>
        /// Creates the property sheet pages
        /// </summary>
        /// <returns>
        /// The property sheet pages
        /// </returns>
        protected override IEnumerable<SharpPropertyPage> CreatePages()
        {
            try
            {
                // The page receives the first path, which after a true CanShowSheet is the only
                // one.
                var propertyPage = new PDCPropertyPage(SelectedItemPaths.First());
                return new[] { propertyPage };
            }
            catch (Exception)
            {
                // Any failure while building the page returns null instead of a page array, so the
                // exception is not rethrown.
                return null;
            }
        }

    }
}
