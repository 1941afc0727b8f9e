/*
 * Checks PDFDocumentControl against PDFs that the Printing base prints fresh for each test. Each
 * test opens, edits and saves through Doc, then inspects the result as exported text (Text) or raw
 * bytes (Raw, Pages). xUnit builds a new instance per test, so Doc, Printer and the folder are
 * never shared between tests.
 */
using System.IO;
using Xunit;

namespace CDIntf.Tests
{
	public class DocumentTests : Printing
	{
		private readonly PDFDocumentControl Doc = new PDFDocumentControl();

		[Fact]
		public void OpenFailsOnMissingFileAndWrongPassword()
		{
			Assert.False(Doc.Open(Path.Combine(Dir, "missing.pdf"), null));
			string plain = Print("plain", "Line", 1);
			// The descriptor count is taken before any Open, so leaks can be measured against it.
			int files = OpenFiles();
			Assert.True(Doc.Open(plain, null));
			Assert.True(Doc.Open(plain, null));
			// Two Opens of the same file add only one descriptor, so reopening releases the
			// earlier file.
			Assert.Equal(files + 1, OpenFiles());
			Assert.True(Doc.Encrypt128("owner", "user", 4));
			Assert.True(Doc.Linearize());
			Doc.Optimize(1);
			string saved = Path.Combine(Dir, "secret.pdf");
			Assert.True(Doc.Save(saved));
			Assert.True(Doc.Close());
			// Nothing is open after Close, so Save fails.
			Assert.False(Doc.Save(saved));
			var other = new PDFDocumentControl();
			Assert.True(other.Open(saved, "owner"));
			other.Dispose();
			// The closed and disposed documents have released every descriptor they held.
			Assert.Equal(files, OpenFiles());
			// The saved copy is encrypted: opening fails with no password and with a wrong one,
			// while the owner password (above) and the user password (below) both work.
			Assert.False(Doc.Open(saved, null));
			Assert.False(Doc.Open(saved, "wrong"));
			Assert.Contains("Line 1", Text(saved, "user"));
			Assert.Contains("/Linearized", Raw(saved));
		}

		/// <summary>
		/// The files this process holds open, the documents' among them.
		/// </summary>
		private static int OpenFiles()
		{
			// Counts every descriptor under /proc/self/fd, not only PDF files, so only differences
			// between counts are meaningful.
			return Directory.GetFileSystemEntries("/proc/self/fd").Length;
		}

		[Fact]
		public void AppendAddsPagesInOrder()
		{
			Assert.True(Doc.Open(Print("first", "Alpha", 1), null));
			Assert.True(Doc.Append(Print("second", "Beta", 1), null));
			string saved = Path.Combine(Dir, "both.pdf");
			Assert.True(Doc.Save(saved));
			string text = Text(saved);
			// Requires "Alpha 1" to appear at all and to come before "Beta 1"; the text is passed
			// as the failure message.
			Assert.True(text.IndexOf("Alpha 1") >= 0 && text.IndexOf("Alpha 1") < text.IndexOf("Beta 1"), text);
		}

		[Fact]
		public void MergeLaysTheLayerOnEveryPageWhenRepeating()
		{
			string pages = Print("pages", "Line", 100);
			// The layer is printed with a different horizontal margin from the pages.
			Printer.HorizontalMargin = 1000;
			string layer = Print("layer", "Layer", 1);
			// With option 3 the layer must also appear on page 2, with option 2 only on page 1.
			foreach (int options in new[] { 3, 2 })
			{
				string merged = Path.Combine(Dir, "merged" + options + ".pdf");
				Assert.True(Doc.Open(pages, null));
				Assert.True(Doc.Merge(layer, null, options));
				Assert.True(Doc.Save(merged));
				// The text export separates pages with form feeds; 100 lines print as two pages.
				string[] text = Text(merged).Split('\f');
				Assert.Contains("Layer 1", text[0]);
				Assert.Equal(options == 3, text[1].Contains("Layer 1"));
			}
		}

		[Fact]
		public void PrintWritesThePageRangeAndCopies()
		{
			Assert.True(Doc.Open(Print("source", "Line", 100), null));
			Printer.DefaultFileName = "printed";
			Assert.True(Doc.Print("Test PDF", 2, 2, 2));
			string printed = Path.Combine(Dir, "printed.pdf");
			Assert.Equal(2, Pages(printed));
			string text = Text(printed);
			Assert.Contains("Line 71", text);
			Assert.DoesNotContain("Line 70", text);
			// Fails because the document has only two pages.
			Assert.False(Doc.Print("Test PDF", 2, 3, 1));
			Assert.False(Doc.Print("Unknown PDF", 1, 1, 1));
		}

		[Fact]
		public void ExportsCarryThePrintedText()
		{
			// Set before printing, so "DRAFT" reaches the exported RTF.
			Printer.SetWatermark("DRAFT", "Sans", 30, 0, 0x0000FF, 1000, 100, false);
			Assert.True(Doc.Open(Print("export", "Line", 100), null));
			string file = Path.Combine(Dir, "out");
			Assert.True(Doc.ExportToRTF(file + ".rtf", acRtfExportOptions.acRtfExportOptionsAdvancedRTF, true));
			Assert.Contains("\\page", File.ReadAllText(file + ".rtf"));
			Assert.Matches(@"Line 100\\par", File.ReadAllText(file + ".rtf"));
			Assert.Contains("DRAFT", File.ReadAllText(file + ".rtf"));
			Assert.True(Doc.ExportToHTML(file + ".html", acHtmlExportOptions.acHtmlExportOptionsLayers));
			Assert.Matches("position:absolute(.|\n)*Line 1(.|\n)*position:absolute(.|\n)*Line 100", File.ReadAllText(file + ".html"));
			Assert.True(Doc.ExportToHTML(file + "-pages.html", acHtmlExportOptions.acHtmlExportOptionsMultiplePages));
			// The multi-page export writes page 2 to a file with "2" inserted before the
			// extension.
			Assert.Contains("Line 100", File.ReadAllText(file + "-pages2.html"));
			Assert.True(Doc.ExportToEXCEL(file + ".xml", acExcelExportOptions.acExcelExportOptionsMultipleSheets));
			Assert.Contains("<Cell><Data ss:Type=\"String\">Line 100</Data></Cell>", File.ReadAllText(file + ".xml"));
			Assert.True(Doc.ExportToJPEG(file + ".jpg", acJpegExportOptions.acJpegExportOptionsLow));
			// The JPEG export writes one file per page: "out2.jpg" begins with the JPEG marker
			// byte 0xFF, and there is no third page.
			Assert.Equal(0xFF, File.ReadAllBytes(file + "2.jpg")[0]);
			Assert.False(File.Exists(file + "3.jpg"));
		}
	}
}
