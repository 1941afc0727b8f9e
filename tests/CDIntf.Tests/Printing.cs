using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// The tests share the stand-in driver's printers, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CDIntf.Tests
{
	/// <summary>
	/// Prints text files to PDF through CDIntfControl, into a folder of the test's own.
	/// </summary>
	public class Printing : IDisposable
	{
		protected readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		protected readonly CDIntfControl Printer = new CDIntfControl();

		public Printing()
		{
			Directory.CreateDirectory(Dir);
			Assert.True(Printer.DriverInit("Test PDF"));
			Printer.SetDefaultConfig();
			Printer.SetWatermark("", "", 0, 0, 0, 0, 0, false);
			Printer.DefaultDirectory = Dir;
		}

		/// <summary>
		/// Prints the lines "prefix 1" to "prefix count" to name.pdf and returns its path.
		/// </summary>
		protected string Print(string name, string prefix, int count)
		{
			string text = Path.Combine(Dir, name + ".txt");
			File.WriteAllLines(text, Enumerable.Range(1, count).Select(i => prefix + " " + i));
			Printer.DefaultFileName = name;
			Assert.NotEqual(0, Printer.BatchConvert(text));
			return Path.Combine(Dir, name + ".pdf");
		}

		protected static string Raw(string pdf)
		{
			return File.ReadAllText(pdf, Encoding.GetEncoding(28591));
		}

		protected static int Pages(string pdf)
		{
			return Regex.Matches(Raw(pdf), @"/Type\s*/Page\b").Count;
		}

		/// <summary>
		/// The document's text, read back through PDFDocumentControl's plain text export.
		/// </summary>
		protected string Text(string pdf, string password = null)
		{
			string text = Path.Combine(Dir, Path.GetRandomFileName());
			var doc = new PDFDocumentControl();
			Assert.True(doc.Open(pdf, password));
			Assert.True(doc.ExportToRTF(text, acRtfExportOptions.acRtfExportOptionsText, false));
			doc.Close();
			return File.ReadAllText(text);
		}

		public void Dispose()
		{
			Printer.Dispose();
			Directory.Delete(Dir, true);
		}
	}
}
