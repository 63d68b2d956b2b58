using System;
using System.Text;
using XRemoting.Data;
using XRemoting.XInfo;
using XRemoting.Commons;

namespace XRemoting.Snapshot
{	
	/// <summary>
	/// Class used in order to manage snapshot structure.
	/// </summary>
	/// <remarks>
	/// For more detailed information about server side structure
	/// danno un occhiata alla classe java CwsColumn
	/// </remarks>
	internal class Column
	{
		
		#region Campi privati interni
		
		private string name;	
		private ContainedTypes type;
		private ColumnScope scope;
		private string service;
		private string pushTag;
		private string category;
		private string dbIdentifier;
        private BlinkMode blinkMode;
        private int precision;

		#endregion

		#region Proprietà 
		
		/// <summary>
		/// Gets or sets the name of the column
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the column
		/// </summary>
		public ContainedTypes Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}
		
        /// <summary>
        /// Get or sets the pushable service name
        /// </summary>
        public string Service
        {
            get
            {
                return this.service;
            }
            set
            {
                this.service = value;
            }
        }
	
		/// <summary>
		/// Gets or sets the push tag identifier for this column.
		/// </summary>
		public string PushTag
		{
			get
			{
				return this.pushTag;
			}
			set
			{
				this.pushTag = value;
			}
		}

		/// <summary>
		/// Gets or sets the category.
		/// </summary>
		public string Category
		{
			get
			{
				return this.category;
			}
			set
			{
				this.category = value;
			}
		}

		/// <summary>
		/// Gets or sets the database identifier for this column.
		/// </summary>
		public string DbIdentifier 
		{
			get
			{
				return this.dbIdentifier;
			}
			set
			{
				this.dbIdentifier = value;
                // Any identifier containing BID or ASK takes every digit it contains, in order, as
                // its book level. Example: "BID_2_X1" gives 21. No sign is applied here.
                if (this.dbIdentifier.Contains("BID") || this.dbIdentifier.Contains("ASK"))
                {
                    StringBuilder tempString = new StringBuilder();
                    int bookLevelTemp;
                    foreach (char c in this.dbIdentifier)
                    {
                        if (int.TryParse(c.ToString(), out bookLevelTemp))
                        {
                            tempString.Append(bookLevelTemp.ToString());
                        }
                    }
                    // Without digits, bookLevel keeps its earlier value, which is int.MinValue if
                    // it was never set.
                    if (tempString.Length > 0)
                    {
                        bookLevel = int.Parse(tempString.ToString());
                    }
                }
			}
		}
        /// <summary>
        /// Gets or sets the blink mode of the column
        /// </summary>
        public BlinkMode BlinkMode
        {
            get
            {
                return this.blinkMode;
            }
            set
            {
                this.blinkMode = value;
            }
        }

		/// <summary>
		/// Gets or sets the scope of the column, see ColumnScope enumeration.
		/// </summary>
		public ColumnScope Scope
		{
			get
			{
				return this.scope;
			}
			set
			{
				this.scope = value;
			}
		}

