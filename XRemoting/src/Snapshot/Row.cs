/*
 * Represents one snapshot row as a list of field values. Each value is either a string or a string
 * array for a column marked IsMultiple, and is paired with header values: flags, stock code,
 * market and push code. CreateRow splits a '#'-separated buffer, reads the header from the first
 * four parts and matches the rest to the parent SnapshotResponse's Columns. ToString rebuilds that
 * layout from formatted values. The read methods look up the column definition by index in the
 * parent and pass values through GetFormatted.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Globalization;
using XRemoting.XInfo;
using XRemoting.Commons;

namespace XRemoting.Snapshot
{
    internal class Row : System.Collections.CollectionBase
    {
        
        /// <summary>
        /// The codes start at "0", the same value ToString writes for an empty code.
        /// </summary>
        private string stockCode = "0";
        
        private string market = "0";
        
        private string pushCode = "0";
        
        /// <summary>
        /// The IDs start at MinValue, and nothing here sets them while parsing.
        /// </summary>
        private long tradeGroupID = Int64.MinValue;
        
        private long infoGroupID = Int64.MinValue;
        
        private long commissionGroupID = Int64.MinValue;
        
        private int productID = Int32.MinValue;
        
        private const string ESCAPE_CHAR = "\\";
        
        /// <summary>
        /// The backslash is listed first, so the backslashes that later replacements insert are not
        /// escaped again.
        /// </summary>
        public static char[] ESCAPE_CHARS = new char[] {
                '\\',
                '|',
                '#',
                '|',
                '\r',
                '\n'};
        
        private Flags rowFlags;
        
        private SnapshotResponse parent;
        
        /// <summary>
        /// Used only by CreateRow, which sets the parent and flags itself.
        /// </summary>
        private Row()
        {
        }
        
        public Row(Flags flagParam, SnapshotResponse parentParam)
        {
            rowFlags = flagParam;
            parent = parentParam;
        }
        
        /// <summary>
        /// Chatalog Code of this row item
        /// </summary>
        public string StockCode
        {
            get
            {
                return stockCode;
            }
            set
            {
                stockCode = value;
            }
        }
        
        /// <summary>
        /// Catalog Market of this row item
        /// </summary>
        public string MarketCode
        {
            get
            {
                return market;
            }
            set
            {
                market = value;
            }
        }
        
        /// <summary>
        /// Catalog Push Code of this row item
        /// </summary>
        public string PushCode
        {
            get
            {
                return pushCode;
            }
            set
            {
                pushCode = value;
            }
        }

        public int ProductID
        {
            get { return productID; }
            set { productID = value; }
        }

        public long TradeGroupID
        {
            get { return tradeGroupID; }
            set { tradeGroupID = value; }
        }

        public long InfoGroupID
        {
            get { return infoGroupID; }
            set { infoGroupID = value; }
        }

        public long CommissionGroupID
        {
            get { return commissionGroupID; }
            set { commissionGroupID = value; }
        }

        public Flags RowFlags
        {
            get
            {
                return rowFlags;
            }
            set
            {
                rowFlags = value;
            }
        }

        public SnapshotResponse Parent
        {
            get
            {
                return parent;
            }
        }
        
        /// <summary>
        /// This class is a collection of raw fields
        /// this accessor gives back raw fields given a column index
        /// </summary>
        public object this[int index]
        {
            // Returns the stored object, which is a string or a string array depending on the
            // column.
            get
            {
                return InnerList[index];
            }
            set
            {
                InnerList[index] = value;
            }
        }

        /// <summary>
        /// Gets a value as a raw string
        /// </summary>
        /// <param name="index">Column index</param>
        /// <returns></returns>
        public string GetRawValue(int index)
        {
            return InnerList[index].ToString();
        }
        
        /// <summary>
        /// Gets a value as a raw string
        /// </summary>
        /// <param name="dbIdentifier">Column name</param>
        /// <returns></returns>
        public string GetRawValue(string dbIdentifier)
        {
            // GetOrdinal on the parent turns the column name into the index used by InnerList.
            return GetRawValue(Parent.GetOrdinal(dbIdentifier));
        }
        
        /// <summary>
        /// Gets a formatted value as a string
        /// </summary>
        /// <param name="index">Column index</param>
        /// <returns>Value ad string apllying formatter rules</returns>
        public string GetString(int index)
        {
            // Converts the stored value to text first, then formats it by the type of the column
            // at the same index.
            return GetFormatted(InnerList[index].ToString(),index);
        }

        /// <summary>
        /// Format the data value according column definition
        /// </summary>
        /// <param name="data">Data in a explicit</param>
        /// <param name="index">Column index</param>
        /// <returns></returns>
        public string GetFormatted(string data, int index)
        {
            // The first branch that matches wins, so for example a DBTIME value whose length is
            // not 8 falls through to the final branch and is returned unchanged.
            Column c = parent.Columns[index];
            
            double numericVal;
            // Numbers are reformatted only for double columns with a precision above zero. The
            // "ND" and "-" placeholders and non-numeric text stay as they are.
            if (Column.TypeOfContainedData(c.Type)==typeof(double) 
                && !(data.Equals("ND"))
                && !(data.Equals("-"))
                && XInfoCulture.IsNumeric(data, out numericVal) 
                && c.Precision > 0)
            {
                return numericVal.ToString(c.NumberFormat,CultureInfo.InvariantCulture);
            }
            else if(c.Type == ContainedTypes.DBDATE)
            {
                return Utilities.ConvertDBDateToDate(data);
            }
            else if(c.Type == ContainedTypes.DBTIME && data.Length == 8)
            {
                return Utilities.ConvertDBDateToTime(data);
            }
            else if(c.Type == ContainedTypes.DBDATETIME && data.Length == 17)
            {
                return Utilities.ConvertDBDateToDateTime(data);
            }
            else if (c.Type == ContainedTypes.TXTM424 && parent.ChannelGroup == 1)
			{
                return Utilities.MaskM424(data);
			}
            else if (c.Type == ContainedTypes.TXTM427 && parent.ChannelGroup == 1)
            {
                return Utilities.MaskM427(data);
            }
            else if (c.Type == ContainedTypes.DTE)
            {
                DateTime dt;
                if(XInfoCulture.IsDate(data,out dt))
                {
                    // A year of 9999 is shown as blank, and so is text that does not parse as a
                    // date.
                    if(dt.Year == 9999)
                    {
                        return string.Empty;
                    }
                    return data;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return data;
            }
        }

        /// <summary>
        /// Gets a formatted value as a string
        /// </summary>
        /// <param name="dbIdentifier">Column name</param>
        /// <returns>Value as as string apllying formatter rules</returns>
        public string GetString(string dbIdentifier)
        {
            return GetString(parent.GetOrdinal(dbIdentifier));
        }

        /// <summary>
        /// Gets a colum value as an string array
        /// </summary>
        /// <param name="index">Column index</param>
        /// <returns>Array of values</returns>
        public string[] GetStringArray(int index)
        {
            // The array is cloned so formatting does not overwrite the stored raw values. The cast
            // throws for a column that holds a single string.
            string[] arrayData = (string[])((string[])InnerList[index]).Clone();
            for(int i = 0;i<arrayData.Length;i++)
            {
                arrayData[i]=this.GetFormatted(arrayData[i],index);
            }
            return arrayData;
        }

        /// <summary>
        /// Get a length of values from a field values array
        /// </summary>
        /// <param name="dbIdentifier">Column name</param>
        /// <param name="arrayIndex">Array index</param>
        /// <returns>A value as a string</returns>
        public string GetStringFromArrayField(string dbIdentifier,int arrayIndex)
        {
            return GetStringFromArrayField(Parent.GetOrdinal(dbIdentifier),arrayIndex);
        }

        /// <summary>
        /// Get a length of values from a field values array
        /// </summary>
        /// <param name="index">Column index</param>
        /// <param name="arrayIndex">Array index</param>
        /// <returns></returns>
        public string GetStringFromArrayField(int index,int arrayIndex)
        {
            // The cast needs an array-valued column, and an arrayIndex outside the array throws.
            string[] arrayData = (string[])InnerList[index];
            return GetFormatted(arrayData[arrayIndex],index);
        }

        /// <summary>
        /// See GetStringArray(int index)
        /// </summary>
        /// <param name="dbIndentifier">Column name</param>
        /// <returns></returns>
        public string[] GetStringArray(string dbIndentifier)
        {
            return GetStringArray(Parent.GetOrdinal(dbIndentifier));
        }

        public static Row CreateRow(string rowBuffer,SnapshotResponse parentParam)
        {
            Row row = new Row();
            row.parent = parentParam;
            // For example, with two columns, "F#S#M#P#a#b~c" gives six parts. The four header
            // parts come first, then "a" stored as a string and "b~c" split into an array.
            string[] arrRowBuffer = rowBuffer.Split('#');
            if(arrRowBuffer.Length >= 4)
            {
                // The header parts are chosen by the Constants indices. The Flags constructor can
                // throw on a malformed flags part.
                row.rowFlags = new Flags(arrRowBuffer[Constants.COL_FLAGS]);
                row.stockCode = arrRowBuffer[Constants.COL_CODICE_TITOLO];
                row.market = arrRowBuffer[Constants.COL_MARKET];
                row.pushCode = arrRowBuffer[Constants.COL_CODICE_PUSH];

                // The number of parts after the header must equal the column count exactly, or the
                // row is rejected.
                if(parentParam.Columns.Count != arrRowBuffer.Length-4)
                {
                    throw new ArgumentException("The buffer to create a row does not match with column definitions");
                }

                int i = 4;
                foreach(Column c in parentParam.Columns)
                {
                    if(!c.IsMultiple)
                    {
                        // A '~' in a single-valued column is rejected, because '~' separates the
                        // items of array values.
                        if(arrRowBuffer[i].IndexOf("~") > -1)
                        {
                            throw new ArgumentException("The buffer to create a row is not formally correct because in a filed value not define as an array is present the tokens separator");
                        }
                        row.Add(arrRowBuffer[i]);
                    }
                    else
                    {
                        row.Add(arrRowBuffer[i].Split('~'));
                    }
                    i++;
                }

                return row;
            }
            else
            {
                throw new ArgumentException("The row buffer is not correctly formatted","rowBuffer");
            }
        }

        public object[] ToArray()
        {
            return InnerList.ToArray();
        }

        /// <summary>
        /// Writes the same '#' layout that CreateRow reads, but with formatted values, so the
        /// output can differ from the original buffer. It ends with a CRLF.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(128);
            sb.Append(this.rowFlags.ToString()).Append("#");

            // An empty or null code is written as "0", which keeps the header at four parts.
            if(String.IsNullOrEmpty(stockCode))
            {
                sb.Append("0").Append("#");
            }
            else
            {
                sb.Append(this.stockCode).Append("#");
            }

            if (String.IsNullOrEmpty(market))
            {
                sb.Append("0").Append("#");
            }
            else
            {
                sb.Append(this.market).Append("#");
            }

            if (String.IsNullOrEmpty(pushCode))
            {
                sb.Append("0").Append("#");
            }
            else
            {
                sb.Append(this.pushCode).Append("#");
            }

            int i = 0;
            bool first = true;
            
            foreach (Column c in Parent.Columns)
            {
                if(first)
                {
                    first = false;
                }
                else
                {
                    sb.Append("#");
                }

                if(!c.IsMultiple)
                {
                    sb.Append(this.GetString(i));
                }
                else
                {
                    // Array items are joined with '~', the separator CreateRow splits on.
                    sb.Append(String.Join("~",GetStringArray(i)));
                }

                i++;
            }

            sb.Append("\r\n");

            return sb.ToString();
        }



        /// <summary>
        /// Cuts the text to 50 characters, capitalizes the first letter of each space-separated
        /// word, lowercases the rest, then escapes it. For example, "HELLO  WORLD" gives "Hello
        /// World". The empty piece between the two spaces is kept, so the spacing is preserved.
        /// </summary>
        public static string FormatDescription(string s)
        {
            if(s.Length>50)
            {
                s = s.Substring(0,50);
            }

            string[] arrDescription = s.Split(' ');
            for (int i = 0; i < arrDescription.Length; i++)
            {
                if( arrDescription[i].Length>0)
                {
                    arrDescription[i] = arrDescription[i].Substring(0, 1).ToUpper() +
                        arrDescription[i].Substring(1).ToLower();
                }
                else
                {
                    arrDescription[i] = arrDescription[i].ToLower();
                }
            }

            return EscapeForSnapshot(String.Join(" ", arrDescription));
        }

        public int AddField(string value, bool escape)
        {
            // Returns the new item's position in the list.
            if (escape)
                return InnerList.Add(EscapeForSnapshot(value));
            else
                return InnerList.Add(value);
        }

        public int AddArrayField(string[] value, bool escape)
        {
            // Escaping replaces the items in the caller's array in place, because that same array
            // is what gets stored.
            if (escape)
            {
                for (int i = 0; i < value.Length; i++)
                    value[i] = EscapeForSnapshot(value[i]);
            }

            return InnerList.Add(value);
        }

        /// <summary>
        /// The Add overloads store values as given, without escaping.
        /// </summary>
        public int Add(string[] value)
        {
            return AddArrayField(value, false);
        }

        public int Add(string value)
        {
            return AddField(value, false);
        }


        
        public static string EscapeForSnapshot(string data)
        {
            // An empty string is returned as it is. Only one leading "\n" is dropped.
            if (data == String.Empty)
            {
                return data;
            }

            if (data.Substring(0, 1).Equals("\n"))
            {
                data = data.Substring(1);
            }

            for (int i = 0; i < ESCAPE_CHARS.Length; i++)
            {
                if (data.IndexOf(ESCAPE_CHARS[i]) > -1)
                {
                    // Each listed character becomes a backslash followed by its three-digit
                    // decimal code. For example, '#' (35) becomes "\035" and '\n' (10) becomes
                    // "\010".
                    data = data.Replace(ESCAPE_CHARS[i].ToString(), ESCAPE_CHAR + ((int)ESCAPE_CHARS[i]).ToString().PadLeft(3, '0'));
                }
            }
            return data;
        }
    
        public static string EscapeForNonHtmlDevices(string data)
        {
            // Removes every "<br>" regardless of case. For example, "a<BR>b" becomes "ab".
            return Regex.Replace(data, "<br>", string.Empty, RegexOptions.IgnoreCase);
        }
    }
}
