/*
 * Fetches an account's balance figures from the remote service over HTTP and keeps them in private
 * fields that the read-only properties expose. Each public method builds form parameters, sends
 * them through Session.BuildRequest to the request page, wraps the reply in an
 * XRemotingResponseCollection and rethrows a server error carried by the first response before
 * handing the snapshot to a private parser. The parsers read only the first row of a snapshot and
 * match columns by database identifier, converting text with XInfoCulture.IsNumeric straight into
 * the matching field. A field keeps its last value until a later call parses its column again.
 * SetNewAmount refuses to run in virtual mode and raises when the server does not report success.
 */
namespace XRemoting.Data
{
	using System;
	using System.Collections.Specialized;
	using System.Net;
	using System.Text;
	using XRemoting.Snapshot;
	using XRemoting.Snapshot.IO;
	using XRemoting.XInfo;

	/// <summary>
	/// Contains all information related to the managing of balance informations.
	/// </summary>
	public class BalanceManager
	{
		#region Constants
        /// <summary>
        /// Form field names sent with the request: request type, query type, cash account id, new
        /// amount and the flag that asks for the liquidity to be removed.
        /// </summary>
        private const string FORM_REQUEST_TYPE = "TipoRichiesta";
        private const string FORM_QUERY_TYPE = "TipoQuery";
        private const string FORM_ORDER_CASH_ACCOUNT_ID = "CashAccountId";
        private const string FORM_ORDER_PARTITA_AMOUN = "PartitaAmount";
        private const string FORM_ORDER_REMOVE_LIQ = "RemoveLiq";
        private const string TRUE_STRING = "true";
        private const string FALSE_STRING = "false";

        /// <summary>
        /// Status codes read from the TRADING_STATUS column; ManageNewAmountSnapshot treats any
        /// status other than the OK code as a failure.
        /// </summary>
        private const string TRADING_RESPONSE_OK = "1";
        private const string TRADING_RESPONSE_WARNING = "2";
        private const string TRADING_RESPONSE_ERROR = "0";

