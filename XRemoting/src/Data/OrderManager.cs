/*
 * Runs a two-step trading protocol for inserting, modifying and deleting orders over HTTP. Each
 * Prepare method sends a CHECK_* query, throws the first error part found in the reply, and then
 * writes the server's messages, the prepared order id and, for insert and modify, a summary onto
 * the Order. The matching Execute method sends only that PreparedOrderId with the final query, and
 * refuses orders whose readiness flag is not set. The reply then replaces the order's messages
 * with the outcome, and an insert takes its OrderCode from the TRADING_PARAMETERS text. Every
 * request goes to the same page, Session.Pages[2] under Session.RelativePath.
 */
using System;
using System.Collections.Specialized;
using System.Net;

using XRemoting.Snapshot.IO;
using XRemoting.Snapshot;

namespace XRemoting.Data
{
    /// <summary>
    /// Esegue le operazioni di trading sugli ordini
    /// </summary>
    public class OrderManager
    {
        #region Ctor e dtor
        /// <summary>
        /// Only code in the same assembly can create an instance. The class keeps no per-instance
        /// state, only constants, so any instance behaves the same.
        /// </summary>
        internal OrderManager()
        {
        }

        #endregion

        #region Query types
        /// <summary>
        /// Keys that pick the server handler: every request sends REMOTING_TRADING_RESPONSE as the
        /// request type and a QueryType value naming the operation.
        /// </summary>
        private const string FORM_REQUEST_TYPE = "TipoRichiesta";
        private const string FORM_QUERY_TYPE = "TipoQuery";


        #endregion

        #region Form tags
        /// <summary>
        /// Form field names sent in the posted parameters; the server reads the values under these
        /// exact keys, letter case included.
        /// </summary>
        private const string FORM_ORDER_MARKET_CODE = "MarketCode";
        private const string FORM_ORDER_STOCK_CODE = "StockCode";
        private const string FORM_ORDER_BOND_ID = "BondId";
        private const string FORM_ORDER_DOSSIER_ID = "DossierID";
        private const string FORM_ORDER_CASH_ID = "CashId";
        private const string FORM_ORDER_CUSTOMER_CODE = "CustomerCode";
        private const string FORM_ORDER_PHASE = "Phase";
        private const string FORM_ORDER_DATE = "Date";
        private const string FORM_ORDER_SIGN = "Sign";
        private const string FORM_ORDER_PARAMETER = "Parameter";
        private const string FORM_ORDER_IS_MARGIN = "IsMargin";
        private const string FORM_ORDER_IS_BATCH = "IsBatch";
        private const string FORM_ORDER_ORDER_CODE = "OrderCode";
        private const string FORM_ORDER_QTY = "qty";
        private const string FORM_ORDER_LPR = "lPr";
        private const string FORM_ORDER_MESSAGE_ID_COLLECTION = "MessageIdCollection";
        private const string FORM_ORDER_ORDER_TAB_POSITION = "OrderTabPosition";
        private const string FORM_ORDER_DELETE_AFTER_INSERT = "DeleteAfterInsert";
        private const string FORM_ORDER_VALID_DAYS = "ValidDays";
        private const string FORM_ORDER_MIN_QTY = "MinQty";
        private const string FORM_ORDER_VIEW_QTY = "ViewQty";
        private const string FORM_ORDER_SEGMENTO = "segmento";
        private const string FORM_ORDER_ORDER_ID = "OrderID";
        private const string FORM_ORDER_ORDERS_ID = "OrdersId";
        private const string FORM_ORDER_MIFID_SERVICE = "MifidService";
        private const string FORM_ORDER_STOP_PR = "StopPr";
        private const string FORM_ORDER_STOCK_SUB_TYPE = "StockSubType";
        private const string FORM_ORDER_INSTRUMENT_TYPE = "InstrumentType";
        private const string FORM_ORDER_IS_BE = "IsBE";
        #endregion
        #region Constants
        /// <summary>
        /// Text sent for the IsMargin flag.
        /// </summary>
        private const string TRUE_STRING = "true";
        private const string FALSE_STRING = "false";
        /// <summary>
        /// Values of the TRADING_STATUS column that the reply handlers map to an ErrorLevelType.
        /// </summary>
        private const string TRADING_RESPONSE_OK = "1";
        private const string TRADING_RESPONSE_WARNING = "2";
        private const string TRADING_RESPONSE_ERROR = "0";
        #endregion

