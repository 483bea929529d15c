/*
 * Tests the parser through temporary QIF files and checks the DataTable it returns. The table is
 * named after the header text following "Type:". Each "^" closes a record, and empty records add
 * no row. Columns appear in the order their codes are first met. A corrupt header throws a plain
 * Exception with a fixed message.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using WindowsFormsApplication1;
using Xunit;

namespace QIFViewer.Tests
{
    public class QIFParserTests
    {
        /// <summary>
        /// A fresh Guid names each file, so tests never read one another's data.
        /// </summary>
        internal static string WriteQif(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".qif");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void BankFileGivesOneRowPerRecordAndColumnsInOrderOfFirstAppearance()
        {
            // The trace gives rows from records one and three only; X is the first unknown code,
            // so it becomes the fourth column.
            DataTable table = QIFParser.ParseFile(WriteQif(
                "!Type:Bank", "D01/02/2008", "T-12.50", "PShop", "^",
                "", "^",
                "D01/03/2008", "Xodd", "T100.00", "^", "^"));

            Assert.Equal("Bank", table.TableName);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(new[] { "Date", "Amount", "Payee", "???: X" },
                table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("-12.50", table.Rows[0]["Amount"]);
            Assert.Equal("odd", table.Rows[1]["???: X"]);
            // Missing codes leave DBNull, not an empty string.
            Assert.Equal(DBNull.Value, table.Rows[1]["Payee"]);
        }

        [Fact]
        public void HeaderInAnyCaseSelectsTheInvestmentMapping()
        {
            // The lowercase header still picks investment names for N, Y, Q and T, and the table
            // name keeps the header's case.
            DataTable table = QIFParser.ParseFile(WriteQif(
                "!type:invst", "NBuy", "YACME", "Q10", "T-100.00", "^"));

            Assert.Equal("invst", table.TableName);
            Assert.Equal(new[] { "Action", "Security", "Quantity", "Transaction amount" },
                table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        /// <summary>
        /// A header with no colon and one without "Type:" get different messages.
        /// </summary>
        [Theory]
        [InlineData("!TypeBank", "Header of the data file is corrupt.")]
        [InlineData("!Account:Bank", "Header of the data file is corrupt (missing !Type:)")]
        public void CorruptHeaderThrowsWithItsMessage(string header, string message)
        {
            Exception x = Assert.Throws<Exception>(() => QIFParser.ParseFile(WriteQif(header, "T1", "^")));
            Assert.Equal(message, x.Message);
        }
    }
}