		/// <summary>
		/// Gets whether this column is visible.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				return ( this.scope == ColumnScope.Array || this.scope == ColumnScope.Visible);
			}
		}

		/// <summary>
		/// Gets whether this column is multiple.
		/// </summary>
		public bool IsMultiple
		{
			get
			{
				return ( this.scope == ColumnScope.Array || this.scope == ColumnScope.HiddenArray );
			}
		}

        /// <summary>
        /// Gets or sets number of decimal digits
        /// </summary>
        public int Precision
        {
            get { return this.precision; }
            set { 
                this.precision = value;
                // In a custom format '.' is the decimal point, whatever the culture's separator.
                // Precision 0 still produces a trailing separator, for example "0.". A negative
                // precision throws.
                this.numberFormat = "0." + new string('0',precision); 
            }
        }

        /// <summary>
        /// Gets number format (string version of decimal digits)
        /// </summary>
        public string NumberFormat
        {
            get { return numberFormat; }
        }

        /// <summary>
        /// Gets book level (positive for bid levels, negative for ask levels)
        /// </summary> 
        public int BookLevel
        {
            get { return bookLevel; }
        }

		#endregion

        #region internal variables
        /// <summary>
        /// Used until Precision is set.
        /// </summary>
        private string numberFormat = "0.###########";
        private int bookLevel = int.MinValue;
        #endregion
        
        #region Costruttori

		/// <summary>
		/// Initializes a new instance of Column.
		/// </summary>
		/// <param name="nameParam">Column name</param>
		/// <param name="typeParam">Column type</param>
        /// <param name="scopeParam">Column scope</param>
        /// <param name="serviceParam">Field real-time service name (valid only if subscribed with Push Channel)</param>
        /// <param name="pushTagParam">Field real-time tag name (valid only if subscribed with Push Channel)</param>
        /// <param name="categoryParam">Category</param>
        /// <param name="dbIdentifierParam">Column DB Id</param>
		public Column (string nameParam, ContainedTypes typeParam, ColumnScope scopeParam, string serviceParam, string pushTagParam, string categoryParam, string dbIdentifierParam) {
			
			this.name = nameParam; 
			this.type = typeParam;
			this.scope = scopeParam;
			this.service = serviceParam; 
			this.pushTag = pushTagParam; 
			this.category = categoryParam; 
			// Assigned through the property so that the book level is worked out.
			this.DbIdentifier = dbIdentifierParam;
					
					
		}
		
		
		/// <summary>
		/// Initializes a new instance of Column.
		/// </summary>			
		public Column () {}

		
		/// <summary>
		/// Initializes a new instance of Column with info from snapshot.
		/// </summary>
		public Column (string colInfoFromSnapShotParam) {

            if (colInfoFromSnapShotParam != null)
            {

				// A trailing '#' is added before splitting, so a string that lacks the blink-mode
				// field still gives an empty token at index 6.
				string colInfoFromSnapShot = colInfoFromSnapShotParam + "#";

				string[] tokens = Utilities.Split(colInfoFromSnapShot, "#");
				

				
				// Token 0 is a one-digit scope followed by the name. The order is
				// name#type#service#pushTag#category#dbId#blink. Missing tokens, a bad enum or a
				// non-digit scope all throw, wrapped here.
				try {
					
					//Impostazione del nome colonna
					this.name = tokens[Constants.POS_COL_NAME].Substring(1);

					//Impostazione del tipo
					this.type = (ContainedTypes)Enum.Parse(typeof(ContainedTypes), tokens[Constants.POS_COL_TYPE], true);

					//Get del flag di scopo
					this.scope = (ColumnScope) int.Parse(tokens[Constants.POS_COL_VISIBLE].Substring(0,1));

					//Impostazione del servizio di Push (nullable)
					this.service = tokens[Constants.POS_COL_SERVICE];

					//Impostazione del tag di Push (nullable)
					this.pushTag = tokens[Constants.POS_COL_PUSHCODE];


					//Impostazione della categoria colonna
					this.category = tokens[Constants.POS_COL_CATEGORY];

					//Impostazione identifiicativo colonna dal database
					this.DbIdentifier = tokens[Constants.POS_COL_DB_ID];
					
					//Impostazione blink mode
					if (tokens[Constants.POS_COL_BLINK_MODE].Length == 0) tokens[Constants.POS_COL_BLINK_MODE] = "0";
					// An empty blink token means mode 0.
					this.blinkMode = (BlinkMode) int.Parse(tokens[Constants.POS_COL_BLINK_MODE]);

				} catch(Exception e) {
					//Propago l'eccezione con messaggio
					throw new Exception ("La costruzione dell'oggetto colonna a partire dallo snapshot non è andata a buon fine" ,e);
				}
            }
		}
		#endregion
		
		#region Overrides dei Metodi

			/// <summary>
			/// Overrides snapshot toString function.
			/// </summary>
			public override string ToString() 
			{		
				// Same '#' layout as the parsing constructor, ending in CRLF. Example: scope 1,
				// name N, type TXT and empty strings elsewhere give "1N#TXT#####0".
				string toStringPattern = "{0}{1}{8}{2}{8}{3}{8}{4}{8}{5}{8}{6}{8}{7}{9}";
				object[] toStringParams = new object[] {(int)this.Scope, this.Name, this.Type, this.Service, this.PushTag, this.Category, this.DbIdentifier, (int)this.BlinkMode,"#","\r\n"};
			
				return string.Format(toStringPattern, toStringParams);
			}
		#endregion
		
		#region Metodi statici d'interesse
		/// <summary>
		/// Utility method that returns the .NET type of the data held by a contained type.
		/// </summary>
		/// <param name="containedType">Contained type</param>
		public static Type TypeOfContainedData ( ContainedTypes containedType ) {
		
			// determino il tipo del dato solo in base al tipo definito nel Campo...
			switch( containedType )
			{
				// Keep in step with the DoubleField cases in
				// Subscription.CreateSnapshotFieldStructure.
				case ContainedTypes.PRC :
				case ContainedTypes.VAR :
				case ContainedTypes.CUR :
				case ContainedTypes.TCK :
					return typeof( double );


				case ContainedTypes.INT :
					return typeof( int );
				
				// tipi printabili con numeri
				case ContainedTypes.TXT :
				case ContainedTypes.TXTM424 :
				case ContainedTypes.TXTM427 :
				// default, tutto quello che proprio non capisco..
				default:
					return typeof( string );
			}
		}

		#endregion
	}
}