        #region Column Names

        /// <summary>
        /// Column names read from snapshot rows in the server's reply parts.
        /// </summary>
        private const string COL_TRADING_CODE = "TRADING_CODE";
        private const string COL_TRADING_RESULT = "TRADING_RESULT";
        private const string COL_TRADING_STATUS = "TRADING_STATUS";
        private const string COL_TRADING_PARAMETERS = "TRADING_PARAMETERS";

        // il nome della colonna che riporta il numero ordine successivo da un'inserimento ordine
        private const string V_ORDER_CODE = "V_ORDER_CODE";

        // l'output "Servizio di investimento:"
        private const string COL_OUT_SERVICE_TYPE_DESC = "OUT_SERVICE_TYPE_DESC";

        // l'output "Classe di rischio:"
        private const string COL_OUT_RISCHIO_COMPLETE = "OUT_RISCHIO_COMPLETE";

        // Quantità totale
        private const string COL_N_QTY = "N_QTY";

        // Quantità rimanente
        private const string COL_N_REMAIN_QTY = "N_REMAIN_QTY";

        // Quantità eseguita
        private const string COL_N_TOTAL_EXECUTED_QTY = "N_TOTAL_EXECUTED_QTY";

        #endregion

        #region Public methods

        /// <summary>
        /// Avvia la prepare su un ordine di inserimento
        /// </summary>
        public void PrepareInsertOrder(Order order)
        {
            // An order that already has a code has been inserted, since ExecuteInsertOrder sets
            // OrderCode from the server's reply, so it cannot be prepared for insertion again.
            if (!string.IsNullOrEmpty(order.OrderCode))
                throw new ApplicationException("This order has been already sent");
            
            // Runs before any parameter is built, so an exception it raises stops the call before
            // anything is sent.
            order.FormalCheck();

            // Preparo il messaggio da inviare
            NameValueCollection outboundParams = new NameValueCollection();
            outboundParams.Add(FORM_REQUEST_TYPE, RequestType.REMOTING_TRADING_RESPONSE.ToString());
            outboundParams.Add(FORM_QUERY_TYPE, QueryType.CHECK_INSERT_ORDER.ToString());
            outboundParams.Add(FORM_ORDER_MARKET_CODE, order.Instrument.MarketCode);
            outboundParams.Add(FORM_ORDER_STOCK_CODE, order.Instrument.StockCode);
            outboundParams.Add(FORM_ORDER_QTY, order.Quantity.ToString());
            // Forces a dot as decimal separator whatever the current culture: a price that prints
            // as 12,5 is sent as 12.5.
            outboundParams.Add(FORM_ORDER_LPR, order.Price.ToString().Replace(",", "."));

            // The parameter field is sent only when a parameter is chosen.
            if (order.Parameter != OrderParameters.NO_PARAMETER)
            {
                outboundParams.Add(FORM_ORDER_PARAMETER, order.Parameter.ToString());

                // MinQty is sent only for the EQM parameter and only when positive; ViewQty below
                // does not depend on the parameter.
                if (order.ParameterMinQuantity > 0 && order.Parameter == OrderParameters.EQM)
                    outboundParams.Add(FORM_ORDER_MIN_QTY, order.ParameterMinQuantity.ToString());
            }

            if (order.ParameterViewQuantity > 0)
                outboundParams.Add(FORM_ORDER_VIEW_QTY, order.ParameterViewQuantity.ToString());

            // With no derivative account the order is placed on the bond account and dossier ids;
            // otherwise only the derivative account's customer code identifies the account.
            if (order.DerivateAccount == null)
            {
                outboundParams.Add(FORM_ORDER_BOND_ID, order.BondAccount.IdBondAccount);
                outboundParams.Add(FORM_ORDER_DOSSIER_ID, order.Dossier.IdDossier);
            }
            else
                outboundParams.Add(FORM_ORDER_CUSTOMER_CODE, order.DerivateAccount.CustomerCode);

            outboundParams.Add(FORM_ORDER_PHASE, order.Phase.ToString());
            outboundParams.Add(FORM_ORDER_SIGN, order.Sign.ToString().ToUpper());
            //aggiunto il campo isMargin
            outboundParams.Add(FORM_ORDER_IS_MARGIN, order.IsLeverageOrder ? TRUE_STRING : FALSE_STRING);
            // Aggiunto il campo Mifidservice
            outboundParams.Add(FORM_ORDER_MIFID_SERVICE, order.MifidService.GetValue());

            // A ValidUntil left at DateTime.MinValue means no expiry was chosen, and today's local
            // date is sent instead, formatted as four-digit year, month and day with no
            // separators.
            if (order.ValidUntil > DateTime.MinValue)
                outboundParams.Add(FORM_ORDER_DATE, order.ValidUntil.ToString("yyyyMMdd"));
            else
                outboundParams.Add(FORM_ORDER_DATE, DateTime.Now.ToString("yyyyMMdd"));
            // IsBE is always sent as "0".
            outboundParams.Add(FORM_ORDER_IS_BE, "0");
            // Invio la richiesta
            HttpWebRequest request = (HttpWebRequest)Session.BuildRequest(Session.RelativePath + Session.Pages[2], outboundParams);
            // HttpWebRequest.GetResponse throws a WebException for transport failures and HTTP
            // error statuses, so those never reach the parsing below.
            WebResponse serverResponse = request.GetResponse();

            // Ottengo la risposta
            XRemotingResponseCollection responses = new XRemotingResponseCollection(serverResponse);

            // The first part typed as Error aborts the whole operation, and its Data is rethrown
            // as the server exception; no order data is updated in that case.
            foreach (XRemotingResponse response in responses)
                if (response.Type == ResponseContentTypes.Error)
                    throw (XRemotingServerException)response.Data;

            // Parts 0, 3 and 4 are read below, so fewer than five parts cannot be handled; parts 1
            // and 2 are not used for an insert.
            if (responses.Count < 5)
                throw new ApplicationException("Malformed server response");

            // Risposta ottenuta: messaggi operativi
            ManageOrderMessage((SnapshotResponse)responses[0].Data, order);

            // Risposta ottenuta: Order Id, serve per poi eseguire l'ordine
            ManageOrderIdMessage(responses[3].GetSimpleNameValueResponse(), order);

            // Risposta ottenuta: riepilogo dati inseriti
            ManageOrderSummary(responses[4].GetSimpleNameValueResponse(), order);
        }