        /// <summary>
        /// Column identifiers matched against Column.DbIdentifier in the parsers; a column whose
        /// identifier matches none of the cases is skipped.
        /// </summary>
        private const string COL_EXT_AMOUNT = "N_EXT_AMOUNT";
        private const string COL_INTRADAY_BLOCKED_AMOUNT = "N_INTRADAY_BLOCKED_AMOUNT";
		private const string COL_INITIAL_MARGIN = "N_INITIAL_MARGIN";
		private const string COL_ACCT_ENGAGED_DER = "N_ACCT_ENGAGED_DER";
		private const string COL_PREMIUM = "N_PREMIUM";
		private const string COL_COMMISSIONS = "N_COMMISSIONS";
		private const string COL_ACCT_ENGAGED = "N_ACCT_ENGAGED";
		private const string COL_ACCT_COMMISSION_DER = "N_ACCT_COMMISSION_DER";
		private const string COL_ACCT_COMMISSION_TIT = "N_ACCT_COMMISSION_TIT";
		private const string COL_PROFIT_LOSS = "N_PROFIT_LOSS";
		private const string COL_BUY_AMOUNT = "N_BUY_AMOUNT";
		private const string COL_FINANCING_AMOUNT = "N_FINANCING_AMOUNT";
		private const string COL_SELL_AMOUNT = "N_SELL_AMOUNT";
		private const string COL_SHORT_AMOUNT = "N_SHORT_AMOUNT";
		private const string COL_COVER_SMD = "N_COVER_SMD";
		private const string COL_COVER_LMD = "N_COVER_LMD";
		private const string COL_MARGIN_SMD = "N_MARGIN_SMD";
		private const string COL_MARGIN_DER = "N_MARGIN_DER";
		private const string COL_ACCT_ENGAGED_TIT = "N_ACCT_ENGAGED_TIT";
		private const string COL_ACCT_AVAILABLE = "N_ACCT_AVAILABLE";
		private const string COL_TOTAL_AMOUNT = "N_TOTAL_AMOUNT";
		private const string COL_ACCT_CODE = "V_ACCT_CODE";
		private const string COL_ACCT_AMOUNT_BOND = "N_ACCT_AMOUNT_BOND";
		private const string COL_INITIAL_MARGIN_BOND = "N_INITIAL_MARGIN_BOND";
		private const string COL_ACCT_ENGAGED_BOND = "N_ACCT_ENGAGED_BOND";
		private const string COL_ACCT_AVAILABLE_BOND = "N_ACCT_AVAILABLE_BOND";
		private const string COL_MAX_MARGIN_AMOUNT = "N_MAX_MARGIN_AMOUNT";
		private const string COL_REAL_AMT_CASH_TOTAL = "N_REAL_AMT_CASH_TOTAL";
		private const string COL_EFFECTIVE_AMT_CASH_TOTAL = "N_EFFECTIVE_AMT_CASH_TOTAL";
		private const string COL_POTENTIAL_AMT_CASH_TOTAL = "N_POTENTIAL_AMT_CASH_TOTAL";
		private const string COL_DISP = "DISP";
        private const string COL_TRADING_CODE = "TRADING_CODE";
        private const string COL_TRADING_RESULT = "TRADING_RESULT";
        private const string COL_TRADING_STATUS = "TRADING_STATUS";
        private const string COL_TRADING_PARAMETERS = "TRADING_PARAMETERS";
		#endregion
		#region Private member
		/// <summary>
		/// Backing fields written only through out parameters in the private parsers:
		/// ManageLiquiditySnapshot fills the liquidity and margin group, ManageProfitLossSnapshot
		/// fills the three cash totals and ManageCashAmountSnapshot fills _cashAmount.
		/// </summary>
		private double _extAmount;
		private double _initialMargin;
		private double _acctEngaged;
		private double _premium;
		private double _commissions;
		private double _profitLoss;
		private double _buyAmount;
		private double _financingAmount;
		private double _sellAmount;
		private double _shortAmount;
		private double _coverSMD;
		private double _coverLMD;
		private double _acctAvailable;
		private double _totalAmount;
		private double _intradayBlockedAmount;
		private double _acctEngagedDer;
		private double _acctEngagedTit;
		private double _acctCommissionDer;
		private double _acctCommissionTit;
		private double _marginSMD;
		private double _marginDER;
		private double _maxMarginAmount;
		private double _acctAmountBond;
		private double _initialMarginBond;
		private double _acctEngagedBond;
		private double _acctAvailableBond; 
		private double _maxMArginAmountBond;
		private double _realAmtCashTotal; 
		private double _effectiveAmtCashTotal; 
		private double _potentialAmtCashTotal; 
		private double _cashAmount;
		#endregion
		#region Properties
		/// <summary>
		/// Gets overdraft.
		/// </summary>
		public double ExtAmount{ get {return _extAmount;}}
        /// <summary>
        /// Gets initial margin.
        /// </summary>
		public double InitialMargin{ get {return _initialMargin;}}
        /// <summary>
        /// Gets account commitement.
        /// </summary>
		public double AcctEngaged{ get {return _acctEngaged;}}
        /// <summary>
        /// Gets premium.
        /// </summary>
		public double Premium{ get {return _premium;}}
        /// <summary>
        /// Gets service fee.
        /// </summary>
		public double Commissions{ get {return _commissions;}}
        /// <summary>
        /// Gets profit/loss.
        /// </summary>
		public double ProfitLoss{ get {return _profitLoss;}}
        /// <summary>
        /// Gets amount of buy orders.
        /// </summary>
		public double BuyAmount{ get {return _buyAmount;}}
        /// <summary>
        /// Gets amount in credit.
        /// </summary>
		public double FinancingAmount{ get {return _financingAmount;}}
        /// <summary>
        /// Gets amount of sell orders.
        /// </summary>
		public double SellAmount{ get {return _sellAmount;}}
        /// <summary>
        /// Gets amount committed for short sell.
        /// </summary>
		public double ShortAmount{ get {return _shortAmount;}}
        /// <summary>
        /// Cover value by SMD securities
        /// </summary>
		public double CoverSMD{ get {return _coverSMD;}}
        /// <summary>
        /// Cover value by derivatives securities
        /// </summary>
        public double CoverLMD { get { return _coverLMD; } }
        /// <summary>
        /// Available account amount.
        /// </summary>
        public double AcctAvailable { get { return _acctAvailable; } }
        /// <summary>
        /// Total account amount.
        /// </summary>
        public double TotalAmount { get { return _totalAmount; } }
        /// <summary>
        /// Blocked amount inside the day.
        /// </summary>
        public double IntradayBlockedAmount { get { return _intradayBlockedAmount; } }
        /// <summary>
        /// Commitment of account for derivative transactions.
        /// </summary>
        public double AcctEngagedDer { get { return _acctEngagedDer; } }
        /// <summary>
        /// Commitment of account for equity transactions.
        /// </summary>
        public double AcctEngagedTit { get { return _acctEngagedTit; } }
        /// <summary>
        /// Service fee for derivatives transaction.
        /// </summary>
        public double AcctCommissionDer { get { return _acctCommissionDer; } }
        /// <summary>
        /// Service fee for equity transaction.
        /// </summary>
        public double AcctCommissionTit { get { return _acctCommissionTit; } }
        /// <summary>
        /// Margin required from SMD.
        /// </summary>
        public double MarginSMD { get { return _marginSMD; } }
        /// <summary>
        /// Margin required from derivatives transactions.
        /// </summary>
        public double MarginDER { get { return _marginDER; } }
        /// <summary>
        /// Total margin.
        /// </summary>
        public double MaxMarginAmount { get { return _maxMarginAmount; } }
        /// <summary>
        /// Available amount for bond transactions.
        /// </summary>
        public double AcctAmountBond { get { return _acctAmountBond; } }
        /// <summary>
        /// Initial margin required for bond transactions.
        /// </summary>
        public double InitialMarginBond { get { return _initialMarginBond; } }
        /// <summary>
        /// Account commitment for bond transaction.
        /// </summary>
        public double AcctEngagedBond { get { return _acctEngagedBond; } }
        /// <summary>
        /// Available account amount for bond transactions.
        /// </summary>
        public double AcctAvailableBond { get { return _acctAvailableBond; } }
        /// <summary>
        /// Maximum margin amount required for bond transactions.
        /// </summary>
        public double MaxMArginAmountBond { get { return _maxMArginAmountBond; } }
        /// <summary>
        /// Real total cash amount.
        /// </summary>
        public double RealAmtCashTotal { get { return _realAmtCashTotal; } }
        /// <summary>
        /// Effective total account cash amount.
        /// </summary>
        public double EffectiveAmtCashTotal { get { return _effectiveAmtCashTotal; } }
        /// <summary>
        /// Potential total cash amount.
        /// </summary>
        public double PotentialAmtCashTotal { get { return _potentialAmtCashTotal; } }
	    /// <summary>
	    /// Gets cash amount.
	    /// </summary>
	    public double CashAmount { get { return _cashAmount; } }
        #endregion
        #region Constructor
        /// <summary>
		/// Initialize a new instance of BalanceManager.
		/// </summary>
        internal BalanceManager()
		{
		}
        #endregion
		#region Pubblic methods
        /// <summary>
        /// Gets liquidity, profit/loss and security portfolio informations.
        /// </summary>
        /// <param name="idCashAccount">Account id relative to balance informations on liquidity and quotes.</param>
        public void GetBalance(string idCashAccount)
        {
            // The account id is the only data parameter; the request type alone selects the
            // complete balance on the server side.
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add(FORM_REQUEST_TYPE, RequestType.REMOTING_BALANCE_COMPLETE.ToString());
            parameters.Add(FORM_ORDER_CASH_ACCOUNT_ID, idCashAccount);
            // The URL is the session's relative path joined with the request page entry, and the
            // parameters travel with the request built by Session.BuildRequest.
            HttpWebRequest request = (HttpWebRequest)Session.BuildRequest(Session.RelativePath + Session.Pages[(int)XRemotingPages.Request], parameters);
            // GetResponse blocks until the server answers and throws WebException on transport or
            // HTTP protocol failures, so such errors leave every field unchanged.
            WebResponse response = request.GetResponse();
            XRemotingResponseCollection responses = new XRemotingResponseCollection(response);

            // The error check runs before the count check, so a server error reply surfaces as its
            // own exception even when fewer than three responses come back.
            if (responses[0].Type == ResponseContentTypes.Error)
                throw (XRemotingServerException)responses[0].Data;

            // At least three parts are required because index 2 is read below; the part at index 1
            // is not parsed by this method.
            if (responses.Count < 3)
                throw new ApplicationException("Response don't have the right format");

            // Liquidity figures come from the first part and the cash totals from the third; the
            // first parser runs fully before the second, so a failure in the second leaves the
            // liquidity fields already updated.
            ManageLiquiditySnapshot((SnapshotResponse)responses[0].Data);
            ManageProfitLossSnapshot((SnapshotResponse)responses[2].Data);
        }

