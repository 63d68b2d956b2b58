// Stand-in for the XRemoting server: order checks and order book, balance, and the FILL_COMBO lists.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace XRemotingServer
{
    public class ServerOrder
    {
        public string Code, PreparedId, Action, StockCode, MarketCode, Account, Sign, Status = "INS";
        public double Quantity, Price, Executed;
        public User User;
    }

    public partial class Server
    {
        private const string STATUS_OK = "1";
        private const string STATUS_WARNING = "2";
        private const string STATUS_ERROR = "0";

        private readonly List<ServerOrder> orders = new List<ServerOrder>();
        private readonly Dictionary<string, ServerOrder> prepared = new Dictionary<string, ServerOrder>();
        private int orderCounter;

        public List<ServerOrder> Orders
        {
            get { return orders; }
        }

        /// <summary>
        /// The user state of the user: the file userstate.CODE.xml beside the server.
        /// </summary>
        private string UserState(User user)
        {
            return File.ReadAllText(Path.Combine(dataFolder, "userstate." + user.Code + ".xml")).Trim();
        }

        /// <summary>
        /// The ids of the elements of the user state named like the name given (IdBondAccount, IdDossier, IdCashAccount, CustomerCode).
        /// </summary>
        private List<string> UserStateIds(User user, string name)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(UserState(user));
            List<string> ids = new List<string>();
            foreach (XmlNode node in document.SelectNodes("//*[local-name()='" + name + "']"))
                ids.Add(node.InnerText);
            return ids;
        }

        /// <summary>
        /// The adequacy class and the first MiFID service of the bond account holding the dossier or derivative account.
        /// </summary>
        private string[] AccountProfile(User user, string account)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(UserState(user));
            foreach (XmlNode bond in document.SelectNodes("//*[local-name()='BondAccount']"))
                if (account != null && bond.SelectSingleNode(".//*[(local-name()='IdDossier' or local-name()='CustomerCode') and text()='" + account.Replace("'", "") + "']") != null)
                {
                    XmlNode adequacy = bond.SelectSingleNode(".//*[local-name()='AdequacyClass']");
                    XmlNode service = bond.SelectSingleNode(".//*[local-name()='MifidServiceTypeDetailDesc']");
                    return new[] { "Classe " + (adequacy == null ? "-" : adequacy.InnerText), service == null ? "" : service.InnerText };
                }
            return new[] { "", "" };
        }

        private static string TradingSnapshot(params string[] rows)
        {
            StringBuilder text = new StringBuilder("0~\r\n1TRADING_CODE#TXT####TRADING_CODE#0\r\n1TRADING_RESULT#TXT####TRADING_RESULT#0\r\n"
                + "1TRADING_STATUS#TXT####TRADING_STATUS#0\r\n1TRADING_PARAMETERS#TXT####TRADING_PARAMETERS#0\r\n|" + rows.Length / 3 + "\r\n|");
            for (int i = 0; i + 2 < rows.Length; i += 3)
                text.AppendFormat("10000000#0#0#0#{0}#{1}#{2}#{3}\r\n", i / 3, rows[i], rows[i + 1], rows[i + 2]);
            return text.Append('|').ToString();
        }

        private static string TableSnapshot(string[] columns, params string[] values)
        {
            StringBuilder text = new StringBuilder("0~\r\n");
            foreach (string column in columns)
                text.AppendFormat("1{0}#{1}####{0}#0\r\n", column, column.StartsWith("N_") || column == "DISP" ? "CUR" : "TXT");
            text.Append("|1\r\n|10000000#0#0#0");
            foreach (string value in values) text.Append('#').Append(value);
            return text.Append("\r\n|").ToString();
        }

        private double Engaged(User user, string exceptCode = null)
        {
            double engaged = 0;
            lock (orders)
                foreach (ServerOrder o in orders)
                    if (o.User == user && o.Status == "INS" && o.Sign == "BUY" && o.Code != exceptCode)
                        engaged += (o.Quantity - o.Executed) * OrderPrice(o);
            return engaged;
        }

        private double OrderPrice(ServerOrder order)
        {
            if (order.Price != 0) return order.Price;
            Instrument i = Instruments.Find(x => x.StockCode == order.StockCode && x.MarketCode == order.MarketCode);
            return i != null ? i.Last : 0;
        }

        /// <summary>
        /// Checks the order: an unknown instrument or account is an error, a buy above the cash available a warning.
        /// </summary>
        private string[] CheckOrder(User user, ServerOrder order)
        {
            List<string> messages = new List<string>();
            Instrument instrument = Instruments.Find(x => x.StockCode == order.StockCode && x.MarketCode == order.MarketCode);
            if (instrument == null)
                messages.AddRange(new[] { "Strumento sconosciuto: " + order.MarketCode + " " + order.StockCode, STATUS_ERROR, "" });
            if (!UserStateIds(user, "IdDossier").Contains(order.Account) && !UserStateIds(user, "CustomerCode").Contains(order.Account))
                messages.AddRange(new[] { "Conto non valido: " + order.Account, STATUS_ERROR, "" });
            double available = user.Cash - Engaged(user, order.Code);
            if (messages.Count == 0 && order.Sign == "BUY" && order.Quantity * OrderPrice(order) > available)
                messages.AddRange(new[] { string.Format(CultureInfo.InvariantCulture, "Controvalore {0:0.00} superiore alla liquidita' disponibile {1:0.00}",
                    order.Quantity * OrderPrice(order), available), STATUS_WARNING, "" });
            if (messages.Count == 0)
                messages.AddRange(new[] { "Ordine verificato", STATUS_OK, "" });
            return messages.ToArray();
        }

        private string Prepare(ServerOrder order, string[] messages)
        {
            for (int i = 1; i < messages.Length; i += 3)
                if (messages[i] == STATUS_ERROR) return KeyValue("OrderId", "");
            order.PreparedId = "P" + System.Threading.Interlocked.Increment(ref orderCounter);
            lock (prepared) prepared[order.PreparedId] = order;
            return KeyValue("OrderId", order.PreparedId);
        }

        private ServerOrder FindOrder(User user, string code)
        {
            lock (orders) return orders.Find(o => o.Code == code && o.User == user);
        }

        private string[] Trading(LoginSession session, NameValueCollection form)
        {
            User user = session.User;
            ServerOrder order;
            string[] messages;
            switch (form["TipoQuery"])
            {
                case "CHECK_INSERT_ORDER":
                    order = new ServerOrder { Action = "INSERT", User = user, StockCode = form["StockCode"], MarketCode = form["MarketCode"],
                        Account = form["DossierID"] ?? form["CustomerCode"], Sign = form["Sign"], Quantity = Number(form["qty"]), Price = Number(form["lPr"]) };
                    messages = CheckOrder(user, order);
                    return new[] { TradingSnapshot(messages), KeyValue(), KeyValue(), Prepare(order, messages), KeyValue(
                        "ROW0", "0#Strumento:\t#" + order.MarketCode + " " + order.StockCode,
                        "ROW1", "1#Segno:\t#" + order.Sign,
                        "ROW2", "2#Quantita':\t#" + Format(order.Quantity),
                        "ROW3", "3#Prezzo:\t#" + (order.Price == 0 ? "Mercato" : Format(order.Price)),
                        "ROW4", "4#Controvalore:\t#" + Format(Math.Round(order.Quantity * OrderPrice(order), 2))) };
                case "CHECK_MODIFY_ORDER":
                case "CHECK_DELETE_ORDER":
                    ServerOrder existing = FindOrder(user, form["OrderCode"]);
                    bool modify = form["TipoQuery"] == "CHECK_MODIFY_ORDER";
                    if (existing == null || existing.Status != "INS")
                        messages = new[] { "Ordine non trovato o non modificabile: " + form["OrderCode"], STATUS_ERROR, "" };
                    else if (modify)
                    {
                        order = new ServerOrder { User = user, Code = existing.Code, StockCode = existing.StockCode, MarketCode = existing.MarketCode, Account = existing.Account,
                            Sign = existing.Sign, Quantity = Number(form["qty"]), Price = Number(form["lPr"]) };
                        messages = CheckOrder(user, order);
                    }
                    else
                        messages = new[] { "Cancellazione verificata", STATUS_OK, "" };
                    order = new ServerOrder { Action = modify ? "MODIFY" : "DELETE", Code = form["OrderCode"],
                        Quantity = modify ? Number(form["qty"]) : 0, Price = modify ? Number(form["lPr"]) : 0 };
                    string id = Prepare(order, messages);
                    if (!modify) return new[] { TradingSnapshot(messages), id };
                    return new[] { TradingSnapshot(messages),
                        TableSnapshot(new[] { "OUT_RISCHIO_COMPLETE", "OUT_SERVICE_TYPE_DESC" }, AccountProfile(user, existing == null ? null : existing.Account)),
                        TableSnapshot(new[] { "N_QTY", "N_REMAIN_QTY", "N_TOTAL_EXECUTED_QTY" }, existing == null ? new[] { "0", "0", "0" }
                            : new[] { Format(existing.Quantity), Format(existing.Quantity - existing.Executed), Format(existing.Executed) }), id };
                case "INSERT_ORDER":
                case "MODIFY_ORDER":
                case "DELETE_ORDER":
                    lock (prepared)
                        if (prepared.TryGetValue(form["OrderID"] ?? "", out order)) prepared.Remove(order.PreparedId);
                    if (order == null)
                        return new[] { TradingSnapshot("Ordine preparato non trovato", STATUS_ERROR, "") };
                    if (order.Action == "INSERT")
                    {
                        order.Code = "ORD" + System.Threading.Interlocked.Increment(ref orderCounter).ToString("00000");
                        lock (orders) orders.Add(order);
                        return new[] { TradingSnapshot("Ordine " + order.Code + " inserito", STATUS_OK, "V_ORDER_CODE=" + order.Code + "\u0002V_MESSAGE='Inserito'") };
                    }
                    existing = FindOrder(user, order.Code);
                    if (existing == null || existing.Status != "INS")
                        return new[] { TradingSnapshot("Ordine non trovato o non modificabile: " + order.Code, STATUS_ERROR, "") };
                    if (order.Action == "MODIFY")
                    {
                        existing.Quantity = order.Quantity;
                        existing.Price = order.Price;
                    }
                    else
                        existing.Status = "DEL";
                    return new[] { TradingSnapshot("Ordine " + existing.Code + (order.Action == "MODIFY" ? " modificato" : " cancellato"), STATUS_OK,
                        "V_ORDER_CODE=" + existing.Code) };
                case "BALANCE_NEW_AMOUNT":
                    if (!UserStateIds(user, "IdCashAccount").Contains(form["CashAccountId"]))
                        return new[] { TradingSnapshot("Conto sconosciuto: " + form["CashAccountId"], STATUS_ERROR, "") };
                    user.Cash = form["RemoveLiq"] == "true" ? 0 : Number(form["PartitaAmount"]);
                    return new[] { TradingSnapshot("Liquidita' aggiornata a " + Format(user.Cash), STATUS_OK, "") };
                default:
                    return new[] { Error("Operazione non supportata: " + form["TipoQuery"]) };
            }
        }

        /// <summary>
        /// The balance of the cash account: cash, the amount engaged by the open buy orders, what is left.
        /// </summary>
        private string[] Balance(LoginSession session, NameValueCollection form, bool complete)
        {
            if (!UserStateIds(session.User, "IdCashAccount").Contains(form["CashAccountId"]))
                return new[] { Error("Conto sconosciuto: " + form["CashAccountId"]) };
            double cash = session.User.Cash, engaged = Engaged(session.User), sell = 0;
            lock (orders)
                foreach (ServerOrder o in orders)
                    if (o.User == session.User && o.Status == "INS" && o.Sign == "SELL") sell += (o.Quantity - o.Executed) * OrderPrice(o);
            if (!complete)
                return new[] { TableSnapshot(new[] { "DISP" }, Format(Math.Round(cash - engaged, 2))) };
            return new[] {
                TableSnapshot(new[] { "N_TOTAL_AMOUNT", "N_ACCT_ENGAGED", "N_ACCT_AVAILABLE", "N_BUY_AMOUNT", "N_SELL_AMOUNT" },
                    Format(cash), Format(Math.Round(engaged, 2)), Format(Math.Round(cash - engaged, 2)), Format(Math.Round(engaged, 2)), Format(Math.Round(sell, 2))),
                KeyValue("CashAccountId", form["CashAccountId"]),
                TableSnapshot(new[] { "N_REAL_AMT_CASH_TOTAL", "N_EFFECTIVE_AMT_CASH_TOTAL", "N_POTENTIAL_AMT_CASH_TOTAL" },
                    Format(cash), Format(Math.Round(cash - engaged, 2)), Format(Math.Round(cash - engaged + sell, 2))) };
        }

        /// <summary>
        /// The FILL_COMBO lists of the action, "description#code|..." each; the family lists follow their parent.
        /// </summary>
        private string[] FillCombo(NameValueCollection form)
        {
            List<string> pairs = new List<string>();
            switch (form["action"])
            {
                case "orderstatusfillallcombo":
                    StringBuilder markets = new StringBuilder(), instruments = new StringBuilder();
                    foreach (string[] m in Markets) markets.Append(m[1]).Append('#').Append(m[0]).Append('|');
                    foreach (Instrument i in Instruments) instruments.Append(i.Description).Append('#').Append(i.StockCode).Append('|');
                    pairs.AddRange(new[] { "MARKET", markets.ToString(), "INSTRUMENTS", instruments.ToString(),
                        "DATE", DateTime.Today.AddYears(-1).ToString("yyyyMMdd") + "#MIN|" + DateTime.Today.ToString("yyyyMMdd") + "#MAX|" });
                    AddLists(pairs, null, "ORDER_STATUS", "ORDER_TYPE");
                    break;
                case "profitlossfillallcombo":
                    AddLists(pairs, null, "POSITION_STATUS", "VALORIZATION_MODES", "VALORIZATION_CURRENCIES", "AFTERHOUR_MODALITIES", "CURRENCY_TYPE", "VIEW_TYPE");
                    break;
                case "profitlossfillfamilymacrogroup": AddLists(pairs, null, "MACRO_GROUP"); break;
                case "profitlossfillfamily": AddLists(pairs, form["FamilyMacroGroup"], "FAMILY"); break;
                case "profitlossfillsubfamily": AddLists(pairs, form["FamilyCode"], "SUBFAMILY"); break;
                case "profitlossfillclasses": AddLists(pairs, form["SubFamily"], "CLASSES"); break;
                default: return new[] { Error("Azione non supportata: " + form["action"]) };
            }
            return new[] { KeyValue(pairs.ToArray()) };
        }

        private void AddLists(List<string> pairs, string parent, params string[] names)
        {
            foreach (string name in names)
            {
                StringBuilder list = new StringBuilder();
                foreach (string[] line in ReadData(Path.Combine(dataFolder, "extrainfo.txt")))
                    if (line[0] == name && line[1] == (parent ?? ""))
                        for (int n = 2; n < line.Length; n++)
                        {
                            string[] entry = line[n].Split('#');
                            list.Append(entry[1]).Append('#').Append(entry[0]).Append('|');
                        }
                pairs.Add(name);
                pairs.Add(list.ToString());
            }
        }
    }
}