        /// <summary>
        /// Avvia l'inserimento effettivo dell'ordine attraverso la jolly window
        /// </summary>
        public void ExecuteInsertOrder(Order order)
        {
            // Same guard as in PrepareInsertOrder: once the execution reply has set OrderCode, a
            // second insert of the same order is refused.
            if (!string.IsNullOrEmpty(order.OrderCode))
                throw new ApplicationException("This order has been already sent");
            if (!order.IsOrderReadyToInsert)
                throw new ApplicationException("This order is not ready");

            // Preparo il messaggio da inviare
            NameValueCollection outboundParams = new NameValueCollection();
            outboundParams.Add(FORM_REQUEST_TYPE, RequestType.REMOTING_TRADING_RESPONSE.ToString());
            // Only the PreparedOrderId from PrepareInsertOrder is sent; the server already holds
            // the order details from the prepare step.
            outboundParams.Add(FORM_QUERY_TYPE, QueryType.INSERT_ORDER.ToString());
            outboundParams.Add(FORM_ORDER_ORDER_ID, order.PreparedOrderId);

            HttpWebRequest request = (HttpWebRequest)Session.BuildRequest(Session.RelativePath + Session.Pages[2], outboundParams);
            WebResponse serverResponse = request.GetResponse();

            // Ottengo la risposta
            XRemotingResponseCollection responses = new XRemotingResponseCollection(serverResponse);

            foreach (XRemotingResponse response in responses)
                if (response.Type == ResponseContentTypes.Error)
                    throw (XRemotingServerException)response.Data;

            // Risposta ottenuta: esecuzione ordine
            ManageExecutionMessage((SnapshotResponse)responses[0].Data, order);
        }

