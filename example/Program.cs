/*
 * Converts the text file named on the command line to PDF through the printer control, then saves
 * an encrypted copy beside it. The watermark, output folder and event handlers are all set before
 * CaptureEvents and BatchConvert. The StartPage and EndDocPost handlers share the page counter.
 * The using block disposes the printer before the printed PDF is reopened for encryption.
 */
using System;
using System.IO;
using CDIntf;

namespace Example
{
	/// <summary>
	/// Prints a text file to PDF with a watermark and a bookmark a page, then encrypts the result.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("usage: Example.exe FILE.txt");
				// Exit codes are 2 for wrong usage, 1 for a print or encryption failure, and 0 for
				// success.
				return 2;
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(args[0])), name = Path.GetFileNameWithoutExtension(args[0]);
			using (CDIntfControl printer = new CDIntfControl())
			{
				printer.DriverInit("Example PDF");
				printer.DefaultDirectory = dir;
				printer.DefaultFileName = name;
				printer.SetWatermark("EXAMPLE", "Sans", 48, 45, 0xC0C0C0, 400, 1800, false);
				int page = 0;
				printer.StartDocPost += (job, dc) => Console.WriteLine("Job " + job + " started");
				// The pre-increment numbers the first page "Page 1".
				printer.StartPage += (job, dc) => printer.SetBookmark(dc, 0, "Page " + ++page);
				printer.EndDocPost += (job, dc) => Console.WriteLine("Job " + job + " written, " + page + " pages");
				printer.CaptureEvents(true);
				if (printer.BatchConvert(args[0]) == 0)
				{
					Console.WriteLine("Printing failed: " + printer.GetLastErrorMsg());
					return 1;
				}
			}
			// The printed file is expected at DefaultDirectory/DefaultFileName.pdf, as set above.
			string pdf = Path.Combine(dir, name + ".pdf"), secret = Path.Combine(dir, name + "-encrypted.pdf");
			PDFDocumentControl doc = new PDFDocumentControl();
			// && short-circuits, so a failed Open skips encryption and saving, while Close still
			// runs.
			bool saved = doc.Open(pdf, null) && doc.Encrypt128("owner", "user", 4) && doc.Save(secret);
			doc.Close();
			Console.WriteLine(saved ? "Encrypted to " + secret + " (user password \"user\")" : "Encryption failed");
			return saved ? 0 : 1;
		}
	}
}
