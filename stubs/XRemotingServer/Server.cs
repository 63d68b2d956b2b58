// Stand-in for the XRemoting server: the HTTP pages (login, logout, requests) and the push feed.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace XRemotingServer
{
    public class User
    {
        public string Code, BirthDate, Pin, Mode, Secret, InternetCode;
        public double Cash;
    }

    public class Instrument
    {
        public string StockCode, MarketCode, PushCode, Description, Isin, Symbol;
        public double Reference, Tick, Last, Open, Max, Min, Countervalue;
        public int Volume, Contracts, Trend, QuantityLast, OpenQuantity;
        public DateTime TimeLast;

        public int Decimals
        {
            get { return Math.Max(0, (int)Math.Ceiling(-Math.Log10(Tick) - 1e-9)); }
        }
    }

    public class LoginSession
    {
        public User User;
        public string Id, Ids, Gls;
        public int Position1, Position2;
    }

    public partial class Server
    {
        private const string SEPARATOR = "|\r\n\r\n";
        private const int DEFLATE_ABOVE = 8192;
        public static readonly string[] PriceFields = { "PHASE", "STATUS", "OPEN_QUANTITY", "OPEN_PRICE", "VARIATION_OPEN_PRICE", "IMBALANCE", "LAST", "VOLUME", "COUNTERVALUE", "CONTRACTS", "VARIATION", "MAX_PRICE", "MIN_PRICE", "TIME_LAST", "BID_PRICE_1", "ASK_PRICE_1", "TREND" };

        private static readonly string[] PricePushFields = new List<string>(PriceFields) { "QTY_LAST" }.ToArray();

        private readonly int port;
        private readonly string dataFolder;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, LoginSession> sessions = new Dictionary<string, LoginSession>();
        private readonly Dictionary<string, LoginSession> pendingLogins = new Dictionary<string, LoginSession>();
        private readonly Random random = new Random();
        private Timer priceTimer;

        public readonly List<User> Users = new List<User>();
        public readonly List<Instrument> Instruments = new List<Instrument>();
        public readonly List<string[]> Markets = new List<string[]>();

        public Server(int portParam, string dataFolderParam)
        {
            port = portParam;
            dataFolder = dataFolderParam;
            foreach (string[] f in ReadData(Path.Combine(dataFolder, "users.txt")))
                Users.Add(new User { Code = f[0], BirthDate = f[1], Pin = f[2], Mode = f[3], Secret = f[4], InternetCode = f[5], Cash = Number(f[6]) });
            foreach (string[] f in ReadData(Path.Combine(dataFolder, "instruments.txt")))
            {
                double price = Number(f[6]);
                Instruments.Add(new Instrument { StockCode = f[0], MarketCode = f[1], PushCode = f[2], Description = f[3], Isin = f[4], Symbol = f[5],
                    Reference = price, Last = price, Open = price, Max = price, Min = price, Tick = Number(f[7]), TimeLast = DateTime.Now });
            }
            Markets.AddRange(ReadData(Path.Combine(dataFolder, "markets.txt")));
        }

        private static IEnumerable<string[]> ReadData(string path)
        {
            foreach (string line in File.ReadAllLines(path))
                if (line.Trim().Length > 0 && !line.StartsWith("#"))
                    yield return line.Split('|');
        }

        public static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        public static string Format(double value)
        {
            return value.ToString("0.######", CultureInfo.InvariantCulture);
        }

        public int Port
        {
            get { return port; }
        }

        public void Start()
        {
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/XRemoting/", port));
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "Http" }.Start();
            StartPush(port + 1);
        }

        /// <summary>
        /// Moves every price by a few ticks each interval and pushes the change.
        /// </summary>
        public void StartPriceMoves(int interval)
        {
            priceTimer = new Timer(delegate { MovePrices(); }, null, interval, interval);
        }

        public void Stop()
        {
            if (priceTimer != null) priceTimer.Dispose();
            listener.Stop();
            StopPush();
        }

        public void MovePrices()
        {
            lock (Instruments)
                foreach (Instrument i in Instruments)
                {
                    int ticks = random.Next(-2, 3);
                    int qty = 100 * random.Next(1, 10);
                    i.Last = Math.Max(i.Tick, Math.Round(i.Last + ticks * i.Tick, i.Decimals));
                    if (i.Contracts == 0)
                    {
                        i.Open = i.Last;
                        i.OpenQuantity = qty;
                    }
                    i.Trend = Math.Sign(ticks);
                    i.Max = Math.Max(i.Max, i.Last);
                    i.Min = Math.Min(i.Min, i.Last);
                    i.Volume += qty;
                    i.Contracts++;
                    i.Countervalue += qty * i.Last;
                    i.QuantityLast = qty;
                    i.TimeLast = DateTime.Now;
                    Record(i, qty);
                    Publish(i);
                }
        }

        /// <summary>
        /// The value of a field of the instrument, as the snapshot and the push feed send it.
        /// </summary>
        public static string FieldValue(Instrument i, string field)
        {
            int level = 0;
            int underscore = field.LastIndexOf('_');
            if (underscore > 0) int.TryParse(field.Substring(underscore + 1), out level);
            switch (level > 0 ? field.Substring(0, underscore) : field)
            {
                case "PHASE": return Phase(DateTime.Now.TimeOfDay);
                case "STATUS": return "A";
                case "OPEN_QUANTITY": return i.OpenQuantity.ToString();
                case "OPEN_PRICE": return Format(i.Open);
                case "VARIATION_OPEN_PRICE": return Format(Math.Round((i.Last - i.Open) / i.Open * 100, 2));
                case "IMBALANCE": return "0";
                case "LAST": return Format(i.Last);
                case "VOLUME": return i.Volume.ToString();
                case "COUNTERVALUE": return Format(Math.Round(i.Countervalue, 2));
                case "CONTRACTS": return i.Contracts.ToString();
                case "QTY_LAST": return i.QuantityLast.ToString();
                case "VARIATION": return Format(Math.Round((i.Last - i.Reference) / i.Reference * 100, 2));
                case "MAX_PRICE": return Format(i.Max);
                case "MIN_PRICE": return Format(i.Min);
                case "TIME_LAST": return i.TimeLast.ToString("HH:mm:ss");
                case "TREND": return i.Trend > 0 ? "+" : i.Trend < 0 ? "-" : "=";
                case "BID_PRICE": return Format(Math.Round(i.Last - level * i.Tick, i.Decimals));
                case "ASK_PRICE": return Format(Math.Round(i.Last + level * i.Tick, i.Decimals));
                case "BID_QTY":
                case "ASK_QTY": return (100 * (level + i.Contracts % 7)).ToString();
                case "BID_NUMBER":
                case "ASK_NUMBER": return (1 + (level + i.Contracts) % 4).ToString();
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The market phase at the time: opening auction before 9:00, continuous trading to 17:25,
        /// closing auction to 17:30, after-hours trading later.
        /// </summary>
        public static string Phase(TimeSpan time)
        {
            if (time < new TimeSpan(9, 0, 0)) return "10";
            if (time < new TimeSpan(17, 25, 0)) return "30";
            if (time < new TimeSpan(17, 30, 0)) return "40";
            return "70";
        }

        private static string ColumnType(string field)
        {
            if (field.StartsWith("VARIATION")) return "VAR";
            if (field == "COUNTERVALUE") return "CUR";
            if (field.Contains("PRICE") || field == "LAST") return "PRC";
            if (field.Contains("QTY") || field.Contains("NUMBER") || field.Contains("QUANTITY") || field == "VOLUME" || field == "CONTRACTS" || field == "IMBALANCE") return "INT";
            return "TXT";
        }

        public static string[] BookFields(int levels)
        {
            List<string> fields = new List<string> { "PHASE", "STATUS" };
            foreach (string side in new[] { "BID", "ASK" })
                foreach (string kind in new[] { "NUMBER", "QTY", "PRICE" })
                    for (int level = 1; level <= levels; level++)
                        fields.Add(side + "_" + kind + "_" + level);
            return fields.ToArray();
        }

        /// <summary>
        /// A snapshot part: one line a column, the count of rows, one line a row.
        /// </summary>
        public static string Snapshot(string[] fields, int service, IEnumerable<Instrument> rows, int bookLevels)
        {
            StringBuilder columns = new StringBuilder();
            foreach (string field in fields)
                columns.AppendFormat("1{0}#{1}#{2}#{3}#{4}#{0}#0\r\n", field, ColumnType(field), service < 0 ? "" : service.ToString(), service < 0 ? "" : field, "SYSTEM");
            StringBuilder lines = new StringBuilder();
            int count = 0;
            foreach (Instrument i in rows)
            {
                lines.AppendFormat("110000{0:00}#{1}#{2}#{3}", bookLevels, i.StockCode, i.MarketCode, i.PushCode);
                foreach (string field in fields)
                    lines.Append('#').Append(FieldValue(i, field));
                lines.Append("\r\n");
                count++;
            }
            return "0~\r\n" + columns + "|" + count + "\r\n|" + lines + "|";
        }

        public static string KeyValue(params string[] pairs)
        {
            StringBuilder part = new StringBuilder("1~\r\n");
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                part.Append(pairs[i]).Append('|').Append(pairs[i + 1]).Append("\r\n");
            return part.ToString();
        }

        public static string Error(string message)
        {
            return "3~\r\n<error>" + message + "</error>";
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(delegate { Serve(context); });
            }
        }

        private void Serve(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
                body = reader.ReadToEnd();
            NameValueCollection form = HttpUtility.ParseQueryString(body);
            Cookie cookie = context.Request.Cookies["XRSession"];
            LoginSession session = null;
            if (cookie != null) lock (sessions) sessions.TryGetValue(cookie.Value, out session);
            string page = context.Request.Url.AbsolutePath.Substring("/XRemoting".Length);
            string[] parts;
            try
            {
                if (page == "/Login.aspx")
                    parts = Login(form, context.Response);
                else if (session == null)
                    parts = new[] { Error("Sessione non valida: eseguire il login") };
                else if (page == "/Logout.aspx")
                {
                    lock (sessions) sessions.Remove(session.Id);
                    parts = new[] { KeyValue("Result", "OK") };
                }
                else if (page == "/Request.aspx")
                    parts = Request(session, form);
                else if (page == "/TradingExtraInfo.aspx")
                    parts = FillCombo(form);
                else
                    parts = new[] { Error("Pagina sconosciuta: " + page) };
            }
            catch (Exception ex)
            {
                parts = new[] { Error(ex.Message) };
            }
            Write(context.Response, "XRemoting" + SEPARATOR + string.Join(SEPARATOR, parts) + SEPARATOR);
        }

        /// <summary>
        /// Replies above DEFLATE_ABOVE characters go zlib-compressed, with their size in deflate-len.
        /// </summary>
        private static void Write(HttpListenerResponse response, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            if (text.Length > DEFLATE_ABOVE)
            {
                byte[] plain = data;
                Deflater deflater = new Deflater();
                deflater.SetInput(plain);
                deflater.Finish();
                MemoryStream compressed = new MemoryStream();
                byte[] buffer = new byte[4096];
                while (!deflater.IsFinished)
                    compressed.Write(buffer, 0, deflater.Deflate(buffer));
                data = compressed.ToArray();
                response.AddHeader("deflate-len", plain.Length.ToString());
            }
            response.ContentType = "text/plain";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        private static string RandomKey(Random random)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
            char[] key = new char[16];
            lock (random)
                for (int i = 0; i < key.Length; i++) key[i] = chars[random.Next(chars.Length)];
            return new string(key);
        }

        /// <summary>
        /// Step 1 checks code, birth date and PIN and gives mode, positions and retries;
        /// step 2 checks the password characters or the token and opens the session.
        /// </summary>
        private string[] Login(NameValueCollection form, HttpListenerResponse response)
        {
            User user = Users.Find(u => u.Code == form["Code"] && u.BirthDate == form["BirthDate"] && u.Pin == form["Pin"]);
            if (user == null)
                return new[] { Error("Codice cliente, data di nascita o PIN errati") };
            LoginSession login;
            if (form["Step"] == "1")
            {
                login = new LoginSession { User = user };
                lock (random)
                {
                    login.Position1 = random.Next(1, user.Secret.Length);
                    login.Position2 = random.Next(login.Position1 + 1, user.Secret.Length + 1);
                }
                lock (pendingLogins) pendingLogins[user.Code] = login;
                if (user.Mode == "TOKEN")
                    return new[] { KeyValue("Mode", "TOKEN", "Retry", "3") };
                return new[] { KeyValue("Mode", "PASSWORD", "Position1", login.Position1.ToString(), "Position2", login.Position2.ToString(), "Retry", "3") };
            }
            lock (pendingLogins)
                if (!pendingLogins.TryGetValue(user.Code, out login))
                    return new[] { Error("Eseguire prima il primo passo del login") };
            if (user.Mode == "TOKEN" ? form["Token"] != user.Secret
                : form["Char1"] != user.Secret[login.Position1 - 1].ToString() || form["Char2"] != user.Secret[login.Position2 - 1].ToString())
                return new[] { Error(user.Mode == "TOKEN" ? "Token non valido" : "Caratteri della password errati") };
            lock (pendingLogins) pendingLogins.Remove(user.Code);
            login.Id = Guid.NewGuid().ToString("N");
            login.Ids = RandomKey(random);
            login.Gls = RandomKey(random);
            lock (sessions) sessions[login.Id] = login;
            response.AppendCookie(new Cookie("XRSession", login.Id, "/"));
            List<string> values = new List<string> { "Ids", login.Ids, "Gls", login.Gls, "InternetCode", user.InternetCode,
                "PushPort", (port + 1).ToString(), "InformativaTrading", "Informativa trading: i prezzi sono quelli del server di prova." };
            foreach (string[] market in Markets)
            {
                values.Add("Market");
                values.Add(market[0] + "|" + market[1]);
            }
            return new[] { KeyValue(values.ToArray()), "1~\r\n" + UserState(user) };
        }

        private string[] Request(LoginSession session, NameValueCollection form)
        {
            switch (form["TipoRichiesta"])
            {
                case "REMOTING_PRICE":
                    return new[] { Snapshot(PriceFields, 0, Find(form), 1) };
                case "REMOTING_BOOK":
                    return new[] { Snapshot(BookFields(5), 1, Find(form), 5) };
                case "REMOTING_EXTENDED_BOOK":
                    return new[] { Snapshot(BookFields(10), 6, Find(form), 10) };
                case "REMOTING_TRADING_RESPONSE":
                    return Trading(session, form);
                case "REMOTING_BALANCE_COMPLETE":
                    return Balance(session, form, true);
                case "REMOTING_BALANCE_LIQUIDITY":
                    return Balance(session, form, false);
                case "REMOTING_SEARCH":
                    return new[] { SearchSnapshot(Search(form["MarketCode"], form["Text"], form["SearchType"], form["SearchMode"])) };
                case "REMOTING_SERIES":
                    return new[] { SeriesSnapshot(form) };
                default:
                    return new[] { Error("Richiesta non supportata: " + form["TipoRichiesta"]) };
            }
        }

        /// <summary>
        /// The instruments asked, in the order asked; an unknown one has no row.
        /// </summary>
        private List<Instrument> Find(NameValueCollection form)
        {
            List<Instrument> found = new List<Instrument>();
            string[] stocks = form.GetValues("StockCode") ?? new string[0];
            string[] markets = form.GetValues("MarketCode") ?? new string[0];
            lock (Instruments)
                for (int n = 0; n < stocks.Length && n < markets.Length; n++)
                {
                    Instrument i = Instruments.Find(x => x.StockCode == stocks[n] && x.MarketCode == markets[n]);
                    if (i != null) found.Add(i);
                }
            return found;
        }
    }
}