        /// <summary>
        /// Avvia la prepare su un ordine di modifica
        /// </summary>
        public void PrepareModifyOrder(Order order)
        {
            // Modification targets an existing order, so it needs the code assigned when the order
            // was inserted.
            if (string.IsNullOrEmpty(order.OrderCode))
                throw new ApplicationException("Order Code is mandatory");
           
            // Preparo il messaggio da inviare
            NameValueCollection outboundParams = new NameValueCollection();
            outboundParams.Add(FORM_REQUEST_TYPE, RequestType.REMOTING_TRADING_RESPONSE.ToString());
            outboundParams.Add(FORM_QUERY_TYPE, QueryType.CHECK_MODIFY_ORDER.ToString());
            outboundParams.Add(FORM_ORDER_ORDER_CODE, order.OrderCode);
            outboundParams.Add(FORM_ORDER_QTY, order.Quantity.ToString());
            // Only quantity and price can be changed, and the price uses the same dot-separator
            // conversion as for insertion.
            outboundParams.Add(FORM_ORDER_LPR, order.Price.ToString().Replace(",", "."));

            // Invio la richiesta
            HttpWebRequest request = (HttpWebRequest)Session.BuildRequest(Session.RelativePath + Session.Pages[2], outboundParams);
            WebResponse serverResponse = request.GetResponse();

            // Ottengo la risposta
            XRemotingResponseCollection responses = new XRemotingResponseCollection(serverResponse);

            foreach (XRemotingResponse response in responses)
                if (response.Type == ResponseContentTypes.Error)
                    throw (XRemotingServerException)response.Data;

            // Parts 0 to 3 are all read below, hence at least four are required.
            if (responses.Count < 4)
                throw new ApplicationException("Malformed server response");

            // Risposta ottenuta: messaggi operativi
            ManageOrderMessage((SnapshotResponse)responses[0].Data, order);

            // Risposta ottenuta: Order Id, serve per poi eseguire l'ordine
            ManageOrderIdMessage(responses[3].GetSimpleNameValueResponse(), order);

            // Risposta ottenuta: riepilogo dati inseriti, step 1 di 2
            ManageOrderSummaryModifyStep1((SnapshotResponse)responses[1].Data, order);

            // Risposta ottenuta: riepilogo dati inseriti, step 2 di 2
            ManageOrderSummaryModifyStep2((SnapshotResponse)responses[2].Data, order);
        }

