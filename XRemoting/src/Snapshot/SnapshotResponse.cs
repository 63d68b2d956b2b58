/*
 * Holds a tabular server snapshot, or else an error message. A snapshot is an ordered list of
 * columns, a list of rows, a total row count and a map from each column's DbIdentifier to its
 * index. The string constructor parses the wire format that ToString writes back: column lines,
 * "|", total count, "|", row lines, "|". Rows read their fields through this object's column
 * lookups. Before serializing, DecimalPad sets each numeric column's Precision from the widest
 * decimal part found in its rows.
 */
using System;
using System.Collections;
using System.Text;
using XRemoting.Commons;
using XRemoting.XInfo;

namespace XRemoting.Snapshot
{
    internal class SnapshotResponse
    {
        /// <summary>
        /// Keys are column DbIdentifiers and values are the boxed indexes returned by columns.Add;
        /// a later column with the same identifier replaces the earlier mapping.
        /// </summary>
        private readonly Hashtable fieldIndexes;
        private readonly RowList rows;
        private readonly ColumnList columns;
        private int totalRows;
        private readonly string errorMessage;
        private readonly int channelGroup;

        public RowList Rows
        {
            get { return rows; }
        }

        public ColumnList Columns
        {
            get { return columns; }
        }

        public int TotalRows
        {
            get { return totalRows; }
            set { totalRows = value; }
        }

        public int ChannelGroup
        {
            get { return channelGroup; }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
        }

        public SnapshotResponse(string buffer, int channelGroupParam)
            : this(channelGroupParam)
        {
            // Accepts only an all-lowercase or all-uppercase tag; 7 is the length of "<error>", so
            // the message is the text between the opening and closing tags.
            if (buffer.StartsWith("<error>") || buffer.StartsWith("<error>".ToUpper()))
            {
                int errorEnd = buffer.IndexOf("</error>");
                if (errorEnd == -1) errorEnd = buffer.IndexOf("</error>".ToUpper());
                errorMessage = buffer.Substring(7, errorEnd - 7);
            }
            else
            {
                // The trailing "|" written by ToString gives an empty fourth part, so a
                // well-formed buffer splits into exactly four pieces; any other count leaves the
                // snapshot with no columns or rows.
                string[] mainArray = buffer.Split("|".ToCharArray());
                if (mainArray.Length == 4)
                {
                    // Empty lines, such as the one after the last CRLF, are skipped.
                    string[] columSnapshotArray = Utilities.Split(mainArray[0], "\r\n");
                    for (int i = 0; i < columSnapshotArray.Length; i++)
                    {
                        if (columSnapshotArray[i].Length > 0)
                        {
                            Column col = new Column(columSnapshotArray[i]);
                            fieldIndexes[col.DbIdentifier] = columns.Add(col);
                        }
                    }

                    // In ToString's output the count is followed by a CRLF; Int32.Parse accepts
                    // that trailing whitespace.
                    totalRows = Int32.Parse(mainArray[1]);

                    string[] rowsSnapshotArray = Utilities.Split(mainArray[2], "\r\n");
                    for (int i = 0; i < rowsSnapshotArray.Length; i++)
                    {
                        if (rowsSnapshotArray[i].Length > 0)
                        {
                            // Row.CreateRow receives this response so it can resolve columns while
                            // parsing, so the columns must be loaded before the rows.
                            Rows.Add(Row.CreateRow(rowsSnapshotArray[i], this));
                        }
                    }
                }
            }
            channelGroup = channelGroupParam;
        }

        public SnapshotResponse(int channelGroupParam)
        {
            columns = new ColumnList();
            rows = new RowList();
            fieldIndexes = new Hashtable();
            channelGroup = channelGroupParam;
        }

        /// <summary>
        /// Keeps only the exception's message, with no columns or rows and a channel group of 1.
        /// </summary>
        public SnapshotResponse(Exception ex) : this(1)
        {
            errorMessage = ex.Message;
        }

        /// <summary>
        /// Returns the index of the first DSC column, or -1 if there is none; the boxed index is
        /// turned back into an int by parsing its text.
        /// </summary>
        public int GetDescriptionCol()
        {
            ArrayList descrCol = GetColumnsByType(ContainedTypes.DSC);
            if (descrCol.Count > 0)
                return Int32.Parse(descrCol[0].ToString());
            return -1;
        }

        public ArrayList GetColumnsByType(ContainedTypes wantedTypeParam)
        {
            ArrayList result = new ArrayList();
            Column c;
            for (int colNum = 0; colNum < columns.Count; colNum++)
            {
                c = (Column)columns[colNum];
                if (c.Type.Equals(wantedTypeParam))
                    result.Add(colNum);
            }
            return result;
        }

