/*
 * Holds the shared text and integer constants for the snapshot code: identifier and column names,
 * column types and categories, field ids, instrument type codes, separators, column and flag
 * positions, regular-expression patterns for snapshot text, error tags, and one category array.
 * Every member except the array is a compile-time constant, so its value is copied into each place
 * that uses it. The class is internal, so only code in the same assembly can use these values.
 * Several names share one value, and a comparison or lookup cannot tell those names apart.
 */
namespace XRemoting.Snapshot {
    internal class Constants {
        //IDENTIFICATIVI UNICI
        public const string IDENTIFIER_STOCK_CODE = "codice titolo";
        /// <summary>
        /// Unlike the upper-case column ids below, these three values are lower case and two of
        /// them contain a space, so a match against them must keep both the case and the space.
        /// </summary>
        public const string IDENTIFIER_MARKET_CODE = "mercato";
        public const string IDENTIFIER_PUSH_CODE = "codice push";

        /// <summary>
        /// COL_DB_ID_DESCRIPTION holds only DESCRIPTION, the same text that follows the bar in
        /// COL_ID_PORTFOLIO_DESCRIPTION further down, so the two do not compare equal.
        /// </summary>
        public const string COL_DEFAULT_QTY = "N_DEFAULT_QTY";
        public const string COL_DB_ID_DESCRIPTION = "DESCRIPTION";
        public const string COL_PRODUCT_ID = "PRODUCT_ID";
        
        //TIPI DI COLONNA
        public const string COL_TYPE_VAR = "VAR";
        /// <summary>
        /// Most column type codes have three letters; DSC is also the value of
        /// DESCRIPTION_IDENTIFIER near the end of the class, so those two constants compare equal
        /// and cannot both be case labels in one switch.
        /// </summary>
        public const string COL_TYPE_DSC = "DSC";
        public const string COL_TYPE_CUR = "CUR";
        public const string COL_TYPE_PRC = "PRC";
        public const string COL_TYPE_INT = "INT";
        public const string COL_TYPE_DTE = "DTE";
        //TIPI DI COLONNA PER AGGIORNAMENTI LIVELLI II
        public const string COL_TYPE_DBDATE = "DBDATE";
        public const string COL_TYPE_DBDATETIME = "DBDATETIME";
        public const string COL_TYPE_DBTIME = "DBTIME";
        public const string COL_TYPE_TCK = "TCK";
        public const string COL_TYPE_RSK = "RSK";
        public const string COL_TYPE_TND = "TND";
        public const string COL_TYPE_TXT = "TXT";
        public const string COL_TYPE_TXTM424 = "TXTM424";
        public const string COL_TYPE_TXTM427 = "TXTM427";
        
        //TIPI DI POSIZIONIONI
        //Posizioni nel campo Categoria della tabella dei Fields di ogni pushcode
       
        //Tipologie di colonne
            //contiene un tick
        public const string COL_CAT_TICKRANGE="TICKRANGE";
        /// <summary>
        /// The values of COL_CAT_DERIVATI and COL_CAT_OBBLIGAZIONI begin with the text of
        /// COL_CAT_ANAGRAFICA, so a StartsWith test on ANAGRAFICA accepts all three, while an
        /// equality test accepts only one.
        /// </summary>
        public const string COL_CAT_ANAGRAFICA="ANAGRAFICA";
        public const string COL_CAT_SEDCORR="SEDCORR";
        public const string COL_CAT_DERIVATI="ANAGRAFICA_DER";
        public const string COL_CAT_OBBLIGAZIONI = "ANAGRAFICA_OBBL";
        //contiene valori di bid e ask
        public const string COL_CAT_BOOK="BOOK";
        public const string COL_CAT_COMPARATIVA="COMPARATIVA";
        public const string COL_CAT_OPEN_CLOSE="OPEN_CLOSE";
        public const string COL_CAT_SYSTEM="SYSTEM";
        /// <summary>
        /// EMPTY_ANAG and EMPTY_CURR also start with EMPTY, so only an exact comparison tells these
        /// three categories apart.
        /// </summary>
        public const string COL_CAT_EMPTY="EMPTY";
        public const string COL_CAT_EMPTY_ANAG="EMPTY_ANAG";
        public const string COL_CAT_EMPTY_CURR="EMPTY_CURR";