        /// <summary>
        /// Confirms a modification prepared by PrepareModifyOrder, sending only its PreparedOrderId
        /// and recording the outcome through ManageExecutionMessage.
        /// </summary>
        public void ExecuteModifyOrder(Order order)
        {
            if (!order.IsOrderReadyToModify)
                throw new ApplicationException("This order is not ready");

            // Preparo il messaggio da inviare
            NameValueCollection outboundParams = new NameValueCollection();
            outboundParams.Add(FORM_REQUEST_TYPE, RequestType.REMOTING_TRADING_RESPONSE.ToString());
            outboundParams.Add(FORM_QUERY_TYPE, QueryType.MODIFY_ORDER.ToString());
            outboundParams.Add(FORM_ORDER_ORDER_ID, order.PreparedOrderId);
            
            HttpWebRequest request = (HttpWebRequest)Session.BuildRequest(Session.RelativePath + Session.Pages[2], outboundParams);
            WebResponse serverResponse = request.GetResponse();

            // Ottengo la risposta
            XRemotingResponseCollection responses = new XRemotingResponseCollection(serverResponse);

            foreach (XRemotingResponse response in responses)
                if (response.Type == ResponseContentTypes.Error)
                    throw (XRemotingServerException)response.Data;

            // Risposta ottenuta: esecuzione ordine
            ManageExecutionMessage((SnapshotResponse)responses[0].Data, order);
        }


        /// <summary>
        /// Avvia la prepare sull'ordine per la cancellazione di un ordine
        /// </summary>
        public void PrepareDeleteOrder(Order order)
        {
            // Deletion targets an existing order, so it needs the code assigned when the order was
            // inserted.
            if (string.IsNullOrEmpty(order.OrderCode))
                throw new ApplicationException("Order Code is mandatory");

            // Preparo il messaggio da inviare
            NameValueCollection outboundParams = new NameValueCollection();
            outboundParams.Add(FORM_REQUEST_TYPE, RequestType.REMOTING_TRADING_RESPONSE.ToString());
            outboundParams.Add(FORM_QUERY_TYPE, QueryType.CHECK_DELETE_ORDER.ToString());
            outboundParams.Add(FORM_ORDER_ORDER_CODE, order.OrderCode);

            // Invio la richiesta
            HttpWebRequest request = (HttpWebRequest)Session.BuildRequest(Session.RelativePath + Session.Pages[2], outboundParams);
            WebResponse serverResponse = request.GetResponse();

            // Ottengo la risposta
            XRemotingResponseCollection responses = new XRemotingResponseCollection(serverResponse);
            foreach (XRemotingResponse response in responses)
                if (response.Type == ResponseContentTypes.Error)
                    throw (XRemotingServerException)response.Data;

            // Only part 0 for messages and part 1 for the prepared id are used for a delete.
            if (responses.Count < 2)
                throw new ApplicationException("Malformed server response");

            // Risposta ottenuta: messaggi operativi
            ManageOrderMessage((SnapshotResponse)responses[0].Data, order);

            // Risposta ottenuta: Order Id, serve per poi eseguire l'ordine
            ManageOrderIdMessage(responses[1].GetSimpleNameValueResponse(), order);
        }

        /// <summary>
        /// Confirms a deletion prepared by PrepareDeleteOrder, sending only its PreparedOrderId;
        /// the outcome is recorded like the other executions.
        /// </summary>
        public void ExecuteDeleteOrder(Order order)
        {
            if (!order.IsOrderReadyToDelete)
                throw new ApplicationException("This order is not ready");

            // Preparo il messaggio da inviare
            NameValueCollection outboundParams = new NameValueCollection();
            outboundParams.Add(FORM_REQUEST_TYPE, RequestType.REMOTING_TRADING_RESPONSE.ToString());
            outboundParams.Add(FORM_QUERY_TYPE, QueryType.DELETE_ORDER.ToString());
            outboundParams.Add(FORM_ORDER_ORDER_ID, order.PreparedOrderId);

            HttpWebRequest request = (HttpWebRequest)Session.BuildRequest(Session.RelativePath + Session.Pages[2], outboundParams);
            WebResponse serverResponse = request.GetResponse();

            // Ottengo la risposta
            XRemotingResponseCollection responses = new XRemotingResponseCollection(serverResponse);

            foreach (XRemotingResponse response in responses)
                if (response.Type == ResponseContentTypes.Error)
                    throw (XRemotingServerException)response.Data;

            // Risposta ottenuta: esecuzione ordine
            ManageExecutionMessage((SnapshotResponse)responses[0].Data, order);
        }


