/*
 * Two static slots shared across handlers: a bitmap and a path array.
 */
using System.Drawing;

namespace PDCViewerShellExt.Handlers
{
    internal sealed class BitmapHolder
    {
        internal static Bitmap Placeholder;
    }

    internal sealed class PathListHolder
    {
        internal static string[] PathList;
    }
}