        //-------- MODULO DEDICATO SNAPSHOT - POSSIBILI VALORI PER IL CAMPO "SNAPSHOT ID" DELLA TABELLA DEI FIELDS DI OGNI PUSHCODE
        //Snapshot SEDCORR
        public const string COL_ID_REFERENCE_PRICE = "REFERENCE_PRICE";
        public const string COL_ID_VARIATION = "VARIATION";
        //Snapshot generale
        public const string COL_ID_TIME_LAST = "TIME_LAST";
        public const string COL_ID_OPEN_PRICE = "OPEN_PRICE";
        public const string COL_ID_MAX_PRICE = "MAX_PRICE";
        public const string COL_ID_MIN_PRICE = "MIN_PRICE";
        public const string COL_ID_VOLUME = "VOLUME";
        /// <summary>
        /// These four values end in an underscore, unlike the ids around them, so an exact
        /// comparison with the same name without the underscore does not match.
        /// </summary>
        public const string COL_ID_ASK_PRICE = "ASK_PRICE_";
        public const string COL_ID_ASK_QTY = "ASK_QTY_";
        public const string COL_ID_BID_PRICE = "BID_PRICE_";
        public const string COL_ID_BID_QTY = "BID_QTY_";
        public const string COL_ID_STOCK_TYPE = "STOCK_TYPE";
        public const string COL_ID_STOCK_SUBTYPE = "STOCK_SUBTYPE";
        public const string COL_ID_ISIN_CODE = "ISIN_CODE";
        public const string COL_ID_CURRENCY = "CURRENCY";
        public const string COL_ID_AFTERHOUR = "AFTERHOUR";
        public const string COL_ID_UNDERLYING_CODE = "UNDERLYING_CODE";
        public const string COL_ID_UNDERLYING_MARKET= "UNDERLYING_MARKET";
        /// <summary>
        /// COL_ID_NEWS is the only news id here with a NEWS| prefix; the bar is the same character
        /// as LVL0_SEPARATOR, so splitting this value on that separator yields two parts.
        /// </summary>
        public const string COL_ID_NEWS = "NEWS|NEWS_TABLE_ID";
        public const string COL_ID_NEWS_HEADLINE = "NEWS_HEADLINE";
        public const string COL_ID_NEWS_TEXT = "NEWS_TEXT";
        public const string COL_ID_NEWS_RELATED_PRODUCTS = "NEWS_RELATED_PRODUCTS";
        public const string COL_ID_NEWS_TIMESTAMP = "NEWS_TABLE_TIMESTAMP";
        public const string COL_ID_NEWS_PROFILE = "NEWS_TABLE_ABIL_PROFILE";
        //--------- si indicano le tabelle a cui i campi appartengono: caratteri distintivi: head-office e database
        public const string PARAM_RELATED_PRODUCTS = "out_related_products";
         
