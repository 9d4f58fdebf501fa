/*
 * Exposes PDF loading and page rendering to COM+ callers as a transactional serviced component,
 * handing the work to the native fpdfview library through P/Invoke. A caller first calls
 * InitFoxitRenderer, which creates the LorromexFoxitRenderer and runs the unlock call. Next,
 * LoadDocumentFromMemoryStream copies the PDF bytes to unmanaged memory and opens them as a native
 * document. Then RenderPageToBitmap returns each page as PNG bytes. The component owns the
 * unmanaged PDF buffer and the renderer owns the native document handle, and CloseDocument
 * releases both, document first. Native load and page failures are reported through message boxes
 * owned by the foreground window.
 */
using System;
using System.EnterpriseServices;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace SyriNia
{

	/// <summary>
	/// Requires a COM+ transaction, and the public methods carry [AutoComplete], so each call votes
	/// to commit when it returns normally and to abort when it throws.
	/// </summary>
	[Transaction(TransactionOption.Required)]
	public class PDCCOMRendPlus : ServicedComponent
	{
		/// <summary>
		/// Set by InitFoxitRenderer. While null, loading returns 0, rendering returns the two-byte
		/// placeholder array, and CloseDocument only frees the buffer.
		/// </summary>
		private LorromexFoxitRenderer fRenderer;

		/// <summary>
		/// Unmanaged copy of the loaded PDF bytes, given to the native loader and kept until
		/// CloseDocument while the document built over it is open; IntPtr.Zero means nothing is
		/// allocated.
		/// </summary>
		public IntPtr pFoxitByteStreamFixed = IntPtr.Zero;

		#region "GetForegroundWindow"

		/// <summary>
		/// Used only to pick an owner window for message boxes.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		#endregion

		public PDCCOMRendPlus()
		{
		}

		[AutoComplete]
		public int GetLuckyNumber()
		{
			// The seed is the seconds field of the current time (0 to 59), so two calls in the
			// same second return the same number.
			Random r;
			r = new Random(DateTime.Now.Second);
			return (r.Next());
		}

		#region "ShowMessageDialog overloads"

		/// <summary>
		/// The shorter overloads fill in an empty caption or an OK button and forward to the
		/// four-argument version.
		/// </summary>
		public static void ShowMessageDialog(string message)
		{
			ShowMessageDialog(message, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

		}

		public static void ShowMessageDialog(string message, MessageBoxIcon icon)
		{
			ShowMessageDialog(message, "", MessageBoxButtons.OK, icon);

		}

		public static void ShowMessageDialog(string message, string caption, MessageBoxIcon icon)
		{
			ShowMessageDialog(message, caption, MessageBoxButtons.OK, icon);
		}

		public static DialogResult ShowMessageDialog(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			DialogResult retVal;
			// The active foreground window becomes the owner of the box, so the box opens in front
			// of it even though this component has no form of its own.
			WindowWrapper win = new WindowWrapper(PDCCOMRendPlus.GetForegroundWindow());
			retVal = MessageBox.Show(win, message, caption, buttons, icon);
			return (retVal);
		}

		#endregion

		[AutoComplete]
		public bool InitFoxitRenderer(string AppRoot)
		{
			bool rv;
			// Each call builds a new renderer and replaces the reference. The result is true
			// whenever the unlock call completed without throwing.
			fRenderer = new LorromexFoxitRenderer();
			rv = fRenderer.InitFoxitLibrary(AppRoot);
			return (rv);
		}

		[AutoComplete]
		public void CloseDocument()
		{
			if (fRenderer != null)
			{
				fRenderer.CloseDocument();
			}

			// The native document is closed above before the buffer it was opened over is freed
			// here.
			try
			{
				if (pFoxitByteStreamFixed!=IntPtr.Zero)
				{
					// Resetting to zero makes later calls, including the one from the finalizer,
					// skip the free.
					Marshal.FreeHGlobal(pFoxitByteStreamFixed);
					pFoxitByteStreamFixed = IntPtr.Zero;
				}
			}
			catch (Exception)
			{
			}
		}

		~PDCCOMRendPlus()
		{
			// Releases the unmanaged buffer on collection if the caller never called
			// CloseDocument.
			CloseDocument();
		}

		[AutoComplete]
		public int LoadDocumentFromMemoryStream(byte[] pdfStream, int streamLen, string password)
		{
			int rv;

			if (fRenderer != null)
			{
				// Clears any earlier document and buffer first, so at most one of each exists at a
				// time.
				CloseDocument();
				// The size comes from streamLen, not pdfStream.Length. If streamLen exceeds the
				// array length, Marshal.Copy throws after this allocation, and the buffer stays
				// recorded for CloseDocument to free.
				pFoxitByteStreamFixed = Marshal.AllocHGlobal(streamLen);

				Marshal.Copy(pdfStream, 0, pFoxitByteStreamFixed, streamLen);

				// Returns the native document handle, or 0 when the native load failed.
				rv = fRenderer.LoadDocumentFromMemoryStream(pFoxitByteStreamFixed, streamLen, password);

				return (rv);
			}

			// 0 here means InitFoxitRenderer was never called.
			return (0);
		}

		[AutoComplete]
		public byte[] RenderPageToBitmap(int pPage, int page_index, int dPageWidth, int dPageHeight, bool transparentBackground, bool fastGraphics)
		{
			// Placeholder result of two zero bytes, returned when there is no renderer or no
			// bitmap came back; a real PNG is always longer.
			byte[] stream = new byte[2];
			Bitmap b;

			if (fRenderer != null)
			{
				b = fRenderer.RenderPageToBitmap(pPage,page_index,dPageWidth,dPageHeight,transparentBackground,fastGraphics);

				if (b != null)
				{
					MemoryStream bitmapStream;
					bitmapStream = new MemoryStream();
					b.Save(bitmapStream, ImageFormat.Png);
					// Only the encoded PNG bytes leave this method, so the Bitmap can be disposed
					// as soon as it is saved.
					b.Dispose();

					stream = bitmapStream.ToArray();
					return (stream);
				}
			}
			return (stream);
		}

	}

	/// <summary>
	/// Adapts a raw window handle to IWin32Window so it can be passed as the owner to
	/// MessageBox.Show.
	/// </summary>
	public class WindowWrapper : System.Windows.Forms.IWin32Window
	{
		#region "Windows Stuff"
		private IntPtr _hwnd;
		public WindowWrapper(IntPtr handle)
		{
			_hwnd = handle;
		}

		public IntPtr Handle
		{
			get
			{
				return _hwnd;
			}
		}
		#endregion
	}

	#region "LorromexFoxitRenderer class"

	public class LorromexFoxitRenderer
	{
		/// <summary>
		/// Native document handle held as an int; 0 means no document is open, and every render
		/// call checks it first.
		/// </summary>
		public int pDocument;

		public string AppRootFolder;

		#region "Foxit Renderer enums"

		public enum FPDFLastError
		{
			FPDF_ERR_SUCCESS = 0,   /* No error. */             
			FPDF_ERR_UNKNOWN = 1,   /* Unknown error. */         
			FPDF_ERR_FILE    = 2,   /* File not found or could not be opened. */     
			FPDF_ERR_FORMAT  = 3,   /* File not in PDF format or corrupted. */          
			FPDF_ERR_PASSWORD = 4,  /* Password required or incorrect password. */      
			FPDF_ERR_SECURITY = 5,  /* Unsupported security scheme. */              
			FPDF_ERR_PAGE     = 6,  /* Page not found or content error. */               
		}

		public enum FPDFRenderFlags
		{
			FPDF_ANNOT = 0x01,             // Set if annotations are to be rendered.
			FPDF_LCD_TEXT = 0x02,          // Set if using text rendering optimized for LCD display.
			FPDF_NO_GDIPLUS = 0x04,        // Set if you don't want to use GDI+.
			FPDF_DEBUG_INFO = 0x80,        // Set if you want to get some debug info.
			FPDF_NO_CATCH = 0x100          // Set if you don't want to catch exception.
		}

		/// <summary>
		/// Passed straight to the native render call; only Normal is used here.
		/// </summary>
		public enum FPDFRenderRotate
		{
			Normal = 0,
			Rotate90 = 1,
			Rotate180 = 2,
			Rotate90CCW = 3,
		}
		#endregion

		#region "Foxit Renderer Imports"

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern void FPDF_UnlockDLL([MarshalAs(UnmanagedType.LPStr)] String license_id, [MarshalAs(UnmanagedType.LPStr)] String unlock_code);

		/// <summary>
		/// Returns a document handle, or 0 on failure, in which case FPDF_GetLastError gives one of
		/// the FPDFLastError codes.
		/// </summary>
		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern int FPDF_LoadMemDocument(IntPtr data_buf, int size, [MarshalAs(UnmanagedType.LPStr)] string password);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern int FPDF_GetLastError();

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern int FPDF_LoadPage(int document, int page_index);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern int FPDF_GetPageCount(IntPtr document);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern double FPDF_GetPageWidth(IntPtr page);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern double FPDF_GetPageHeight(IntPtr page);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern void FPDF_RenderPage([In] IntPtr hdc, IntPtr page, int start_x, int start_y, int size_x, int size_y, FPDFRenderRotate rotate, FPDFRenderFlags flags);

		//Compatibility Mode
		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern int FPDFBitmap_Create(int width, int height, int alpha);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern void FPDF_RenderPageBitmap(int bitmap, int page, int start_x, int start_y, int size_x, int size_y, FPDFRenderRotate rotate, FPDFRenderFlags flags);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern void FPDFBitmap_FillRect(int bitmap, int left, int top, int width, int height, int red, int green, int blue, int alpha);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern int FPDFBitmap_GetBuffer(int bitmap);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern int FPDFBitmap_GetWidth(int bitmap);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern int FPDFBitmap_GetHeight(int bitmap);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern void FPDFBitmap_Destroy(int bitmap);

		//Compatibility Mode
		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern void FPDF_ClosePage(int page);

		[DllImport("fpdfview.dll", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall, SetLastError=true)]
		public static extern void FPDF_CloseDocument(int document);

		#endregion

		[System.Security.SecuritySafeCritical]
		public LorromexFoxitRenderer()
		{
		}

		~LorromexFoxitRenderer()
		{
			CloseDocument();
		}

		public bool InitFoxitLibrary(string AppRoot)
		{
			string license_id = "YOUR_LICENSE_ID";
			string unlock_code = "YOUR_UNLOCK_CODE";
			bool rv;

			try
			{
				AppRootFolder = AppRoot;
				// The unlock call has no return value, so success means only that it did not
				// throw, for example a DllNotFoundException when fpdfview.dll cannot be found.
				FPDF_UnlockDLL(license_id, unlock_code);
				rv = true;
			}
			catch (Exception ex)
			{
				PDCCOMRendPlus.ShowMessageDialog(ex.Source + "\r\n" + ex.Message + "\r\n\r\n" + ex.StackTrace, "Error", MessageBoxIcon.Error);
				rv = false;
			}
			return (rv);
		}


		[System.Security.SecuritySafeCritical]
		public void CloseDocument()
		{
			try
			{
				if (pDocument != 0)
				{
					FPDF_CloseDocument(pDocument);
					pDocument = 0;
				}
			}
			catch (Exception)
			{
				// The handle is cleared even when the native close throws, so it is never closed
				// twice.
				pDocument = 0;
			}
		}

		[System.Security.SecuritySafeCritical]
		public int LoadDocumentFromMemoryStream(IntPtr pdfStream, int streamLen, string password)
		{
			string sError;
			try
			{
				// Overwrites pDocument without closing an earlier document; PDCCOMRendPlus closes
				// first before calling this.
				pDocument = FPDF_LoadMemDocument(pdfStream, streamLen, password);
				if (pDocument == 0)
				{
					int iError = FPDF_GetLastError();
					// iError is an FPDFLastError code; pDocument stays 0, and 0 is returned.
					sError = "Failed to load document in compatibility rendering mode. Error " + iError + " FPDF488:122";
					PDCCOMRendPlus.ShowMessageDialog(sError, "Error", MessageBoxIcon.Error);
				}
				return (pDocument);
			}
			catch (Exception ex)
			{
				int iLine = 0;

				try
				{
					// Uses the source line of the top frame when debug symbols exist, otherwise
					// the line stays 0; any failure here is swallowed so the dialog still appears.
					iLine = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
				}
				catch (Exception) {
				}

				PDCCOMRendPlus.ShowMessageDialog(ex.Source + " [" + iLine + "]\r\n" + ex.Message + "\r\n\r\n" + ex.StackTrace, "Error", MessageBoxIcon.Error);
			}
			return (0);
		}

		#region "Render Page To Bitmap (Compatibility Mode)"

		[System.Security.SecuritySafeCritical]
		public Bitmap RenderPageToBitmap(int pPage, int page_index, int dPageWidth, int dPageHeight, bool transparentBackground, bool fastGraphics)
		{
			Bitmap returnBitmap;
			int pfPage, bitmapAlpha;
			string sError;

			if (pDocument == 0)
				return (null);

			// A nonzero pPage is a page handle the caller already holds and is used as is. With 0,
			// the page is loaded by index here and closed again on every path below.
			if (pPage == 0)
			{
				pfPage = FPDF_LoadPage(pDocument, page_index);
			}
			else
			{
				pfPage =pPage;
			}

			if (pfPage == 0)
			{
				int iError = FPDF_GetLastError();
				// page_index is zero-based, so index 0 is reported as page 1.
				sError = "Failed to load document page " + (page_index + 1) + " in compatibility rendering mode. Error " + iError + " FPDF533:123";
				PDCCOMRendPlus.ShowMessageDialog(sError, "Error", MessageBoxIcon.Error);
				return (null);
			}

			// Alpha 0 gives a transparent white fill, and 255 gives opaque white; the page is
			// drawn over this fill.
			if (transparentBackground)
			{
				bitmapAlpha = 0;
			}
			else
			{
				bitmapAlpha = 255;
			}

			returnBitmap = null;
			// A zero or negative size produces no bitmap. A page loaded here is still closed in
			// the else branch, and null is returned.
			if ((dPageWidth > 0) && (dPageHeight > 0))
			{
				// Locks on this renderer so only one thread at a time creates, fills and reads a
				// native bitmap through it.
				Monitor.Enter(this);
				try
				{
					int w = dPageWidth;
					int h = dPageHeight;

					int ptrFoxitBitmap = FPDFBitmap_Create( w, h, 1);

					FPDFBitmap_FillRect(ptrFoxitBitmap, 0, 0, w, h, 255, 255, 255, bitmapAlpha);

					// fastGraphics only adds FPDF_NO_GDIPLUS; both paths render annotations with
					// LCD-optimized text.
					if (fastGraphics)
					{
						FPDF_RenderPageBitmap(ptrFoxitBitmap, pfPage, 0, 0, w, h, FPDFRenderRotate.Normal, FPDFRenderFlags.FPDF_ANNOT | FPDFRenderFlags.FPDF_NO_GDIPLUS | FPDFRenderFlags.FPDF_LCD_TEXT );
					}
					else
					{
						FPDF_RenderPageBitmap(ptrFoxitBitmap, pfPage, 0, 0, w, h, FPDFRenderRotate.Normal, FPDFRenderFlags.FPDF_ANNOT | FPDFRenderFlags.FPDF_LCD_TEXT);
					}

					int iFoxitBitmapPtr = FPDFBitmap_GetBuffer(ptrFoxitBitmap);
					// Wraps the native pixel buffer without copying, at four bytes per pixel; a
					// width of 800 gives a stride of 3200 bytes.
					Bitmap foxitBitmap = new Bitmap(w,h,w*4,PixelFormat.Format32bppArgb,new IntPtr(iFoxitBitmapPtr));
					// Copies the pixels into a bitmap that owns its memory, so the wrapper can be
					// disposed and the native bitmap destroyed while the result stays valid.
					returnBitmap = new Bitmap(foxitBitmap);
					foxitBitmap.Dispose();

					FPDFBitmap_Destroy( ptrFoxitBitmap);
				}
				finally
				{
					// Only a page loaded by this method is closed; a caller-supplied pPage stays
					// open.
					if (pPage == 0)
					{
						FPDF_ClosePage(pfPage);
					}
					Monitor.Exit(this);
				}
			}
			else if (pPage == 0)
			{
				FPDF_ClosePage(pfPage);
			}
			return (returnBitmap);
		}
		#endregion

		#region "GetPageWidthPx and GetPageHeightPx"

		[System.Security.SecuritySafeCritical]
		public int GetPageWidthPx(IntPtr pPage)
		{
			int Width;
			// A zero handle returns 0 without a native call. Otherwise the width in points (72 per
			// inch) is scaled to 96 pixels per inch and truncated: 612 points becomes 612 * 96 /
			// 72 = 816 pixels.
			if (pPage == System.IntPtr.Zero)
				return (0);

			//1 px = (1/96) inch
			Width = (int) (FPDF_GetPageWidth(pPage) * 96 / 72);
			return (Width);
		}

		[System.Security.SecuritySafeCritical]
		public int GetPageHeightPx(IntPtr pPage)
		{
			int Height;
			// Same conversion as the width: a 792-point height becomes 792 * 96 / 72 = 1056
			// pixels.
			if (pPage == System.IntPtr.Zero)
				return (0);

			//1 px = (1/96) inch
			Height = (int) (FPDF_GetPageHeight(pPage) * 96 / 72);
			return (Height);
		}
		#endregion

	}

	#endregion

}