        #endregion

        #region Private methods - general response manager
        /// <summary>
        /// Aggiunge un nuovo messaggio di stato all'ordine
        /// Cambia inoltre lo stato dell'ordine
        /// </summary>
        private void ManageOrderMessage(SnapshotResponse responsePart, Order order)
        {
            // ErrorLevel is set to Ready before the rows are read; the messages below are appended
            // to any the order already has, not reset.
            ErrorLevelType StatoOrdine = ErrorLevelType.Ready;
            order.ErrorLevel = StatoOrdine;

            foreach (Row mex in responsePart.Rows)
            {
                // An unknown status keeps the level of the previous row. For example, rows with
                // status "2" then "9" both give Warning messages, and a first row with an unknown
                // status gives Ready.
                switch (mex.GetString(COL_TRADING_STATUS))
                {
                    case TRADING_RESPONSE_OK:
                        StatoOrdine = ErrorLevelType.Ready;						
                        break;

                    case TRADING_RESPONSE_WARNING:
                        StatoOrdine = ErrorLevelType.Warning;
                        break;

                    case TRADING_RESPONSE_ERROR:
                        StatoOrdine = ErrorLevelType.Error;
                        break;
                }

                order.AddMessage(new OrderMessage(mex.GetString(COL_TRADING_RESULT), StatoOrdine));
            }
        }

        /// <summary>
        /// Aggiona l'OrderID (identificativo del messaggio di stato creato a seguito di un inserimento, modifica o cancellazione 
        /// e che serve per confermare l'ordine)  all'ordine
        /// </summary>
        private void ManageOrderIdMessage(NameValueCollection responsePart, Order order)
        {
            // An empty or absent OrderId leaves the previously stored PreparedOrderId unchanged.
            if (!string.IsNullOrEmpty(responsePart["OrderId"]))
                order.PreparedOrderId = responsePart["OrderId"];
        }

        /// <summary>
        /// Memorizza le informazioni che compongono il riepilogo dell'ordine
        /// </summary>
        private void ManageOrderSummary(NameValueCollection responsePart, Order order)
        {
            char separator = '#';
            // The summary is rebuilt from scratch for each insert prepare.
            order.OrderSummary.Clear();

            // Ignoro però le righe "{replaceWithProductDesc}"
            for (int i = 0; i < responsePart.AllKeys.Length; i++)
            {
                // Reads keys ROW0 to ROWn-1, with n the number of keys, and splits each on '#'.
                // For example "x#Prezzo:\t#10.5" becomes "Prezzo: 10.5": field 1 has tabs turned
                // into spaces and is joined directly to field 2, and field 0 is dropped.
                string[] replyParams = responsePart["ROW" + i.ToString()].Split(separator);
                // Rows with fewer than three fields, or with the product-description placeholder
                // in field 2, are skipped.
                if (replyParams.Length >= 3 &&
                    replyParams[2] != "{replaceWithProductDesc}")
                    order.OrderSummary.Add(replyParams[1].Replace("\t", " ") + replyParams[2]);
            }
        }
        private void ManageOrderSummaryModifyStep1(SnapshotResponse responsePart, Order order)
        {
            // Step 1 clears the summary and step 2 only appends, so PrepareModifyOrder must call
            // step 1 before step 2.
            order.OrderSummary.Clear();

            // Only the first row is used; an empty part leaves the summary empty.
            if (responsePart.Rows.Count >= 1)	// Memorizza solo la prima riga
            {
                Row myRow = responsePart.Rows[0];
                order.OrderSummary.Add("Numero Ordine: " + order.OrderCode);
                order.OrderSummary.Add("Classe di rischio: " + myRow.GetString(COL_OUT_RISCHIO_COMPLETE));
                order.OrderSummary.Add("Servizio investimento: " + myRow.GetString(COL_OUT_SERVICE_TYPE_DESC));
            }
        }