         /// <summary>
         /// These order ids put ORDER and a bar before a field name, e.g. ORDER|N_QTY against the
         /// plain COL_ID_N_QTY below; COL_ID_ORDER_TRADING_RESULT is the one without that prefix.
         /// </summary>
         public const string COL_ID_ORDER_V_OPERATION_TYPE = "ORDER|V_OPERATION_TYPE";
         public const string COL_ID_ORDER_PRICE_LIMIT = "ORDER|N_PRICE_LIMIT";
         public const string COL_ID_ORDER_N_QTY = "ORDER|N_QTY";
         public const string COL_ID_ORDER_V_ORDER_CODE = "ORDER|V_ORDER_CODE";
         public const string COL_ID_ORDER_V_MARKET_CODE = "ORDER|V_MARKET_CODE";
         public const string COL_ID_ORDER_V_PRODUCT_CODE = "ORDER|V_PRODUCT_CODE";
         public const string COL_ID_ORDER_V_PHASE_CODE = "ORDER|V_PHASE_CODE";
         public const string COL_ID_ORDER_V_STATUS = "ORDER|V_STATUS";
         public const string COL_ID_ORDER_CAN_BE_DELETED = "ORDER|F_CAN_BE_DELETED";
         public const string COL_ID_ORDER_CAN_BE_MODIFIED = "ORDER|F_CAN_BE_MODIFIED";
         public const string COL_ID_ORDER_F_ORDER_DETAILS = "ORDER|F_ORDER_DETAILS";
         /// <summary>
         /// This holds the same value as COL_ID_TRADING_RESULT further down, so a dictionary keyed
         /// by these strings stores both under one entry, and C# rejects the pair as separate case
         /// labels in one switch.
         /// </summary>
         public const string COL_ID_ORDER_TRADING_RESULT = "TRADING_RESULT";
         public const string COL_ID_ORDER_N_STRATEGY_CODE = "ORDER|N_STRATEGY_CODE";
         public const string COL_ID_ORDER_V_TRADE_TIME = "ORDER|V_TRADE_TIME";
         public const string COL_ID_ORDER_N_EXE_QTY = "ORDER|N_EXE_QTY";
         public const string COL_ID_ORDER_V_BATCH_TYPE = "ORDER|V_BATCH_TYPE";
         public const string COL_ID_ORDER_N_EXE_PRICE = "ORDER|N_EXE_PRICE";
         public const string COL_ID_ORDER_N_EQUIVALENT_VALUE = "ORDER|N_EQUIVALENT_VALUE";
         public const string COL_ID_ORDER_N_BALANCE_COMMISSION = "ORDER|N_BALANCE_COMMISSION";
         public const string COL_ID_ORDER_N_CUST_BROKER_FEES = "ORDER|N_CUST_BROKER_FEES";
         public const string COL_ID_ORDER_N_EXPENSES = "ORDER|N_EXPENSES";
         public const string COL_ID_ORDER_V_REQUEST_CODE = "ORDER|V_REQUEST_CODE";
         public const string COL_ID_ORDER_V_MESSAGE = "ORDER|V_MESSAGE";
         public const string COL_ID_ORDER_N_STOP_PRICE = "ORDER|N_STOP_PRICE";
         
