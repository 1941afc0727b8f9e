/*
 * Checks CDIntfControl printing through the Printing base. It covers the page count with a
 * watermark, the order of captured events with a bookmark added at each StartPage, and
 * BatchConvert failures with their error messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CDIntf.Tests
{
	public class PrintTests : Printing
	{
		[Fact]
		public void BatchConvertPrintsEveryPageWithWatermark()
		{
			Printer.SetWatermark("DRAFT", "Sans", 30, 0, 0x0000FF, 200, 1500, true);
			Assert.Equal(2, Pages(Print("text", "Line", 100)));
		}

		[Fact]
		public void CapturedEventsComeInOrderAndPagesGetBookmarks()
		{
			var events = new List<string>();
			var ids = new HashSet<int>();
			// Keeps the last page's device context so it can be tried again once the job has
			// finished.
			IntPtr jobDC = IntPtr.Zero;
			Printer.EnabledPre += () => events.Add("EnabledPre");
			Printer.StartDocPre += () => events.Add("StartDocPre");
			Printer.StartDocPost += (id, dc) => { events.Add("StartDocPost"); ids.Add(id); };
			Printer.StartPage += (id, dc) =>
			{
				events.Add("StartPage");
				ids.Add(id);
				jobDC = dc;
				// The title number is the count of StartPage entries so far, which gives "Page 1"
				// and then "Page 2".
				Assert.NotEqual(0, Printer.SetBookmark(dc, 0, "Page " + events.Count(e => e == "StartPage")));
			};
			Printer.EndPage += (id, dc) => { events.Add("EndPage"); ids.Add(id); };
			Printer.EndDocPre += (id, dc) => { events.Add("EndDocPre"); ids.Add(id); };
			Printer.EndDocPost += (id, dc) => { events.Add("EndDocPost"); ids.Add(id); };
			Assert.True(Printer.CaptureEvents(true));
			string pdf = Print("events", "Line", 100);
			// The expected sequence for a two-page job: one StartPage/EndPage pair per page,
			// between the document events.
			Assert.Equal(new[] { "EnabledPre", "StartDocPre", "StartDocPost", "StartPage", "EndPage", "StartPage", "EndPage", "EndDocPre", "EndDocPost" }, events);
			// Every job event carries the same id.
			Assert.Single(ids);
			Assert.Contains("(Page 1)", Raw(pdf));
			Assert.Contains("(Page 2)", Raw(pdf));
			// The device context no longer accepts bookmarks after the job ends.
			Assert.Equal(0, Printer.SetBookmark(jobDC, 0, "After the job"));

			Assert.True(Printer.CaptureEvents(false));
			events.Clear();
			Print("quiet", "Line", 1);
			// The handlers stay attached, but with capture off none of them fire.
			Assert.Empty(events);
		}

		[Fact]
		public void BatchConvertFailsWithoutFileNameOrInput()
		{
			string text = Path.Combine(Dir, "input.txt");
			File.WriteAllText(text, "Line");
			// An empty DefaultFileName makes BatchConvert return 0 with a message naming "File
			// Name".
			Printer.DefaultFileName = "";
			Assert.Equal(0, Printer.BatchConvert(text));
			Assert.Contains("File Name", Printer.GetLastErrorMsg());
			Printer.DefaultFileName = "out";
			Assert.Equal(0, Printer.BatchConvert(Path.Combine(Dir, "missing.txt")));
			Assert.Contains("missing.txt", Printer.GetLastErrorMsg());
		}
	}
}
