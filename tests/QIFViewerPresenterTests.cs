/*
 * Runs the presenter against the real window and against a recording fake view. After a two-record
 * bank file loads, the test checks the window's label, grid rows and visible columns. OnViewReady
 * then returns the window to its empty state. A parse failure becomes a single ShowMessage call
 * carrying the parser's message, with no SetData call.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

namespace QIFViewer.Tests
{
    public class QIFViewerPresenterTests
    {
        [Fact]
        public void LoadedFileFillsTheWindowAndOnViewReadyEmptiesIt()
        {
            using (PellelixQIFviewer window = new PellelixQIFviewer())
            {
                QIFViewerPresenter presenter = new QIFViewerPresenter { View = window };
                // Single throws unless the window holds exactly one grid and one label among its
                // direct controls.
                DataGridView grid = window.Controls.OfType<DataGridView>().Single();
                Label label = window.Controls.OfType<Label>().Single();

                presenter.LoadFile(QIFParserTests.WriteQif(
                    "!Type:Bank", "D01/02/2008", "T-12.50", "^", "D01/03/2008", "PShop", "^"));

                // The label shows the header without its leading "!".
                Assert.Equal("Type:Bank", label.Text);
                Assert.Equal(2, grid.Rows.Count);
                // Only visible columns are compared, so hidden columns cannot fail this.
                Assert.Equal(new[] { "Date", "Amount", "Payee" },
                    grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText));
                Assert.Equal("-12.50", grid.Rows[0].Cells["Amount"].Value);
                Assert.Equal("Shop", grid.Rows[1].Cells["Payee"].Value);

                presenter.OnViewReady();

                Assert.Equal("No File Loaded", label.Text);
                Assert.Empty(grid.Rows);
                Assert.DoesNotContain(grid.Columns.Cast<DataGridViewColumn>(), c => c.Visible);
            }
        }

        /// <summary>
        /// Keeps every call so tests can check what reached the view without building a window.
        /// </summary>
        class RecordingView : IQIFViewerView
        {
            public List<DataTable> Data = new List<DataTable>();
            public List<string> Messages = new List<string>();
            public void SetData(DataTable qifData) { Data.Add(qifData); }
            public void ShowMessage(string message) { Messages.Add(message); }
        }

        [Fact]
        public void CorruptHeaderReachesShowMessageAndNoData()
        {
            RecordingView view = new RecordingView();
            QIFViewerPresenter presenter = new QIFViewerPresenter { View = view };

            presenter.LoadFile(QIFParserTests.WriteQif("!TypeBank", "T1", "^"));

            Assert.Equal(new[] { "Header of the data file is corrupt." }, view.Messages);
            Assert.Empty(view.Data);
        }
    }
}