        //--CAMPI BASE ORDER_CONF_OPENED
         public const string COL_ID_V_ORDER_CODE = "V_ORDER_CODE";
         /// <summary>
         /// The ids from here to the PORTFOLIO block are plain field names with no prefix and no
         /// bar.
         /// </summary>
         public const string COL_ID_V_ORDER_TYPE = "V_ORDER_TYPE";
         public const string COL_ID_V_CUSTOMER_CODE = "V_CUSTOMER_CODE";
         public const string COL_ID_V_BOND_ACCT_CODE = "V_BOND_ACCT_CODE";
         public const string COL_ID_V_CASH_ACCT_CODE = "V_CASH_ACCT_CODE";
         public const string COL_ID_V_ALIAS_DOSSIER = "V_ALIAS_DOSSIER";
         public const string COL_ID_V_MARKET_CODE = "V_MARKET_CODE";
         public const string COL_ID_V_PRODUCT_CODE = "V_PRODUCT_CODE";
         public const string COL_ID_V_ISIN_CODE = "V_ISIN_CODE";
         public const string COL_ID_V_PRODUCT_DESCRIPTION = "V_PRODUCT_DESCRIPTION";
         public const string COL_ID_V_MACRO_FAMILY_GROUP = "V_MACRO_FAMILY_GROUP";
         public const string COL_ID_V_OPERATION_TYPE = "V_OPERATION_TYPE";
         public const string COL_ID_V_STATUS = "V_STATUS";
         public const string COL_ID_V_INTERNET_CODE = "V_INTERNET_CODE";
         public const string COL_ID_V_IP_ADDRESS = "V_IP_ADDRESS";
         public const string COL_ID_V_PARAMETER = "V_PARAMETER";
         public const string COL_ID_N_STRATEGY_CODE = "N_STRATEGY_CODE";
         public const string COL_ID_V_EXCHANGE_NUMBER = "V_EXCHANGE_NUMBER";
         public const string COL_ID_N_BCE_RATE = "N_BCE_RATE";
         public const string COL_ID_V_PHASE_CODE = "V_PHASE_CODE";
         public const string COL_ID_V_BATCH_CODE = "V_BATCH_CODE";
         public const string COL_ID_V_ASSOCIATE_ORDER_CODE = "V_ASSOCIATE_ORDER_CODE";
         public const string COL_ID_V_SETTLEMENT_DATE = "V_SETTLEMENT_DATE";
         public const string COL_ID_V_VALID_DATE = "V_VALID_DATE";
         public const string COL_ID_N_ID_COMMISSION_FAMILY = "N_ID_COMMISSION_FAMILY";
         public const string COL_ID_N_COMMISSION = "N_COMMISSION";
         public const string COL_ID_F_SHORT_DETAILS = "F_SHORT_DETAILS";
         public const string COL_ID_N_EXCHANGE_RATE = "N_EXCHANGE_RATE";
         public const string COL_ID_N_DEFINITIVE_EXCHANGE_RATE = "N_DEFINITIVE_EXCHANGE_RATE";
         
         public const string COL_ID_N_MIN_QTY = "N_MIN_QTY";
         public const string COL_ID_N_SHOW_QTY = "N_SHOW_QTY";
         public const string COL_ID_N_QTY = "N_QTY";
         public const string COL_ID_N_PRICE_LIMIT = "N_PRICE_LIMIT";

         public const string COL_ID_V_INSERTED_TIME = "V_INSERTED_TIME";
         public const string COL_ID_V_READY_TIME = "V_READY_TIME";
         public const string COL_ID_V_RECORDING_TIME = "V_RECORDING_TIME";
         public const string COL_ID_V_TOTAL_TIME = "V_TOTAL_TIME";
         public const string COL_ID_F_RECEIVED_MODULE_AVAILABLE = "F_RECEIVED_MODULE_AVAILABLE";
         public const string COL_ID_F_MODIFY_MODULE_AVAILABLE = "F_MODIFY_MODULE_AVAILABLE";
         public const string COL_ID_F_DELETE_MODULE_AVAILABLE = "F_DELETE_MODULE_AVAILABLE";
         public const string COL_ID_F_NOTIFY_MODULE_AVAILABLE = "F_NOTIFY_MODULE_AVAILABLE";
         /// <summary>
         /// This constant holds N_BOND_ACCT_ID, the same field name that COL_ID_N_BOND_ACCT_ID
         /// further down carries after a BALANCE| prefix; the constant names are close, but the
         /// values differ.
         /// </summary>
         public const string COL_ID_N_BOND_ACCT = "N_BOND_ACCT_ID";
         public const string COL_ID_F_IS_LEVA = "F_IS_LEVA";
         public const string COL_ID_N_N_TOTAL_EXECUTED_QTY = "N_TOTAL_EXECUTED_QTY";
         public const string COL_ID_N_VALID_DAYS = "N_VALID_DAYS";
         
    
         public const string COL_ID_V_MESSAGES = "V_MESSAGES";
         public const string COL_ID_V_BATCH_TYPE = "V_BATCH_TYPE";
         public const string COL_ID_V_DATETIME_INSERTED = "V_DATETIME_INSERTED";
         public const string COL_ID_V_DATETIME_SENT = "V_DATETIME_SENT";
         public const string COL_ID_V_DATETIME_DELETED = "V_DATETIME_DELETED";
         public const string COL_ID_F_DELETE_AFTER_INSERT = "F_DELETE_AFTER_INSERT";


