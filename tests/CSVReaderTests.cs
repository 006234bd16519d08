/*
 * Checks CSVReader on quoted cells holding commas, doubled quotes and line breaks, on empty cells,
 * and on CRLF and LF row ends.
 */
using Xunit;

public class CSVReaderTests
{
	[Fact]
	public void ParsesQuotedCellsAndRows()
	{
		CSVReader csv = new CSVReader(',', "id,name,desc\r\ngully,\"Gully, the \"\"Brave\"\"\",x\nknolan,,\"two\nlines\"");
		Assert.Equal(3, csv.GetRowCount());
		Assert.Equal("Gully, the \"Brave\"", csv.GetCell(1, 1));
		Assert.Equal("", csv.GetCell(2, 1));
		Assert.Equal("two\nlines", csv.GetCell(2, 2));
		// Row 0 has columns 0 to 2, so column 3 reads back as null.
		Assert.Null(csv.GetCell(0, 3));
	}
}
