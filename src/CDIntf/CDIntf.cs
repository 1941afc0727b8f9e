/*
 * Wraps a native print-driver interface as a Windows Forms component. DriverInit or PDFDriverInit
 * stores a driver handle. Most members check that handle first and, while it is zero, return
 * false, 0 or null, or do nothing. Settings go through named string and integer parameters or
 * through dedicated native getters and setters. CaptureEvents creates a hidden EventMonitor
 * window, registers its class name with the driver and sets a bit in the options parameter. The
 * driver's registered messages then reach WndProc, which raises them as the control's events.
 * Dispose stops capture before it ends the driver.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using CDIntfNet;

namespace CDIntf
{
	/// <summary>
	/// Signatures for the control's events. The two pre-events without parameters get no arguments;
	/// the others receive the job id and device context that WndProc unpacks from each message.
	/// </summary>
	public delegate void eveStartDocPre();
	public delegate void eveStartDocPost(int nJobId, IntPtr hDC);
	public delegate void eveEndDocPre(int nJobId, IntPtr hDC);
	public delegate void eveEndDocPost(int nJobId, IntPtr hDC);
	public delegate void eveStartPage(int nJobId, IntPtr hDC);
	public delegate void eveEndPage(int nJobId, IntPtr hDC);
	public delegate void eveEnabledPre();

	public class CDIntfControl : System.ComponentModel.Component
	{
		/// <summary>
		/// Bit in the driver's integer "options" parameter. CaptureEvents sets it to turn message
		/// broadcasting on and clears it to turn broadcasting off.
		/// </summary>
		private const uint BroadcastMessages = 0x20;

		public event eveEnabledPre EnabledPre;
		public event eveStartDocPre StartDocPre;
		public event eveStartDocPost StartDocPost;
		public event eveEndDocPre EndDocPre;
		public event eveEndDocPost EndDocPost;
		public event eveStartPage StartPage;
		public event eveEndPage EndPage;

		/// <summary>
		/// Driver handle from DriverInit or PDFDriverInit. Zero means there is no driver, and most
		/// members check for that before they call the native library. DriverEnd resets it to zero.
		/// </summary>
		private IntPtr hintf;
		private EventMonitor eventMonitor;
		/// <summary>
		/// True while a monitor window is registered. CaptureEvents uses it so that asking for the
		/// current state again changes nothing, and WndProc checks it before it raises any event.
		/// </summary>
		private bool fCapture;

		public CDIntfControl(IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
		}

		public CDIntfControl()
		{
			fCapture = false;
		}

		/// <summary>
		/// Overwrites the stored handle with the native result and reports whether that result is
		/// non-zero. When the call fails, the handle stays zero, so the handle-checking members
		/// then do nothing.
		/// </summary>
		public bool DriverInit(string PrinterName)
		{
			hintf = CDintfDll.DriverInit(PrinterName);
			if (hintf != IntPtr.Zero)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Returns true even when there is no handle. Clearing the field means a second call makes
		/// no native call.
		/// </summary>
		public bool DriverEnd()
		{
			if (hintf != IntPtr.Zero)
			{
				CDintfDll.DriverEnd(hintf);
				hintf = IntPtr.Zero;
			}
			return true;
		}

		/// <summary>
		/// Works like DriverInit but goes through the PDF-specific native entry. DriverEnd later
		/// releases this handle the same way.
		/// </summary>
		public bool PDFDriverInit(string PrinterName)
		{
			hintf = CDintfDll.PDFDriverInit(PrinterName);
			if (hintf != IntPtr.Zero)
				return true;
			else
				return false;
		}

		public int FileNameOptions
		{
			set { SetPrinterParamInt("Options", value); }
			get { return GetPrinterParamInt("Options"); }
		}

		public string DefaultDirectory
		{
			set { SetPrinterParamString("File Location", value); }
			get { return GetPrinterParamString("File Location"); }
		}

		public string DefaultFileName
		{
			set { SetPrinterParamString("File Name", value); }
			get { return GetPrinterParamString("File Name"); }
		}

		public bool SetPrinterParamString(string Name, string Value)
		{
			if (hintf != IntPtr.Zero)
			{
				return (CDintfDll.SetPrinterParamStr(hintf, Name, Value) != 0);
			}
			else
				return false;
		}

		/// <summary>
		/// Passes a 512-character buffer with its capacity as the length limit. The native return
		/// value is not checked. With no handle, the result is null rather than a string.
		/// </summary>
		public string GetPrinterParamString(string Name)
		{
			if (hintf != IntPtr.Zero)
			{
				StringBuilder pszValue = new StringBuilder(512);
				CDintfDll.GetPrinterParamStr(hintf, Name, pszValue, pszValue.Capacity);
				return pszValue.ToString();
			}
			else
				return null;
		}

		public bool SetPrinterParamInt(string Name, int Value)
		{
			if (hintf != IntPtr.Zero)
			{
				return (CDintfDll.SetPrinterParamInt(hintf, Name, Value) != 0);
			}
			else
				return false;
		}

		/// <summary>
		/// Returns 0 both when there is no handle and when the parameter's value is 0, so a caller
		/// cannot tell these two cases apart from the result.
		/// </summary>
		public int GetPrinterParamInt(string Name)
		{
			if (hintf != IntPtr.Zero)
				return CDintfDll.GetPrinterParamInt(hintf, Name);
			else
				return 0;
		}

		public bool SetDefaultPrinter()
		{
			if (hintf != IntPtr.Zero)
				return (CDintfDll.SetDefaultPrinter(hintf) != 0);
			else
				return false;
		}

		public bool RestoreDefaultPrinter()
		{
			if (hintf != IntPtr.Zero)
				return (CDintfDll.RestoreDefaultPrinter(hintf) != 0);
			else
				return false;
		}

		/// <summary>
		/// Returns true whenever a handle exists, even if the requested state already holds and
		/// nothing changes. Only the handle check can make it return false.
		/// </summary>
		public bool CaptureEvents(bool bCapture)
		{
			if (hintf != IntPtr.Zero)
			{
				// The current options are read first so that only the broadcast bit changes. For
				// example, options 0x05 become 0x25 when capture starts and go back to 0x05 when
				// it stops.
				int nOptions = GetPrinterParamInt("options");

				if (bCapture && !fCapture)
					{
					//The window gets created when we need it
					eventMonitor = new EventMonitor(this);

					//Register the window with CDIntf
					CDintfDll.SendMessagesTo(hintf, eventMonitor.ClassName);

					//Enable the messages
					SetPrinterParamInt("options", nOptions | (int)BroadcastMessages);
					fCapture = true;
					}
				else 
					if (!bCapture && fCapture)
					{
					// fCapture is cleared before anything is torn down, so WndProc ignores driver
					// messages that still arrive. The window is destroyed only after the bit is
					// cleared and the class name is replaced.
					fCapture = false;
					SetPrinterParamInt("options", nOptions & ~(int)BroadcastMessages);
					CDintfDll.SendMessagesTo(hintf, "");
					eventMonitor.DestroyHandle();
					eventMonitor = null;
					}

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Like the other integer properties below, the getter returns 0 and the setter does
		/// nothing while there is no handle. The native setter's result is discarded.
		/// </summary>
		public int ImageOptions
		{
			get
			{
				if (hintf != IntPtr.Zero)
					return CDintfDll.GetImageOptions(hintf);
				else
					return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
					CDintfDll.SetImageOptions(hintf, value);
			}
		}

		public int PrinterLanguage
		{
			get
			{
				if (hintf != IntPtr.Zero)
					return CDintfDll.GetPrinterLanguage(hintf);
				else
					return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
					CDintfDll.SetPrinterLanguage(hintf, value);
			}
		}

		/// <summary>
		/// Needs no driver handle. The 1024-character buffer capacity is passed to the native call
		/// as the limit.
		/// </summary>
		public string GetLastErrorMsg()
		{
			StringBuilder pszErrorMsg = new StringBuilder(1024);
			CDintfDll.GetLastErrorMsg(pszErrorMsg, pszErrorMsg.Capacity);
			return pszErrorMsg.ToString();
		}

		/// <summary>
		/// Works without the driver handle, acting on whatever device context the caller passes.
		/// The native result is returned unchanged.
		/// </summary>
		public int SetBookmark(IntPtr hDC, int Parent, string Title) 
		{
			return CDintfDll.SetBookmark(hDC, Parent, Title);
		}

		/// <summary>
		/// Here success means a result above zero, unlike the other calls, which accept any
		/// non-zero result.
		/// </summary>
		public bool EnablePrinter(string Company, string Code)
		{
			if (hintf != IntPtr.Zero)
				return (CDintfDll.EnablePrinter(hintf, Company, Code) > 0);
			else
				return false;
		}

		public void SetSimPostscript(bool SimPostscriptValue)
		{
			CDintfDll.SetSimPostscript(hintf, SimPostscriptValue);
		}

		public bool SetDefaultConfig()
		{
			if (hintf != IntPtr.Zero)
				return (CDintfDll.SetDefaultConfig(hintf) != 0);
			else
				return false;
		}

		public int VerticalMargin
		{
			get
			{
				if (hintf != IntPtr.Zero)
					return CDintfDll.GetVerticalMargin(hintf);
				else
					return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
					CDintfDll.SetVerticalMargin(hintf, value);
			}
		}

		public int HorizontalMargin
		{
			get
			{
				if (hintf != IntPtr.Zero)
					return CDintfDll.GetHorizontalMargin(hintf);
				else
					return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
					CDintfDll.SetHorizontalMargin(hintf, value);
			}
		}

		public int BatchConvert(string Filename)
		{
			if (hintf != IntPtr.Zero)
				return CDintfDll.BatchConvertEx(hintf, Filename);
			else
				return 0;
		}

		public int SetWatermark(string szWatermark, string szFont, int fontSize, int Orientation, int color, int xPos, int yPos, bool bForeground)
		{
			if (hintf != IntPtr.Zero)
				return CDintfDll.SetWatermark(hintf, szWatermark, szFont, fontSize, Orientation, color, xPos, yPos, bForeground);
			else
				return 0;
		}


		public int SetPaperSize
		{
			get
			{
				if (hintf != IntPtr.Zero)
					return CDintfDll.GetPaperSize(hintf);
				else
					return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
					CDintfDll.SetPaperSize(hintf, value);
			}
		}

		public int SetOrientation
		{
			get
			{
				if (hintf != IntPtr.Zero)
					return CDintfDll.GetOrientation(hintf);
				else
					return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
					CDintfDll.SetOrientation(hintf, value);
			}
		}

		public int JPEGCompression
		{
			get
			{
				if (hintf != IntPtr.Zero)
					return CDintfDll.GetJPEGCompression(hintf);
				else
					return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
					CDintfDll.SetJPEGCompression(hintf, value);
			}
		}


		public int JPegLevel
		{
			get
			{
				if (hintf != IntPtr.Zero)
					return CDintfDll.GetJPegLevel(hintf);
				else
					return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
					CDintfDll.SetJPegLevel(hintf, value);
			}
		}


		/// <summary>
		/// Capture is stopped before DriverEnd because CaptureEvents does nothing once the handle
		/// is zero. In the other order, the monitor window and the broadcast bit would stay in
		/// place.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (fCapture)
					this.CaptureEvents(false);

				this.DriverEnd();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Hidden window that receives the driver's registered message and turns it into the owning
		/// control's events. Because it is nested, it can raise the control's events and read
		/// fCapture directly.
		/// </summary>
		internal class EventMonitor : NativeWindow
		{
			//The numbers are taken from the DOCUMENTEVENT enum in the driver.
			const int DOCUMENTEVENT_STARTDOCPRE = 5;
			const int DOCUMENTEVENT_STARTDOCPOST = 13;
			const int DOCUMENTEVENT_STARTPAGE = 6;
			const int DOCUMENTEVENT_ENDPAGE = 7;
			const int DOCUMENTEVENT_ENDDOCPRE = 8;
			const int DOCUMENTEVENT_ENDDOCPOST = 12;
			const int DOCUMENTEVENT_ENABLEDPRE = 15;

			private CDIntfControl intfCtrl;
			/// <summary>
			/// Message number from RegisterWindowMessage. Windows returns the same number to every
			/// caller that registers the same string.
			/// </summary>
			private uint nEvent;
			/// <summary>
			/// Window class name, read back after the handle exists. Windows Forms generates this
			/// name, and CaptureEvents passes it to the native side.
			/// </summary>
			public string ClassName;

			[DllImport("user32.dll")]
			private static extern uint RegisterWindowMessage(string Message);

			[DllImport("user32.dll")]
			private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
	
			public EventMonitor(CDIntfControl CDintfCtrl)
			{
				intfCtrl = CDintfCtrl;
				nEvent = RegisterWindowMessage("PDF Driver Event");
				// Creating the handle with default CreateParams and an empty caption gives a hidden
				// message-only style window whose class name is generated by Windows Forms.
				CreateHandle(new CreateParams() { Caption = "" });
				StringBuilder pszClass = new StringBuilder(256);
				GetClassName(Handle, pszClass, pszClass.Capacity);
				ClassName = pszClass.ToString();
			}

			// Mono's X11 driver takes every window it destroys for a control's and throws on this
			// one, so under Mono the handle is released instead and receives no more messages.
			public override void DestroyHandle()
			{
				if (Type.GetType("Mono.Runtime") != null)
					ReleaseHandle();
				else
					base.DestroyHandle();
			}

			protected override void WndProc(ref System.Windows.Forms.Message aMessage)
			{
				// Default processing runs first for every message, including the driver's.
				base.WndProc(ref aMessage);
				if (aMessage.Msg == nEvent)
				{
					if (intfCtrl.fCapture)
					{
						// WParam packs the event code in its low 16 bits and the job id above
						// them. For example, 0x00030006 gives code 6, a page start, for job 3.
						// LParam carries the device context.
						ushort msgType = (ushort)(aMessage.WParam.ToInt32() & 0xFFFF);
						int nJobId = aMessage.WParam.ToInt32() >> 16;
						IntPtr hDC = aMessage.LParam;
						// Each case raises its event only when a handler is attached. Codes not
						// listed here are ignored.
						switch (msgType)
						{
							case DOCUMENTEVENT_STARTDOCPRE:
								if (intfCtrl.StartDocPre != null)
									intfCtrl.StartDocPre();
								break;

							case DOCUMENTEVENT_STARTDOCPOST:
								if (intfCtrl.StartDocPost != null)
									intfCtrl.StartDocPost(nJobId, hDC);
								break;

							case DOCUMENTEVENT_STARTPAGE:
								if (intfCtrl.StartPage != null)
									intfCtrl.StartPage(nJobId, hDC);
								break;

							case DOCUMENTEVENT_ENDPAGE:
								if (intfCtrl.EndPage != null)
									intfCtrl.EndPage(nJobId, hDC);
								break;

							case DOCUMENTEVENT_ENDDOCPRE:
								if (intfCtrl.EndDocPre != null)
									intfCtrl.EndDocPre(nJobId, hDC);
								break;

							case DOCUMENTEVENT_ENDDOCPOST:
								if (intfCtrl.EndDocPost != null)
									intfCtrl.EndDocPost(nJobId, hDC);
								break;

							case DOCUMENTEVENT_ENABLEDPRE:
								if (intfCtrl.EnabledPre != null)
									intfCtrl.EnabledPre();
								break;
							default:
								break;
						}
					}
				}
			}
		}
	}
}
