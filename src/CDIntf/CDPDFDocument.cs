/*
 * Wraps a native PDF document handle as a component. Open obtains the handle, the editing,
 * security, printing and export methods act on it, and Close or Dispose release it. A native
 * result below zero counts as failure and is reported as false. Append and Merge open the source
 * file into a temporary handle and close it again whether the operation succeeds or fails.
 */
using System;
using System.ComponentModel;
using CDIntfNet;

namespace CDIntf
{
	public enum acRtfExportOptions
	{
		acRtfExportOptionsAdvancedRTF =0,
		acRtfExportOptionsFullRTF = 1,
		acRtfExportOptionsRTFText =2,
		acRtfExportOptionsText = 3,
	}

	public enum acHtmlExportOptions
	{
		acHtmlExportOptionsLayers = 1,
		acHtmlExportOptionsSinglePage = 2,
		acHtmlExportOptionsMultiplePages = 3,
	}

	/// <summary>
	/// Each value packs a resolution in the high 16 bits and a level in the low 16 bits, which
	/// ExportToJPEG splits apart. Low 0x960003 gives resolution 150 and level 3; High 0x2580009
	/// gives 600 and 9.
	/// </summary>
	public enum acJpegExportOptions
	{
		acJpegExportOptionsDefault = 0,
		acJpegExportOptionsLow = 0x960003,
		acJpegExportOptionsMedium = 0x12C0007,
		acJpegExportOptionsHigh = 0x2580009,
	}

	public enum acExcelExportOptions
	{
		acExcelExportOptionsSingleSheet = 0,
		acExcelExportOptionsMultipleSheets = 1,
	}

	/// <summary>
	/// Holds a single document handle, so opening again closes the earlier one first.
	/// </summary>
	public class PDFDocumentControl : System.ComponentModel.Component
	{
		/// <summary>
		/// Native document handle, where zero means nothing is open. Open gets it written through
		/// the native call, and Close resets it only on success.
		/// </summary>
		private IntPtr hDoc;

		public PDFDocumentControl(IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			hDoc = IntPtr.Zero;
		}

		public PDFDocumentControl()
		{
			hDoc = IntPtr.Zero;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && hDoc != IntPtr.Zero)
				Close();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Any document that is already open is closed first, whatever that close returns, so at
		/// most one handle is held.
		/// </summary>
		public bool Open(string Filename, string Password)
		{
			if (hDoc != IntPtr.Zero)
				Close();
			if (CDintfDll.DocOpen(ref hDoc, Filename, Password) < 0)
				return false;
			else
				return true;
		}

		/// <summary>
		/// On a negative result the handle is kept, so the document stays open and Dispose will try
		/// to close it again.
		/// </summary>
		public bool Close()
		{
			if (CDintfDll.DocClose(hDoc) < 0)
				return false;
			hDoc = IntPtr.Zero;
			return true;
		}

		public bool Save(string Filename)
		{
			if (CDintfDll.DocSave(hDoc, Filename) < 0)
				return false;
			else
				return true;
		}

		public bool Append(string Filename, string Password)
		{
			// The source gets its own handle, separate from hDoc, and is closed on both the
			// failure and the success path once it has opened.
			IntPtr hDocSrc = IntPtr.Zero;
			if (CDintfDll.DocOpen(ref hDocSrc, Filename, Password) < 0)
				return false;
			else if (CDintfDll.DocAppend(hDoc, hDocSrc) < 0)
			{
				CDintfDll.DocClose(hDocSrc);
				return false;
			}
			CDintfDll.DocClose(hDocSrc);
			return true;
		}

		public bool Merge(string Filename, string Password, int Options)
		{
			IntPtr hDocSrc = IntPtr.Zero;
			if (CDintfDll.DocOpen(ref hDocSrc, Filename, Password) < 0)
				return false;
			else
				if (CDintfDll.DocMerge(hDoc, hDocSrc, (Options & 1) == 1, (Options & 2) == 2) < 0)
			{
				CDintfDll.DocClose(hDocSrc);
				return false;
			}
			CDintfDll.DocClose(hDocSrc);
			return true;
		}

		public bool Encrypt(string OwnerPassword, string UserPassword, int Permissions) 
		{
			if (CDintfDll.DocEncrypt(hDoc, OwnerPassword, UserPassword, Permissions) < 0)
				return false;
			else 
				return true;
		}

		public bool Encrypt128(string OwnerPassword, string UserPassword, int Permissions) 
		{
			if (CDintfDll.DocEncrypt128(hDoc, OwnerPassword, UserPassword, Permissions) < 0)
				return false;
			else 
				return true;
		}

		public bool Linearize() 
		{
			if (CDintfDll.DocLinearize(hDoc) < 0)
				return false;
			else 
				return true;
		}

		public void Optimize(int Level) 
		{
			CDintfDll.DocOptimize(hDoc, Level);
		}


		public bool SetLicenseKey(string Company, string Code) 
		{
			return CDintfDll.SetLicenseKey(Company, Code);
		}

		public bool Print(string PrinterName, int StartPage, int EndPage, int Copies) 
		{
			if (CDintfDll.DocPrint(hDoc, PrinterName, StartPage, EndPage, Copies) < 0)
				return false;
			else
				return true;
		}

		public bool ExportToRTF(string FileName, acRtfExportOptions RtfOptions, bool UseTabs) 
		{
			if (CDintfDll.DocConvertToRTF(hDoc, FileName, (uint)RtfOptions, UseTabs) < 0) 
				return false;
			else
				return true;
		}

		public bool ExportToHTML(string FileName, acHtmlExportOptions HtmlOptions) 
		{
			if (CDintfDll.DocConvertToHTML(hDoc, FileName, (uint)HtmlOptions) < 0) 
				return false;
			else
				return true;
		}

		public bool ExportToJPEG(string FileName, acJpegExportOptions JpegOptions)
		{
			// Default is mapped to Medium, which splits into resolution 300 (0x12C) and level 7.
			if (JpegOptions == acJpegExportOptions.acJpegExportOptionsDefault)
				JpegOptions = acJpegExportOptions.acJpegExportOptionsMedium;
			uint dw = (uint)JpegOptions;
			uint Resolution, Level;
			Level = dw & 0xFFFF;
			Resolution = (dw >> 16);
			if (CDintfDll.DocConvertToJPEG(hDoc, FileName, Resolution, Level) < 0) 
				return false;
			else
				return true;
		}

		public bool ExportToEXCEL(string FileName, acExcelExportOptions ExcelOptions) 
		{
			if (CDintfDll.DocConvertToEXCEL(hDoc, FileName, (uint)ExcelOptions) < 0) 
				return false;
			else
				return true;
		}
	}
}