        /// <summary>
        /// Matches on the .NET type that Column.TypeOfContainedData maps each column type to, so
        /// several ContainedTypes can land in one result.
        /// </summary>
        public ArrayList GetColumnsByFrameworkType(Type type)
        {
            ArrayList result = new ArrayList();
            Column c;
            for (int colNum = 0; colNum < columns.Count; colNum++)
            {
                c = (Column)columns[colNum];
                if (Column.TypeOfContainedData(c.Type).Equals(type))
                    result.Add(colNum);
            }
            return result;
        }

        public Column GetColumnByDbIdentifier(string dbIdentifier)
        {
            if (fieldIndexes.ContainsKey(dbIdentifier))
                return (Column)columns[(int)fieldIndexes[dbIdentifier]];
            return null;
        }

        /// <summary>
        /// The Hashtable indexer yields null for a missing key, which gives -1 here.
        /// </summary>
        public int GetOrdinal(string dbIdentifier)
        {
            if (fieldIndexes[dbIdentifier] != null)
                return (int)fieldIndexes[dbIdentifier];
            return -1;
        }

        public override string ToString()
        {
            if (errorMessage != null) return "<error>" + errorMessage + "</error>";

            StringBuilder sb = new StringBuilder(2048);
            // Runs before the columns are written, so their Precision reflects the current rows;
            // ToString therefore changes column state.
            DecimalPad();
            foreach (Column s in columns)
            {
                sb.Append(s.ToString());
            }
            sb.Append("|");
            sb.Append(totalRows.ToString()).Append("\r\n").Append("|");
            foreach (Row r in rows)
            {
                sb.Append(r.ToString());
            }
            sb.Append("|");
            return sb.ToString();
        }

        public Row CreateEmptyRow()
        {
            return new Row(Flags.Empty, this);
        }

        /// <summary>
        /// Unlike CreateEmptyRow, this adds one empty field per column, so the row lines up with
        /// the column list.
        /// </summary>
        public Row CreateRow()
        {
            Row r = new Row(Flags.Empty, this);
            for (int colIndex = 0; colIndex < columns.Count; colIndex++)
                r.AddField(String.Empty, true);
            return r;
        }

        public bool ContainsColumn(string columnIdentifier)
        {
            return fieldIndexes.ContainsKey(columnIdentifier);
        }

        public void DecimalPad()
        {
            Column c;
            int maxDecimals;
            ArrayList rtpNumericCols = GetColumnsByFrameworkType(typeof(double));
            foreach (int colIndex in rtpNumericCols)
            {
                c = Columns[colIndex];
                maxDecimals = 0;
                // Currency columns are fixed at two decimals whatever the data; other numeric
                // columns take the largest count seen, or 0 when no value has decimals.
                if (c.Type == ContainedTypes.CUR)
                    maxDecimals = 2;
                else
                    for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
                        CountMaxDecimals(c, ref maxDecimals, rowIndex);
                c.Precision = maxDecimals;

            }

        }

        private void CountMaxDecimals(Column c, ref int maxDecimals, int rowIndex)
        {
            string val;
            // Multi-valued columns are checked element by element, so one long value in an array
            // widens the whole column.
            if (!c.IsMultiple)
            {
                val = rows[rowIndex].GetString(c.DbIdentifier);
                CheckValueDecimals(val, ref maxDecimals);
            }
            else
            {
                string[] vals = rows[rowIndex].GetStringArray(c.DbIdentifier);
                for (int i = 0; i < vals.Length; i++)
                {
                    CheckValueDecimals(vals[i], ref maxDecimals);
                }
            }
        }

        private void CheckValueDecimals(string value, ref int maxDecimals)
        {
            // "ND", "-" and any text that IsNumeric rejects are ignored rather than counted.
            if (!value.Equals("ND") && !value.Equals("-"))
            {
                double doub;
                if (XInfoCulture.IsNumeric(value, out doub))
                {
                    // Reformats the number through XInfoCulture and counts the characters after
                    // the culture's decimal separator: with "." as the separator, "2.125" has it
                    // at index 1 and length 5, so 5 - 2 = 3 decimals.
                    string tmpVal = XInfoCulture.GetStringNumber(doub);
                    int indexOfDot = tmpVal.IndexOf(XInfoCulture.NumberFormat.NumberDecimalSeparator);
                    int numDec = 0;
                    if (indexOfDot > -1)
                        numDec = tmpVal.Length - (indexOfDot + 1);
                    if (numDec > maxDecimals)
                        maxDecimals = numDec;
                }
            }
        }
    }
}