        /// <summary>
        /// Gets the cash amount.
        /// </summary>
        /// <param name="idCashAccount">Account id relative to balance informations on liquidity and quotes.</param>
        public void GetCashAmount(string idCashAccount)
        {
            NameValueCollection parameters = new NameValueCollection();
            // Same request shape as GetBalance but with the liquidity request type, and only the
            // first response part is used.
            parameters.Add(FORM_REQUEST_TYPE, RequestType.REMOTING_BALANCE_LIQUIDITY.ToString());
            parameters.Add(FORM_ORDER_CASH_ACCOUNT_ID, idCashAccount);
            HttpWebRequest request = (HttpWebRequest)Session.BuildRequest(Session.RelativePath + Session.Pages[(int) XRemotingPages.Request], parameters);
            WebResponse response = request.GetResponse();
            XRemotingResponseCollection responses = new XRemotingResponseCollection(response);

            if (responses[0].Type == ResponseContentTypes.Error)
                throw (XRemotingServerException)responses[0].Data;

            // Only the DISP column is parsed here, so this call updates CashAmount and no other
            // property.
            ManageCashAmountSnapshot((SnapshotResponse)responses[0].Data);
        }

        /// <summary>
        /// Set a new cash amount.
        /// </summary>
        /// <param name="idCashAccount">Account id relative to balance informations on liquidity and quotes.</param>
        /// <param name="newAmount">New cash amount.</param>
        public void SetNewAmount(string idCashAccount, double newAmount)
        {
            // In virtual mode no request is sent and the else branch throws an
            // ApplicationException instead.
            if (Session.ExecutionMode != XRemotingModes.VIRTUAL)
            {
                NameValueCollection parameters = new NameValueCollection();
                parameters.Add(FORM_REQUEST_TYPE, RequestType.REMOTING_TRADING_RESPONSE.ToString());
                parameters.Add(FORM_QUERY_TYPE, QueryType.BALANCE_NEW_AMOUNT.ToString());
                parameters.Add(FORM_ORDER_CASH_ACCOUNT_ID, idCashAccount);
                // A zero amount is sent as a removal: PartitaAmount "0" with RemoveLiq "true"; any
                // other value, such as 1500.5, is sent as its text with RemoveLiq "false".
                if (newAmount == 0)
                {
                    parameters.Add(FORM_ORDER_PARTITA_AMOUN, "0");
                    parameters.Add(FORM_ORDER_REMOVE_LIQ, TRUE_STRING);
                }
                else
                {
                    // double.ToString uses the current culture, so 1500.5 becomes "1500.5" or
                    // "1500,5" depending on the thread's culture settings.
                    parameters.Add(FORM_ORDER_PARTITA_AMOUN, newAmount.ToString());
                    parameters.Add(FORM_ORDER_REMOVE_LIQ, FALSE_STRING);
                }

                HttpWebRequest request = (HttpWebRequest)Session.BuildRequest(Session.RelativePath + Session.Pages[(int)XRemotingPages.Request], parameters);
                WebResponse response = request.GetResponse();
                XRemotingResponseCollection responses = new XRemotingResponseCollection(response);

                if (responses[0].Type == ResponseContentTypes.Error)
                    throw (XRemotingServerException)responses[0].Data;

                // Success returns silently; the snapshot parser throws when the status is not OK,
                // and no balance field is changed either way.
                ManageNewAmountSnapshot((SnapshotResponse)responses[0].Data);
            }
            else
               throw new ApplicationException("Operation not allowed in virtual mode");
        }
		#endregion
		#region Private methods
        /// <summary>
        /// Reads the liquidity snapshot's first row; each column present is checked against the
        /// known identifiers and its text converted into the matching field.
        /// </summary>
        private void ManageLiquiditySnapshot(SnapshotResponse snapshot)
        {
            Row row = snapshot.Rows[0];
            foreach (Column col in snapshot.Columns)
            {
                switch (col.DbIdentifier)
                {
                    // The converted value goes straight into the field through the out parameter;
                    // the boolean result of XInfoCulture.IsNumeric is not used here.
                    case COL_EXT_AMOUNT: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _extAmount);
                        break;
                    case COL_INITIAL_MARGIN: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _initialMargin);
                        break;
                    case COL_ACCT_ENGAGED: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _acctEngaged);
                        break;
                    case COL_PREMIUM: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _premium);
                        break;
                    case COL_COMMISSIONS: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _commissions);
                        break;
                    case COL_PROFIT_LOSS: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _profitLoss);
                        break;
                    case COL_BUY_AMOUNT: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _buyAmount);
                        break;
                    case COL_FINANCING_AMOUNT: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _financingAmount);
                        break;
                    case COL_SELL_AMOUNT: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _sellAmount);
                        break;
                    case COL_SHORT_AMOUNT: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _shortAmount);
                        break;
                    case COL_COVER_SMD: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _coverSMD);
                        break;
                    case COL_COVER_LMD: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _coverLMD);
                        break;
                    case COL_ACCT_AVAILABLE: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _acctAvailable);
                        break;
                    case COL_TOTAL_AMOUNT: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _totalAmount);
                        break;
                    case COL_INTRADAY_BLOCKED_AMOUNT: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _intradayBlockedAmount);
                        break;
                    case COL_ACCT_ENGAGED_DER: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _acctEngagedDer);
                        break;
                    case COL_ACCT_ENGAGED_TIT: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _acctEngagedTit);
                        break;
                    case COL_ACCT_COMMISSION_DER: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _acctCommissionDer);
                        break;
                    case COL_ACCT_COMMISSION_TIT: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _acctCommissionTit);
                        break;
                    case COL_MARGIN_SMD: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _marginSMD);
                        break;
                    case COL_MARGIN_DER: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _marginDER);
                        break;
                    case COL_MAX_MARGIN_AMOUNT: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _maxMarginAmount);
                        break;
                }
            }
        }

        /// <summary>
        /// Same single-row pattern as ManageLiquiditySnapshot, limited to the real, effective and
        /// potential cash totals.
        /// </summary>
        private void ManageProfitLossSnapshot(SnapshotResponse snapshot)
        {
            Row row = snapshot.Rows[0];
            foreach (Column col in snapshot.Columns)
            {
                switch (col.DbIdentifier)
                {
                    case COL_REAL_AMT_CASH_TOTAL: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _realAmtCashTotal);
                        break;
                    case COL_EFFECTIVE_AMT_CASH_TOTAL: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _effectiveAmtCashTotal);
                        break;
                    case COL_POTENTIAL_AMT_CASH_TOTAL: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _potentialAmtCashTotal);
                        break;
                }
            }
	    }

        /// <summary>
        /// Same single-row pattern, taking the available cash amount from the DISP column.
        /// </summary>
        private void ManageCashAmountSnapshot(SnapshotResponse snapshot)
        {
            Row row = snapshot.Rows[0];
            foreach (Column col in snapshot.Columns)
            {
                switch (col.DbIdentifier)
                {
                    case COL_DISP: XInfoCulture.IsNumeric(row.GetString(col.DbIdentifier), out _cashAmount);
                        break;
                }
            }
        }

        /// <summary>
        /// Static because it changes no field: it only gathers the status and result text from the
        /// first row and raises when the operation did not succeed.
        /// </summary>
        private static void ManageNewAmountSnapshot(SnapshotResponse snapshot)
        {
            // Fallback message, used as the exception text when the snapshot carries no
            // TRADING_RESULT column.
            string tradingResult = "prova";
            // Starting empty means a snapshot without a TRADING_STATUS column fails the OK
            // comparison below and throws.
            string tradingStatus = string.Empty;

            Row row = snapshot.Rows[0];
            foreach (Column col in snapshot.Columns)
            {
                switch (col.DbIdentifier)
                {
                    // Code and parameter columns are matched but ignored; only result and status
                    // feed the decision.
                    case COL_TRADING_CODE: break;
                    case COL_TRADING_PARAMETERS: break;
                    case COL_TRADING_RESULT: tradingResult = row.GetString(col.DbIdentifier);
                        break;
                    case COL_TRADING_STATUS: tradingStatus = row.GetString(col.DbIdentifier);
                        break;
                }
            }

            // Example: status "2" throws an ApplicationException whose message is the server's
            // result text, while status "1" returns normally.
            if (tradingStatus != TRADING_RESPONSE_OK)
                throw new ApplicationException(tradingResult);
        }
	    #endregion
	}
}