         public const string COL_ID_LAST = "LAST";
         public const string COL_ID_PHASE = "PHASE";

        // --PORTFOLIO
         public const string COL_ID_V_PORTFOLIO_ACCESS_KEY = "V_PORTFOLIO_ACCESS_KEY";
         
        //--CAMPI AGGIUNTIVI SNAPSHOT BROADCAST
         public const string COL_ID_N_TOTAL_QTY = "N_TOTAL_QTY";

         //--pushcode DER_PROFILE------------------------------
         public const string COL_ID_OUT_TIPOLOGIA_STRUM = "OUT_TIPOLOGIA_STRUM";
         public const string COL_ID_OUT_EMITTENTE = "OUT_EMITTENTE";
         public const string COL_ID_OUT_F_CONFL = "OUT_F_CONFL";
         public const string COL_ID_OUT_RISCHIO_COMPLETE = "OUT_RISCHIO_COMPLETE";
         public const string COL_ID_OUT_DESCRIZIONE_TOLGBS = "OUT_DESCRIZIONE_TOLGBS";
         public const string COL_ID_OUT_MERCATO_TOLGBS = "OUT_MERCATO_TOLGBS";
         public const string COL_ID_OUT_DESCRIZIONE = "OUT_DESCRIZIONE";
         public const string COL_ID_OUT_MERCATO_QUOTAZIONE = "OUT_MERCATO_QUOTAZIONE";
         public const string COL_ID_OUT_MERCATO_NEGOZIAZIONE = "OUT_MERCATO_NEGOZIAZIONE";
         public const string COL_ID_OUT_SOTTOSTANTE = "OUT_SOTTOSTANTE";
         public const string COL_ID_OUT_SCADENZA = "OUT_SCADENZA";
         public const string COL_ID_OUT_REG_A_SCAD = "OUT_REG_A_SCAD";
         public const string COL_ID_SET_MINIMO_TYPE = "SET_MINIMO_TYPE";
         //--pushcode DER_PROFILE------------------------------

         //--pushcode DER_PROFILE_BOND------------------------------
         public const string COL_ID_OUT_OGGETTO = "OUT_OGGETTO";
         public const string COL_ID_OUT_DIMENSIONE = "OUT_DIMENSIONE";
         public const string COL_ID_OUT_FREQ = "OUT_FREQ";
         public const string COL_ID_OUT_RISCHIO_MERC = "OUT_RISCHIO_MERC";
         public const string COL_ID_OUT_RISCHIO_STRUT = "OUT_RISCHIO_STRUT";
         public const string COL_ID_OUT_RISCHIO_CRED = "OUT_RISCHIO_CRED";
         public const string COL_ID_OUT_DATA_RISCHIO = "OUT_DATA_RISCHIO";
         //--pushcode DER_PROFILE_BOND------------------------------
              
