/*
 * Checks CDIntfControl's printer settings. Values written through one instance are read back
 * through a second instance initialized with the same printer name. The tests also cover
 * SetDefaultConfig resets, swapping the process's PRINTER variable, and refused calls that leave
 * an error message.
 */
using System;
using Xunit;

namespace CDIntf.Tests
{
	public class PrinterTests
	{
		[Fact]
		public void ParametersReadBackThroughAnotherHandle()
		{
			using (var first = new CDIntfControl())
			using (var second = new CDIntfControl())
			{
				Assert.True(first.DriverInit("Settings PDF"));
				first.FileNameOptions = 0x21;
				first.DefaultDirectory = "/tmp/out";
				first.DefaultFileName = "report";
				Assert.True(second.DriverInit("Settings PDF"));
				Assert.Equal(0x21, second.FileNameOptions);
				// FileNameOptions reads the same value as the "options" parameter.
				Assert.Equal(0x21, second.GetPrinterParamInt("options"));
				Assert.Equal("/tmp/out", second.DefaultDirectory);
				Assert.Equal("report", second.DefaultFileName);
				// A parameter that was never set reads back as an empty string.
				Assert.Equal("", second.GetPrinterParamString("Never Set"));
				// An empty parameter name is refused.
				Assert.False(second.SetPrinterParamString("", "value"));
			}
		}

		[Fact]
		public void EmptyPrinterNameFailsWithMessage()
		{
			var printer = new CDIntfControl();
			Assert.False(printer.DriverInit(""));
			Assert.NotEqual("", printer.GetLastErrorMsg());
		}

		[Fact]
		public void SetDefaultConfigRestoresPageSettings()
		{
			using (var printer = new CDIntfControl())
			{
				Assert.True(printer.DriverInit("Page PDF"));
				printer.SetPaperSize = 1;
				printer.SetOrientation = 2;
				printer.HorizontalMargin = 100;
				printer.VerticalMargin = 50;
				printer.JPegLevel = 7;
				printer.ImageOptions = 3;
				printer.DefaultFileName = "page";
				Assert.Equal(new[] { 1, 2, 100, 50, 7, 3 }, new[] { printer.SetPaperSize, printer.SetOrientation, printer.HorizontalMargin, printer.VerticalMargin, printer.JPegLevel, printer.ImageOptions });
				Assert.True(printer.SetDefaultConfig());
				// After the reset: paper size 9, orientation 1, and zero margins, JPEG level and
				// image options.
				Assert.Equal(new[] { 9, 1, 0, 0, 0, 0 }, new[] { printer.SetPaperSize, printer.SetOrientation, printer.HorizontalMargin, printer.VerticalMargin, printer.JPegLevel, printer.ImageOptions });
				Assert.Equal("", printer.DefaultFileName);
			}
		}

		[Fact]
		public void DefaultPrinterIsSetAndRestored()
		{
			// Gives RestoreDefaultPrinter a known earlier value to return to.
			Environment.SetEnvironmentVariable("PRINTER", "Before");
			using (var printer = new CDIntfControl())
			{
				Assert.True(printer.DriverInit("Default PDF"));
				Assert.True(printer.SetDefaultPrinter());
				// SetDefaultPrinter writes the printer's name into this process's PRINTER
				// variable.
				Assert.Equal("Default PDF", Environment.GetEnvironmentVariable("PRINTER"));
				Assert.True(printer.RestoreDefaultPrinter());
				Assert.Equal("Before", Environment.GetEnvironmentVariable("PRINTER"));
			}
		}

		[Fact]
		public void EnablePrinterIsRefused()
		{
			using (var printer = new CDIntfControl())
			{
				Assert.True(printer.DriverInit("Licensed PDF"));
				// EnablePrinter returns false and leaves an error message.
				Assert.False(printer.EnablePrinter("Company", "Code"));
				Assert.NotEqual("", printer.GetLastErrorMsg());
			}
		}
	}
}
