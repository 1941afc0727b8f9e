/*
 * Declares the native entry points as static platform-invoke methods that the wrapper components
 * call directly. No CharSet is given, so strings are marshaled with the default ANSI setting, and
 * bool parameters and results use the default four-byte Win32 BOOL. Printer calls take the handle
 * returned by DriverInit or PDFDriverInit, and document calls take the handle written by DocOpen.
 * Results are plain integers whose meaning the callers decide: the printer wrappers mostly treat
 * non-zero as success, and the document wrappers treat negative values as failure.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace CDIntfNet
{
	public class CDintfDll
	{
		/// <summary>
		/// Returns the driver handle. The control's DriverInit treats zero as failure.
		/// </summary>
		[DllImport("cdintf300.dll")]
		public static extern IntPtr DriverInit(string szPrinter);

		[DllImport("cdintf300.dll")]
		public static extern void DriverEnd(IntPtr hIntf);

		[DllImport("cdintf300.dll")]
		public static extern IntPtr PDFDriverInit(string szPrinter);

		[DllImport("cdintf300.dll")]
		public static extern void PDFDriverEnd(IntPtr hIntf);

		[DllImport("cdintf300.dll")]
		public static extern int SetPrinterParamStr(IntPtr hPrinter, string szParam, string szValue);

		/// <summary>
		/// The native side writes into szValue up to nLen characters. Because of [Out], the
		/// builder's contents are only copied back, not sent in.
		/// </summary>
		[DllImport("cdintf300.dll")]
		public static extern int GetPrinterParamStr(IntPtr hPrinter, string szParam, [Out] StringBuilder szValue, int nLen);

		[DllImport("cdintf300.dll")]
		public static extern int SetPrinterParamInt(IntPtr hPrinter, string szParam, int nValue);

		[DllImport("cdintf300.dll")]
		public static extern int GetPrinterParamInt(IntPtr hPrinter, string szParam);

		[DllImport("cdintf300.dll")]
		public static extern int SetDefaultPrinter(IntPtr hPrinter);

		[DllImport("cdintf300.dll")]
		public static extern int GetImageOptions(IntPtr hPrinter);

		[DllImport("cdintf300.dll")]
		public static extern void SetImageOptions(IntPtr hPrinter, int nValue);

		[DllImport("cdintf300.dll")]
		public static extern int GetPrinterLanguage(IntPtr hPrinter);

		[DllImport("cdintf300.dll")]
		public static extern void SetPrinterLanguage(IntPtr hPrinter, int nValue);

		[DllImport("cdintf300.dll")]
		public static extern int RestoreDefaultPrinter(IntPtr hPrinter);

		[DllImport("cdintf300.dll")]
		public static extern int CaptureEvents(IntPtr hPrinter, bool bCapture);

		/// <summary>
		/// Receives a window class name, not a window handle. The control passes its monitor
		/// window's generated class name here.
		/// </summary>
		[DllImport("cdintf300.dll")]
		public static extern int SendMessagesTo(IntPtr hPrinter, string szWndClass);

		/// <summary>
		/// Takes no handle parameter. The caller supplies both the buffer and its capacity.
		/// </summary>
		[DllImport("cdintf300.dll")]
		public static extern void GetLastErrorMsg(StringBuilder Msg, int MaxMsg);

		/// <summary>
		/// Acts on a device context rather than on a driver handle.
		/// </summary>
		[DllImport("cdintf300.dll")]
		public static extern int SetBookmark(IntPtr hDC, int Parent, string Title);

		[DllImport("cdintf300.dll")]
		public static extern int EnablePrinter(IntPtr hPrinter, string Company, string Code);

		/// <summary>
		/// The document handle comes back through the ref parameter, while the return value signals
		/// the outcome, which callers read as failure when negative.
		/// </summary>
		[DllImport("cdintf300.dll")]
		public static extern int DocOpen(ref IntPtr phDoc, string Filename, string password);

		[DllImport("cdintf300.dll")]
		public static extern int DocClose(IntPtr hDoc);

		[DllImport("cdintf300.dll")]
		public static extern int DocAppend(IntPtr hDoc, IntPtr hDocSrc);

		/// <summary>
		/// The document control builds Repeat and Above from bits 1 and 2 of its Merge options.
		/// </summary>
		[DllImport("cdintf300.dll")]
		public static extern int DocMerge(IntPtr hDoc, IntPtr hDocSrc, bool Repeat, bool Above);

		[DllImport("cdintf300.dll")]
		public static extern int DocEncrypt(IntPtr hDoc, string OwnerPassword, string UserPassword, int Permissions);

		[DllImport("cdintf300.dll")]
		public static extern int DocEncrypt128(IntPtr hDoc, string OwnerPassword, string UserPassword, int Permissions);

		[DllImport("cdintf300.dll")]
		public static extern int DocLinearize(IntPtr hDoc);

		[DllImport("cdintf300.dll")]
		public static extern int DocSave(IntPtr hDoc, string Filename);

		[DllImport("cdintf300.dll")]
		public static extern int DocOptimize(IntPtr hDoc, int Level);

		[DllImport("cdintf300.dll")]
		public static extern int DocConvertToHTML(IntPtr hDoc, string FileName, uint Options);

		[DllImport("cdintf300.dll")]
		public static extern int DocConvertToRTF(IntPtr hDoc, string FileName, uint Options, bool UseTab);

		/// <summary>
		/// Resolution and level come from the two 16-bit halves of an acJpegExportOptions value.
		/// </summary>
		[DllImport("cdintf300.dll")]
		public static extern int DocConvertToJPEG(IntPtr hDoc, string FileName, uint Resolution, uint Level);

		[DllImport("cdintf300.dll")]
		public static extern int DocConvertToEXCEL(IntPtr hDoc, string FileName, uint Options);

		[DllImport("cdintf300.dll")]
		public static extern int DocPrint(IntPtr hDoc, string PrinterName, int lStartPage, int lEndPage, int lCopies);

		/// <summary>
		/// Unlike most entries here, it takes no handle and returns its result directly as a
		/// marshaled bool.
		/// </summary>
		[DllImport("cdintf300.dll")]
		public static extern bool SetLicenseKey(string Company, string Code);

		[DllImport("cdintf300.dll")]
		public static extern void SetSimPostscript(IntPtr hPrinter, bool SimPostscriptValue);

		[DllImport("cdintf300.dll")]
		public static extern int SetDefaultConfig(IntPtr hPrinter);

		/// <summary>
		/// This margin setter and the other integer-returning setters below return an int, which
		/// the control's property setters discard.
		/// </summary>
		[DllImport("cdintf300.dll")]
		public static extern int SetHorizontalMargin(IntPtr hPrinter, int Margin);

		[DllImport("cdintf300.dll")]
		public static extern int SetVerticalMargin(IntPtr hPrinter, int Margin);

		[DllImport("cdintf300.dll")]
		public static extern int GetHorizontalMargin(IntPtr hPrinter);

		[DllImport("cdintf300.dll")]
		public static extern int GetVerticalMargin(IntPtr hPrinter);

		[DllImport("cdintf300.dll")]
		public static extern int BatchConvertEx(IntPtr hPrinter, string FileName);

		[DllImport("cdintf300.dll")]
		public static extern int SetWatermark(IntPtr hPrinter, string szWatermark, string szFont, int fontSize, int Orientation, int color, int xPos, int yPos, bool bForeground);

		[DllImport("cdintf300.dll")]
		public static extern int SetPaperSize(IntPtr hPrinter, int nPaperSize);

		[DllImport("cdintf300.dll")]
		public static extern int GetPaperSize(IntPtr hPrinter);

		[DllImport("cdintf300.dll")]
		public static extern int SetOrientation(IntPtr hPrinter, int nOrientation);

		[DllImport("cdintf300.dll")]
		public static extern int GetOrientation(IntPtr hPrinter);

		[DllImport("cdintf300.dll")]
		public static extern int GetJPEGCompression(IntPtr hPrinter);

		[DllImport("cdintf300.dll")]
		public static extern int SetJPEGCompression(IntPtr hPrinter, int bCompression);

		[DllImport("cdintf300.dll")]
		public static extern int GetJPegLevel(IntPtr hPrinter);

		[DllImport("cdintf300.dll")]
		public static extern int SetJPegLevel(IntPtr hPrinter, int nLevel);
	}
}