         public const string COL_ID_N_BOND_ACCT_ID = "BALANCE|N_BOND_ACCT_ID";
         /// <summary>
         /// Only the first three balance ids carry the BALANCE| prefix; from N_EXT_AMOUNT on, the
         /// values are bare field names.
         /// </summary>
         public const string COL_ID_V_ACCT_CODE = "BALANCE|V_ACCT_CODE";
         public const string COL_ID_N_ACCT_AMOUNT_BOND = "BALANCE|N_ACCT_AMOUNT_BOND";
         public const string COL_ID_N_EXT_AMOUNT = "N_EXT_AMOUNT";
         public const string COL_ID_N_INITIAL_MARGIN = "N_INITIAL_MARGIN";
         public const string COL_ID_N_MAX_MARGIN_AMT = "N_MAX_MARGIN_AMOUNT";
         public const string COL_ID_N_ACCT_ENGAGED = "N_ACCT_ENGAGED";
         public const string COL_ID_N_PREMIUM = "N_PREMIUM";
         public const string COL_ID_N_COMMISSIONS = "N_COMMISSIONS";
         public const string COL_ID_N_PROFIT_LOSS = "N_PROFIT_LOSS";
         public const string COL_ID_N_BUY_AMOUNT = "N_BUY_AMOUNT";
         public const string COL_ID_N_FINANCING_AMOUNT = "N_FINANCING_AMOUNT";
         public const string COL_ID_N_SELL_AMOUNT = "N_SELL_AMOUNT";
         public const string COL_ID_N_SHORT_AMOUNT = "N_SHORT_AMOUNT";
    
         
         public const string COL_ID_N_COVER_SMD = "N_COVER_SMD";
         public const string COL_ID_N_COVER_LMD = "N_COVER_LMD";
         public const string COL_ID_N_ACCT_AVAILABLE = "N_ACCT_AVAILABLE";
         public const string COL_ID_N_TOTAL_AMOUNT = "N_TOTAL_AMOUNT";
         public const string COL_ID_N_REAL_AMT_CASH_TOTAL = "N_REAL_AMT_CASH_TOTAL";
         public const string COL_ID_N_EFFECTIVE_AMT_CASH_TOTAL = "N_EFFECTIVE_AMT_CASH_TOTAL";
         public const string COL_ID_N_POTENTIAL_AMT_CASH_TOTAL = "N_POTENTIAL_AMT_CASH_TOTAL";
         

         public const string COL_ID_DISP = "DISP";
         public const string COL_ID_TRADING_CODE = "TRADING_CODE";
         public const string COL_ID_TRADING_RESULT = "TRADING_RESULT";
         /// <summary>
         /// The portfolio ids mix three prefixes, ANAGRAFICA|, ORDER| and PORTFOLIO|, so each must
         /// be matched with its own prefix.
         /// </summary>
         public const string COL_ID_PORTFOLIO_DESCRIPTION = "ANAGRAFICA|DESCRIPTION";
         /// <summary>
         /// This value is ORDER|N_TOTAL_QTY, while COL_ID_N_TOTAL_QTY above is the same field
         /// without the prefix; the two strings are not equal.
         /// </summary>
         public const string COL_ID_PORTFOLIO_N_TOTAL_QTY = "ORDER|N_TOTAL_QTY";
         public const string COL_ID_PORTFOLIO_N_HYPOTETIC_MARGIN_COUNTERVALUE_CUR = "PORTFOLIO|N_HYPOTETIC_MARGIN_COUNTERVALUE_CUR";
         public const string COL_ID_PORTFOLIO_N_HYPOTETIC_PROFIT_CUR = "PORTFOLIO|N_HYPOTETIC_PROFIT_CUR";
         
         /// <summary>
         /// These two values equal COL_ID_ORDER_V_PRODUCT_CODE and COL_ID_ORDER_N_QTY exactly, so a
         /// lookup with either name of a pair finds the same entry.
         /// </summary>
         public const string COL_ID_PROFITLOSS_V_PRODUCT_CODE = "ORDER|V_PRODUCT_CODE";
         public const string COL_ID_PROFITLOSS_N_QTY = "ORDER|N_QTY";
         /// <summary>
         /// The value N_VALORIZATION_PRICE does not follow this constant's own name, so search for
         /// the value, not the name, when looking for where the field is read.
         /// </summary>
         public const string COL_MARKET_PRICE = "N_VALORIZATION_PRICE";

         
    //--pushcode MESSAGE--------------------------
        public const string COL_ID_V_MSG_TYPE = "MESSAGE|V_MSG_TYPE";
        public const string COL_ID_V_TIME_SENT = "MESSAGE|V_TIME_SENT";
        public const string COL_ID_V_MSG_SUBJECT = "MESSAGE|V_MSG_SUBJECT";
        public const string COL_ID_V_MSG_KEY = "MESSAGE|V_MSG_KEY";
        /// <summary>
        /// KEY_MSG_COMPLETE uses the same MESSAGE| prefix as the three message ids above.
        /// </summary>
        public const string KEY_MSG_COMPLETE = "MESSAGE|COMPLETE";

