/*
 * Reads a QIF text file into a DataTable and shows it in a read-only grid form. The parser checks
 * the "!Type:" header line, then groups the following lines into records ended by "^", turning
 * each line's first character into a column name and the rest into that column's value. The form
 * implements the view interface and hands itself to a presenter when it is built. File > Open
 * passes the chosen path to the presenter, which calls ParseFile and then SetData or ShowMessage
 * on the form. SetData rebuilds the grid from scratch on every call, behind a hidden placeholder
 * column at index 0.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace WindowsFormsApplication1
{
    static public class QIFParser
    {
		/// <summary>
		/// Throws for an unopenable file or a header that is not "!Type:&lt;name&gt;"; otherwise
		/// returns one row per record, with string columns created in the order their field letters
		/// first appear.
		/// </summary>
		static public System.Data.DataTable ParseFile(string filename)
		{
			using (StreamReader sr = File.OpenText(filename))
			{
				string input;
				
				// The first row is the file header
				input = sr.ReadLine();
				// Limiting the split to 2 parts keeps any further colons in the type part;
				// "!Type:Bank" gives ["!Type", "Bank"], while a header with no colon gives one
				// element and is rejected below.
				string[] headerRow = input.Split(_headerRowDelimiter, 2);
				
				if (headerRow.Length != 2)
				{
					throw new Exception("Header of the data file is corrupt.");
				}
				// The true argument makes the comparison ignore case, so "!type" is accepted as
				// well.
				if (String.Compare(headerRow[0], "!Type", true) != 0)
				{
					throw new Exception("Header of the data file is corrupt (missing !Type:)");
				}
				// Picks which letter map is used for every field line in the file; "INVST" also
				// matches.
				bool isInvestmentFormat = (String.Compare(headerRow[1], "Invst", true) == 0);
				
				// The table name carries the type part, which SetData later shows as "Type:Bank".
				System.Data.DataTable qifTable = new System.Data.DataTable(headerRow[1]);
				// Null means no record is open; the first field line after a "^" opens a new row.
				System.Data.DataRow qifTableRow = null;
				
                // The subsequent rows are the fields of the transaction, with
                // "^" at the end.
				while ((input = sr.ReadLine()) != null)
				{
					if (input == String.Empty)
					{
						continue;
					}
					// Consecutive "^" lines add no empty rows, because a row is only created when
					// a field line arrives.
					if (input == "^")
					{
						qifTableRow = null;
						continue;
					}
					
					// Don't have a row setup to hold this transaction?
					// OK, create one.
					if (qifTableRow == null)
					{
						// The row joins the table at once, so columns added later for new letters
						// also apply to it; rows made before such a column existed hold DBNull in
						// it.
						qifTableRow = qifTable.NewRow();
						qifTable.Rows.Add(qifTableRow);
					}
					
					// Only the first character picks the column: "N" becomes "Action" in an
					// investment file but "Num" otherwise.
					string columnName = isInvestmentFormat 
					                  ? type_to_column_investment(input[0])
					                  : type_to_column_non_investment(input[0]);
					if (!qifTable.Columns.Contains(columnName))
					{
						qifTable.Columns.Add(columnName);
					}
					// Drops the letter, so "T-12.50" stores "-12.50"; a letter repeated within one
					// record overwrites its earlier value in that row.
					qifTableRow[columnName] = input.Substring(1);
				}
				
				return qifTable;
			}
		}
        /// <summary>
        /// Unknown letters map to "???: " plus the letter, so "X" becomes "???: X" and each unknown
        /// letter still gets its own column.
        /// </summary>
        private static string type_to_column_non_investment(char type)
        {
            switch (type)
            {
                case 'D':
                    return "Date";
                case 'T':
                    return "Amount";
                case 'C':
                    return "Cleared status";
                case 'N':
                    return "Num";
                case 'P':
                    return "Payee";
                case 'M':
                    return "Memo";
                case 'A':
                    return "Address";
                case 'L':
                    return "Category";
                case 'S':
                    return "Category in split";
                case 'E':
                    return "Memo in split";
                case '$':
                    return "Dollar amount of split";
                default:
                    return "???: " + type;
            }
        }
        /// <summary>
        /// Same scheme as the non-investment map, but several letters mean something else here,
        /// e.g. "T" is "Transaction amount" and "L" is "Account for the transfer".
        /// </summary>
        private static string type_to_column_investment(char type)
        {
            switch (type)
            {
                case 'D':
                    return "Date";
                case 'N':
                    return "Action";
                case 'Y':
                    return "Security";
                case 'I':
                    return "Price";
                case 'Q':
                    return "Quantity";
                case 'T':
                    return "Transaction amount";
                case 'C':
                    return "Cleared status";
                case 'P':
                    return "Text";
                case 'M':
                    return "Memo";
                case 'O':
                    return "Commission";
                case 'L':
                    return "Account for the transfer";
                case '$':
                    return "Amount transferred";
                default:
                    return "???: " + type;
            }
        }

		static private char[] _headerRowDelimiter = { ':' };
    }


    public class PellelixQIFviewer : Form, IQIFViewerView
    {
        private System.ComponentModel.IContainer components = null;
        private DataGridView dataGridView1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private Label typeLabel;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;

        /// <summary>
        /// Maps a grid column header to its column index; reset_grid empties it along with the
        /// grid.
        /// </summary>
        private Dictionary<string, int> cols = new Dictionary<string, int>();

        private QIFViewerPresenter presenter = new QIFViewerPresenter();

        public PellelixQIFviewer()
        {
            // Must run before the presenter gets this view, because OnViewReady leads to SetData,
            // which touches dataGridView1 and typeLabel.
            InitializeComponent();
            // OnViewReady resets the grid through SetData(null).
            presenter.View = this;
            presenter.OnViewReady();
        }
        /// <summary>
        /// Clearing rows before columns and then adding the hidden "x" column leaves exactly one
        /// column at index 0, which the shifted value arrays in SetData rely on.
        /// </summary>
        private void reset_grid()
        {
            dataGridView1.Rows.Clear();
            dataGridView1.Columns.Clear();
            dataGridView1.Columns.Add("x", "x");
            dataGridView1.Columns[0].Visible = false;
            cols.Clear();
        }

        private string type_to_column_non_investment(char type)
        {
            switch (type)
            {
                case 'D':
                    return "Date";
                case 'T':
                    return "Amount";
                case 'C':
                    return "Cleared status";
                case 'N':
                    return "Num";
                case 'P':
                    return "Payee";
                case 'M':
                    return "Memo";
                case 'A':
                    return "Address";
                case 'L':
                    return "Category";
                case 'S':
                    return "Category in split";
                case 'E':
                    return "Memo in split";
                case '$':
                    return "Dollar amount of split";
                default:
                    return "???: " + type;
            }
        }
        private string type_to_column_investment(char type)
        {
            switch (type)
            {
                case 'D':
                    return "Date";
                case 'N':
                    return "Action";
                case 'Y':
                    return "Security";
                case 'I':
                    return "Price";
                case 'Q':
                    return "Quantity";
                case 'T':
                    return "Transaction amount";
                case 'C':
                    return "Cleared status";
                case 'P':
                    return "Text";
                case 'M':
                    return "Memo";
                case 'O':
                    return "Commission";
                case 'L':
                    return "Account for the transfer";
                case '$':
                    return "Amount transferred";
                default:
                    return "???: " + type;
            }
        }
        
        private void addToRow(int row, string input)
        {
            string type = typeLabel.Text.Equals("Type:Invst")
                        ? this.type_to_column_investment(input[0])
                        : this.type_to_column_non_investment(input[0]);
            int index = -1;
            if (cols.ContainsKey(type))
            {
                index = cols[type];
            }
            else
            {
                dataGridView1.Columns.Add(type, type);
                index = dataGridView1.Columns.Count-1;
                cols.Add(type, index);
            }
            dataGridView1.Rows[row].Cells[index].Value = input.Substring(1);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "QIF Files|*.qif";

            // Any result other than Cancel loads the selected file.
            if (openFileDialog1.ShowDialog() != DialogResult.Cancel)
            {
                presenter.LoadFile(openFileDialog1.FileName);
            }
        }

        /// <summary>
        /// Called with null from OnViewReady and with a parsed table from LoadFile; in both cases
        /// the previous grid is discarded first.
        /// </summary>
        public void SetData(System.Data.DataTable qifData)
        {
            this.reset_grid();
            if (qifData == null)
            {
                this.typeLabel.Text = "No File Loaded";
                return;
            }
            this.typeLabel.Text = "Type:" + qifData.TableName;
            foreach (System.Data.DataColumn column in qifData.Columns)
            {
                // Grid columns follow the table's column order, starting at index 1 after the
                // hidden "x".
                dataGridView1.Columns.Add(column.ColumnName, column.ColumnName);
            }
            foreach (System.Data.DataRow row in qifData.Rows)
            {
                // Index 0 of the grid row is the hidden placeholder column.
                object[] items = row.ItemArray;
                // For table columns Payee, Amount and a row ["Shop", "-5"], values becomes [null,
                // "Shop", "-5"], so Payee lands in grid column 1.
                object[] values = new object[items.Length + 1];
                items.CopyTo(values, 1);
                dataGridView1.Rows.Add(values);
            }
            // Columns then size to fit every cell's content.
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
        }

        public void ShowMessage(string message)
        {
            MessageBox.Show(message, "Kim's QIF Viewer");
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            // Keeps the grid tracking the form's size with fixed margins; the grid itself starts
            // 65 pixels down, below the menu and the type label.
            this.dataGridView1.Width = this.Width - 20;
            this.dataGridView1.Height = this.Height - 100;
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Kim's QIF Viewer.\nviewer.example\n(c) Kim Doe 2008",
                "Kim's QIF Viewer");
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only when called from Dispose(), not from the
            // finalizer, then lets the base form release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every control; the grid is read-only with programmatic edit mode and no
        /// user-added or user-deleted rows, so users can reorder columns but not change data, and
        /// Resize is wired to Form1_Resize.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataGridView1 = new DataGridView();
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.openToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.typeLabel = new Label();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToOrderColumns = true;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.dataGridView1.Location = new System.Drawing.Point(12, 65);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowTemplate.Height = 24;
            this.dataGridView1.Size = new System.Drawing.Size(844, 557);
            this.dataGridView1.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
                this.fileToolStripMenuItem,
                this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(868, 26);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.openToolStripMenuItem,
                this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(43, 22);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new EventHandler(this.openToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // typeLabel
            // 
            this.typeLabel.Location = new System.Drawing.Point(12, 35);
            this.typeLabel.Name = "typeLabel";
            this.typeLabel.Size = new System.Drawing.Size(844, 23);
            this.typeLabel.TabIndex = 3;
            this.typeLabel.Text = "No File Loaded";
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(50, 22);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // PellelixQIFviewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(868, 634);
            this.Controls.Add(this.typeLabel);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.menuStrip1);
            this.Name = "PellelixQIFviewer";
            this.Text = "Kim's QIF Viewer";
            this.Resize += new EventHandler(this.Form1_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