        /// <summary>
        /// Appends the quantity figures from the server's first row, while the price line comes
        /// from the order itself, not from the reply.
        /// </summary>
        private void ManageOrderSummaryModifyStep2(SnapshotResponse responsePart, Order order)
        {

            if (responsePart.Rows.Count >= 1)	// Memorizza solo la prima riga
            {
                Row myRow = responsePart.Rows[0];
                order.OrderSummary.Add("Quantità totale: " + myRow.GetString(COL_N_QTY));
                order.OrderSummary.Add("Quantità rimanente: " + myRow.GetString(COL_N_REMAIN_QTY));
                order.OrderSummary.Add("Quantità eseguita: " + myRow.GetString(COL_N_TOTAL_EXECUTED_QTY));
                order.OrderSummary.Add("Prezzo: " + order.Price.ToString());
            }
        }

        /// <summary>
        /// Memorizza l'esito dell'esecuzione dell'ordine
        /// </summary>
        private void ManageExecutionMessage(SnapshotResponse responsePart, Order order)
        {
            ErrorLevelType execState;

            // Only the first row of the execution reply is read.
            Row responseParams = responsePart.Rows[0];

            // Unlike the prepare handlers, execution replaces all earlier messages with this
            // single outcome.
            order.ErrorLevel = ErrorLevelType.Undefined;
            order.ResetMessage();

            switch (responseParams.GetString(COL_TRADING_STATUS))
            {
                // Success here maps to Executed rather than the Ready used during prepare, and an
                // unknown status gives Undefined.
                case TRADING_RESPONSE_OK:
                    execState = ErrorLevelType.Executed;
                    break;

                case TRADING_RESPONSE_WARNING:
                    execState = ErrorLevelType.Warning;
                    break;

                case TRADING_RESPONSE_ERROR:
                    execState = ErrorLevelType.Error;
                    break;

                default:
                    execState = ErrorLevelType.Undefined;
                    break;
            }

            order.AddMessage(new OrderMessage(responseParams.GetString(COL_TRADING_RESULT), execState));

            // The parameter text is parsed after the message is added; for an insert it carries
            // the new order code.
            ManageOrderResponseParam(responseParams.GetString(COL_TRADING_PARAMETERS), order);
        }
        #endregion

        #region Private methods - dedicated response manager
        /// <summary>
        /// Opera sui parametri di risposta dell'ordine
        /// </summary>
        private void ManageOrderResponseParam(string param2parse, Order order)
        {

            /*"V_ORDER_CODE={order_code}\002
             * V_NEW_ORDER_CODE={new_order_code}\002
             * V_NEW_ORDER_QTY={new_order_qty}\002
             * V_MESSAGE='{messageFromDb}'\002
             * t_tratt_kap_lrd={t_tratt_kap_lrd}\002
             * t_tratt_kap_lri={t_tratt_kap_lri}\002
             * t_val_corretto={t_val_corretto}\002
             * src_long_pr105={SRC_LONG_PR105}\002
             *     ";
            */
            char subparamSeparator = (char)2;
            char parameterValueSeparator = '=';

            // Entries are separated by the control character 2 and each is split at '='. For
            // example "V_ORDER_CODE=123" followed by char 2 and "V_MESSAGE='x'" sets OrderCode to
            // "123".
            string[] subParams = param2parse.Split(subparamSeparator);

            foreach (string subParam in subParams)
            {
                string[] subParamAndValue = subParam.Split(parameterValueSeparator);
                // Entries without '=' are ignored, and a value is cut at any further '=' because
                // only element 1 is kept.
                if (subParamAndValue.Length >= 2)
                {
                    switch (subParamAndValue[0])
                    {
                        // Only V_ORDER_CODE is acted on; if it appears more than once, the last
                        // occurrence wins.
                        case V_ORDER_CODE:
                            order.OrderCode = subParamAndValue[1];
                            break;
                        default:
                            break;
                    }

                }
            }
        }
        #endregion
    }
}