    //--pushcode Credimpegno------------------
        public const string COL_ID_CC = "ID_CC";
        public const string COL_ID_NUM_CELL = "SA_NUM_CELL";
        public const string COL_ID_CC_TEXT = "SA_13_ADDEBITO";

    //--pushcode Alarms--------------------
        public const string COL_ID_ALARMS_ERROR_DEFAULT_MESSAGE = "ERROR_DEFAULT_MESSAGE";
    
        /// <summary>
        /// This value is ALARMS_ followed by the value of COL_ID_ALARMS_ERROR_DEFAULT_MESSAGE, so
        /// the two ids differ only by that prefix.
        /// </summary>
        public const string COL_ALARMS_ERROR_MESSAGE = "ALARMS_ERROR_DEFAULT_MESSAGE";
        public const string COL_ID_ORDER_V_PRODUCT_DESCRIPTION = "ORDER|V_PRODUCT_DESCRIPTION";

        //--pushcode Bestworse--------------------
        public const string COL_ID_ALARM_V_LIMIT_VALUE = "ALARM|V_LIMIT_VALUE";
        public const string COL_ID_ALARM_N_STRATEGY_CODE = "ALARM|N_STRATEGY_CODE";
        
        /// <summary>
        /// The prefix SEDCORR| is the value of COL_CAT_SEDCORR, and each part after the bar follows
        /// the same name pattern as the unprefixed VARIATION id.
        /// </summary>
        public const string COL_ID_BESTWORSE_VARIATION = "SEDCORR|VARIATION";
        public const string COL_ID_BESTWORSE_COUNTERVALUE = "SEDCORR|COUNTERVALUE";
        public const string COL_ID_BESTWORSE_VOLUME_VAR = "SEDCORR|VOLUME_VAR";
        


        /// <summary>
        /// V_REQUEST_CODE is COL_ID_ORDER_V_REQUEST_CODE without its ORDER| prefix.
        /// </summary>
        public const string COL_ID_REQUEST_CODE = "V_REQUEST_CODE";

        //--tipo di strumenti-------
        public const string TYPE_AZIONARIO = "1";
        /// <summary>
        /// Type codes are strings, not numbers, so they compare as text: 50 and 050 would not be
        /// equal, and they sort as text.
        /// </summary>
        public const string TYPE_OBBLIGAZIONI = "2";
        public const string TYPE_CONVERTIBILI = "3";
        public const string TYPE_TITOLI_STATO = "4";
        public const string TYPE_DERIVATI = "50";
        public const string TYPE_WARRANT = "26";
        public const string TYPE_WARRANT_ESTERO = "8";

        /// <summary>
        /// This marker contains none of the single-character separators that follow.
        /// </summary>
        public const string SNAPSHOT_SEPARATOR = "<SNAPSHOT_SEPARATOR>";

        /// <summary>
        /// The same | and # characters frame the snapshot patterns below: # splits fields within a
        /// line, | closes each block, and many ids above also contain a bar.
        /// </summary>
        public const string LVL0_SEPARATOR = "|";
        public const string LVL1_SEPARATOR = "#";
        public const string LVL2_SEPARATOR = "~";
        /// <summary>
        /// In a regular C# string literal this is the two characters carriage return and line feed,
        /// the same pair that ends each line in the patterns below.
        /// </summary>
        public const string LINE_SEPARATOR = "\r\n";

        //////////////////////
        //COLONNE SPECIALI 831
        public const int COL_FLAGS = 0;
        /// <summary>
        /// These are zero-based indexes; COL_FLAGS to COL_CODICE_PUSH run from 0 to 3 and POS_FLG_
        /// from 0 to 6, so their values overlap and only the name shows which kind of index is
        /// meant.
        /// </summary>
        public const int COL_CODICE_TITOLO = 1;
        public const int COL_MARKET = 2;
        public const int COL_CODICE_PUSH = 3;
        public const int POS_FLG_DELAY = 0; 
        public const int POS_FLG_PULL = 1; 
        public const int POS_FLG_ALARMS = 2; 
        public const int POS_FLG_GRAPHS= 3;
        public const int POS_FLG_TIMESALES = 4;
        public const int POS_FLG_TRADE = 5;
        public const int POS_FLG_LIVELLIBOOK = 6;

        ////////
        //COLONNE DEFINITE NEL DATABASE_R1 PER ZON-BON, TAB_SNAPSHOT_PROD
        //COLONNE DEFINITE NEL DATABASE_R1 PER ZON-BON, TAB_SNAPSHOT_PROF
        public const int POS_COL_NAME = 0; 
        /// <summary>
        /// POS_COL_VISIBLE shares index 0 with POS_COL_NAME, so both read the same element; the
        /// positions then run from 1 to 6, seven indexes in all, the same count as the #-separated
        /// fields in one line of SnapShotColumnsRE.
        /// </summary>
        public const int POS_COL_VISIBLE = 0; 
        public const int POS_COL_TYPE = 1; 
        public const int POS_COL_SERVICE = 2; 
        public const int POS_COL_PUSHCODE = 3; 
        public const int POS_COL_CATEGORY = 4; 
        public const int POS_COL_DB_ID = 5; 
        public const int POS_COL_BLINK_MODE = 6; 

	    public const string DESCRIPTION_IDENTIFIER = "DSC";



        // New module MODSN
	    public const string SnapShotColumnsRE="([012][.a-z_%à ][.0-9a-z_%à ]*#[a-z]*#[0-9]*#[0-9]*#[a-z_]+#[0-9a-z_]+#[0-2]*\r\n)+";
	    /// <summary>
	    /// Digits followed by CR LF, with no anchors, so it also matches the end of a longer line
	    /// whose last field is numeric unless the caller anchors it.
	    /// </summary>
	    public const string SnapShotNumRowsRE="[0-9]+\r\n";
	    /// <summary>
	    /// A single line whose first field is a digit from 0 to 2, five binary digits and two more
	    /// digits, followed by two non-empty fields and any number of further fields; e.g.
	    /// 20110112#AB#CD# followed by CR LF matches.
	    /// </summary>
	    public const string SnapShotRowsRE="([0-2][01]{5}[0-9]{2}#[^#]+#[^#]+(#[^#]*)*\r\n)";
	    /// <summary>
	    /// Joins the three patterns above: the column lines, a literal bar written as \\| in C#,
	    /// the count line, another bar, zero or more rows and a closing bar. The pattern does not
	    /// check that the number of rows that follow equals the count.
	    /// </summary>
	    public const string SnapShotRE="([012][.a-z_%à ][.0-9a-z_%à ]*#[a-z]*#[0-9]*#[0-9]*#[a-z_]+#[0-9a-z_]+#[0-2]*\r\n)+\\|[0-9]+\r\n\\|([0-2][01]{5}[0-9]{2}#[^#]+#[^#]+(#[^#]*)*\r\n)*\\|";

	    /// <summary>
	    /// The close tag is the open tag with a slash after the opening angle bracket; the two
	    /// strings work as a pair.
	    /// </summary>
	    public const string TAG_ERROR_OPEN="<error>";
	    public const string TAG_ERROR_CLOSE="</error>";

	    /// <summary>
	    /// Unlike the other members, this is a static field built from five of the category
	    /// constants during type initialization; it is an array, so all code shares one instance,
	    /// and its elements can be changed at runtime.
	    /// </summary>
	    public static string[] ALWAYS_ENABLED_CATEGORIES={COL_CAT_ANAGRAFICA,COL_CAT_TICKRANGE,COL_CAT_SYSTEM,COL_CAT_DERIVATI,COL_CAT_OBBLIGAZIONI};
    }
}
