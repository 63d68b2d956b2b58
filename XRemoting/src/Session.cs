/*
 * Holds the process-wide client state in static fields: execution mode, licence, proxy, shared
 * cookies, login results and the managers built after login. Every call to the server goes through
 * BuildRequest, which posts a urlencoded form; Post reads the responses and throws the first error
 * among them. Login is called once per step, and the second step stores the session values, loads
 * the user state, creates the managers and opens the push link with its heartbeat timer.
 * Subscriptions request a snapshot, queue its rows as messages and, in refresh modes, join the
 * push bag, so that PushEventIncoming turns pushed events into RefreshUpdate messages for rows of
 * that snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

using XRemoting.Push;
using XRemoting.Snapshot.IO;
using XRemoting.Data;
using XRemoting.Flow;
using XRemoting.Series;
using XRemoting.Snapshot;
using XRemoting.Commons.ConstantsAndEnumerations;
using ICSharpCode.SharpZipLib.Zip;

namespace XRemoting {
	/// <summary>
	/// RequestSnapshot sends the member name through ToString as the TipoRichiesta value, so
	/// renaming a member changes the request the server receives.
	/// </summary>
	internal enum RequestType {
		STOCKLIST,
		TIMESALES,
		BOOK,
		DETTAGLIO,
		GRAFICO,
		SEARCH,
		TICKER,
		TRADING_RESPONSE,
		ADEQUACY_RESPONSE,
		SEARCHCW,
		SEARCHDER,
		PERSONAL_LIST,
		SLIM_MESSAGES,
		PORTFOLIO,
		PORTFOLIO_SLIM,
		PORTFOLIO_QTY,
		ORDER_STATUS_SLIM,
		ORDER_STATUS,
		ORDER_STATUS_BATCH_PARK,
		ORDER_STATUS_STRATEGIES,
		ORDER_STATUS_STRATEGIES_DETAIL,
		ALL_ORDER_STATUS,
		ORDER_DETAIL,
		ORDER_DETAIL_BATCH_PARK,
		ORDER_TRACE,
		SET_MINIMO,
		BEST_WORST,
		FUNDS_SELECT,
		FUNDS_WHERE,
		FUND_DETAIL,
		NEWS_DETAIL,
		NEWS,
		NEWS_RSS,
		VIRTUAL_PORTFOLIO,
		BALANCE_CASH,
		BALANCE_BOND,
		BALANCE_PROFITLOSS,
		BALANCE_LIQUIDITY,
		BALANCE_COMPLETE,
		ORDER_INSERTION,
		PROFIT_LOSS,
		MESSAGES,
		MESSAGES_ADVICES,
		MESSAGES_EXTENDED,
		GRAPHIC,
		GRAPHIC_SERIES,
		GRAPHIC_TICK,
		TIMESALES_SERIES,
		SEARCH_INS_BY_UNDERLYING,
		PORTFOLIO_VALORIZATION,
		FILL_COMBO,
		FILTERS_SIMPLE,
		FILTERS_ADVANCED,
		FILTERS_ALL,
		FILTERS,
		NEWS_SEARCH,
		UNDEFINED,
		SLIM_DETAIL,
		VIRTUAL_PORTFOLIO_CASH,
		VIRTUAL_PORTFOLIO_DERIVATI,
		VIRTUAL_PORTFOLIO_FUNDS,
		VIRTUAL_PORTFOLIO_SIMULATOR,
		PHONE_TICKETS,
		BROKER_LIST,
		ADVANCED_MODIFY,
		TICK_RANGE,
		ORDER_QUANTITIES,
		MARGIN_SIMULATOR,
		SHORT_LEVERAGE_ENABLE,
		OPTION_CALCULATOR,
		DDE_PRICE_DATA,
		DDE_ALL_PRICE_DATA,
		DDE_BOOK,
		DDE_MAPPINGS,
		DDE_SERIE,
		SMS_PHONE_NUMBER,
		ALARM_STATUS,
		STRATEGY_INSERTION,
		INFO_ABIL_EDIT,
		INFO_ABIL_DISABLE,
		LIST_DEFAULT_QTY,
		SET_DEFAULT_QTY,
		DELETE_DEFAULT_QTY,
		STRATEGY_DETAIL,
		STRATEGY_TRACE,
		STRATEGY_ORDER,
		STRATEGY_CONDITIONS,
		VISUALIZATION_DOCUMENT,
		ORDER_STATUS_SCALPER,
		TIMEZONES,
		EXTENDED_BOOK,
		NOTIFY_PARKED,
		NOTIFY_ASSOCIATES,
		SET_DEFAULT_DOSSIER,
		SET_DEFAULT_BOND_ACCOUNT,
		SET_ALIAS_DOSSIER,
		SET_ALIAS_BOND_ACCOUNT,
		GET_DDE_MARKETS,
		DDE_EXTENDED_BOOK,
		REMOTING_INSTRUMENT_LIST,
		REMOTING_PRICE,
		REMOTING_BOOK,
		REMOTING_ANAGRAPHY,
		REMOTING_EXTENDED_BOOK,
		REMOTING_TRADE_EXECUTIONS,
		REMOTING_SERIES,
		REMOTING_CLOSURE,
		REMOTING_ORDER_STATUS,
		REMOTING_PORTFOLIO,
		REMOTING_PROFIT_LOSS,
		REMOTING_SEARCH,
		REMOTING_BALANCE_COMPLETE,
		REMOTING_BALANCE_LIQUIDITY,
		REMOTING_TRADING_RESPONSE,
		REMOTING_MESSAGES_EXTENDED,
		IDENTIFIERS = 9999
	};

	internal enum QueryType {
		PERSONAL_LIST,
		TICKERPULL,
		TICKERPUSH,
		TICKERPUSH_LEVEL2,
		BASKET,
		MARKET,
		MARKET_DESCRIPTION,
		MARKET_SEGMENT,
		MARKET_STOCKCODE,
		MARKET_STOCKTYPE,
		MARKET_GROUP,
		MARKET_SUBCOMP,
		MARKET_ISSUER,
		MARKET_ISIN,
		MARKET_COMPANYCODE,
		MARKET_NATION,
		MARKET_STOCKCODE_SEARCH,
		COVERED_WARRANT,
		DERIVATIVES,
		PORTFOLIO,
		FUNDS,
		FUND_DETAIL,
		NEWS_DETAIL,
		NEWS_BY_PRODUCT,
		NEWS_LATEST,
		NEWS_SEARCH,
		MODIFY_ORDER,
		DELETE_ORDER,
		MODIFY_BATCH_ORDER,
		INSERT_ORDER,
		INSERT_BATCH_ORDER,
		CHECK_BATCH_ORDER,
		CHECK_INSERT_ORDER,
		CHECK_MODIFY_ORDER,
		CHECK_DELETE_ORDER,
		CHECK_INSERT_STRATEGY,
		BALANCE_NEW_AMOUNT,
		MESSAGES_READ,
		QUOTE_REQUEST,
		DELETE_ALARM,
		INSERT_ALARM,
		INSTRUMENTS_BY_UNDERLYING,
		PORTFOLIO_VALORIZATION,
		VIRTUAL_PORTFOLIO,
		PHONE_TICKETS,
		ABORT_INSERT_ORDER,
		ABORT_BATCH_ORDER,
		INSERT_STRATEGY,
		ABORT_INSERT_STRATEGY,
		DDE_LIST,
		NORMALIZE_POSITION,
		DELETE_STRATEGY,
		SCONFINO,
		SET_REF_CAP,
		ALIGN_PARTITA,
		RICALCMASOP,
		INSTRUMENT_LIST,
		UNDEFINED
	};

	/// <summary>
	/// After step 1 the mode is LoginWithToken only when the server answers "TOKEN"; any other or
	/// missing answer means password characters.
	/// </summary>
	public enum LoginMode {
		LoginWithToken,
		LoginWithPassword
	}

	public enum PushLinkStatus {
		Closed,
		Connecting,
		Opened,
		Disconnected
	}

	public delegate void MessageIncomingHandler(String key, String text, TimeSpan time);

	/// <summary>
	/// Init converts this value to XRemotingModes by its number, so RealMode and VirtualMode must
	/// stay at 0 and 1, lined up with REAL and VIRTUAL.
	/// </summary>
	public enum OrderExecutionMode {
		RealMode,
		VirtualMode
	}

	/// <summary>
	/// Pages of the server, in the order of Session.Pages.
	/// </summary>
	internal enum XRemotingPages {
		/// <summary>
		/// Post uses the member's number as an index into pages, so a new member needs a path at
		/// the same position there.
		/// </summary>
		Login,
		Logout,
		Request
	}

	/// <summary>
	/// Execution mode of the session, in the order of OrderExecutionMode.
	/// </summary>
	internal enum XRemotingModes {
		REAL,
		VIRTUAL
	}

	/// <summary>
	/// The session with the server: login in two steps, the requests, the snapshots and the push feed.
	/// </summary>
	public static class Session {
		/// <summary>
		/// appSettings key read by RelativePath when no base address has been set.
		/// </summary>
		private const string SERVER_SETTING = "XRemotingServer";
		/// <summary>
		/// Milliseconds, used as both the first delay and the period of the heartbeat timer: the
		/// first heartbeat goes 10 seconds after the push link opens, then one every 10 seconds.
		/// </summary>
		private const int HEARTBEAT_INTERVAL = 10000;

		private const string FORM_STEP = "Step";
		private const string FORM_CODE = "Code";
		private const string FORM_BIRTHDATE = "BirthDate";
		private const string FORM_PIN = "Pin";
		private const string FORM_LICENCE = "Licence";
		private const string FORM_CHAR1 = "Char1";
		private const string FORM_CHAR2 = "Char2";
		private const string FORM_TOKEN = "Token";
		private const string FORM_REQUEST_TYPE = "TipoRichiesta";
		private const string FORM_STOCK_CODE = "StockCode";
		private const string FORM_MARKET_CODE = "MarketCode";

		/// <summary>
		/// Indexed by XRemotingPages and appended to RelativePath to form the page address.
		/// </summary>
		private static readonly string[] pages = { "/Login.aspx", "/Logout.aspx", "/Request.aspx" };
		/// <summary>
		/// One container shared by every request from this process, including those of
		/// OrderExtraInfo, so cookies set by one response are sent with later requests.
		/// </summary>
		private static readonly CookieContainer cookies = new CookieContainer();

		/// <summary>
		/// Defaults to REAL, the zero value, when Init is never called.
		/// </summary>
		private static XRemotingModes executionMode;
		private static IWebProxy proxy;
		/// <summary>
		/// Null until LicenceInjection runs; Login then sends an empty Licence field.
		/// </summary>
		private static string licence;
		private static string relativePath;
		private static bool loggedIn;
		private static string ids;
		private static string gls;
		private static string internetCode;
		private static string informativaTrading;
		private static XmlDocument userState;
		private static UserStateManager userStateInfo;
		/// <summary>
		/// Replaced by a new list at login step 2, so a reference taken earlier keeps the old
		/// markets.
		/// </summary>
		private static List<MarketDefinition> supportedMarkets = new List<MarketDefinition>();
		private static OrderManager orderManager;
		private static BalanceManager balanceManager;
		private static OrderExtraInfo orderExtraInfo;
		private static PushLink pushLink;
		private static PushSubscribeBag pushBag;
		private static Timer heartbeat;

		public static void Init(OrderExecutionMode mode) {
			executionMode = (XRemotingModes)mode;
		}

		public static void LicenceInjection(string licenceKey) {
			licence = licenceKey;
		}

		public static IWebProxy Proxy {
			get { return proxy; }
			set { proxy = value; }
		}

		public static bool LoggedIn {
			get { return loggedIn; }
		}

		public static string InformativaTrading {
			get { return informativaTrading; }
		}

		public static List<MarketDefinition> SupportedMarkets {
			get { return supportedMarkets; }
		}

		public static UserStateManager UserStateInfo {
			get { return userStateInfo; }
		}

		public static OrderManager OrderManager {
			get { return orderManager; }
		}

		public static BalanceManager BalanceManager {
			get { return balanceManager; }
		}

		public static OrderExtraInfo OrderExtraInfo {
			get { return orderExtraInfo; }
		}

		internal static XmlDocument UserState {
			get { return userState; }
		}

		internal static XRemotingModes ExecutionMode {
			get { return executionMode; }
		}

		internal static string Ids {
			get { return ids; }
		}

		internal static string Gls {
			get { return gls; }
		}

		internal static string InternetCode {
			get { return internetCode; }
		}

		internal static string[] Pages {
			get { return pages; }
		}

		/// <summary>
		/// Base address of the server, from the appSettings of the running program.
		/// </summary>
		internal static string RelativePath {
			// A null setting leaves the field null, so the configuration is read again on the next
			// access; the setter overrides the configured address.
			get {
				if (relativePath == null)
					relativePath = ConfigurationManager.AppSettings[SERVER_SETTING];
				return relativePath;
			}
			set { relativePath = value; }
		}

		/// <summary>
		/// Posts the form (urlencoded) with the session cookie and the proxy.
		/// </summary>
		internal static WebRequest BuildRequest(string url, NameValueCollection form) {
			// The body is written and the request stream closed here, so callers only call
			// GetResponse. Keys come in the order they were first added, with all values of a key
			// together: StockCode A, MarketCode M1, StockCode B, MarketCode M2 are sent as
			// StockCode=A&StockCode=B&MarketCode=M1&MarketCode=M2.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.CookieContainer = cookies;
			if (proxy != null) request.Proxy = proxy;
			StringBuilder body = new StringBuilder();
			foreach (string key in form.AllKeys)
				foreach (string value in form.GetValues(key)) {
					if (body.Length > 0) body.Append('&');
					body.Append(HttpUtility.UrlEncode(key)).Append('=').Append(HttpUtility.UrlEncode(value));
				}
			// ContentLength is the UTF-8 byte count, which exceeds the character count when
			// encoded text contains non-ASCII characters.
			byte[] data = Encoding.UTF8.GetBytes(body.ToString());
			request.ContentLength = data.Length;
			using (System.IO.Stream stream = request.GetRequestStream())
				stream.Write(data, 0, data.Length);
			return request;
		}

		/// <summary>
		/// The web response is disposed as soon as the collection is built, so later reads rely
		/// only on what the collection took in while it was being built.
		/// </summary>
		private static XRemotingResponseCollection Post(XRemotingPages page, NameValueCollection form) {
			XRemotingResponseCollection responses;
			using (WebResponse response = BuildRequest(RelativePath + pages[(int)page], form).GetResponse())
				responses = new XRemotingResponseCollection(response);
			// Every response is checked, and the first Error found is thrown, so callers receive
			// only collections without errors.
			foreach (XRemotingResponse response in responses)
				if (response.Type == ResponseContentTypes.Error)
					throw (XRemotingServerException)response.Data;
			return responses;
		}

		/// <summary>
		/// Step 1 sends code, birth date and PIN and fills mode, positions and retries;
		/// step 2 sends the two password characters or the token and opens the push link.
		/// </summary>
		public static void Login(LoginBag bag) {
			NameValueCollection form = new NameValueCollection();
			// The step number goes as text; code, birth date in yyyyMMdd form, PIN and licence are
			// sent in both steps.
			form.Add(FORM_STEP, bag.LoginStep.ToString());
			form.Add(FORM_CODE, bag.UserName);
			form.Add(FORM_BIRTHDATE, bag.BirthDay.ToString("yyyyMMdd"));
			form.Add(FORM_PIN, bag.Pin);
			form.Add(FORM_LICENCE, licence ?? string.Empty);
			// Only step 2 carries the secret: two password characters in password mode, otherwise
			// the token, sent empty when null.
			if (bag.LoginStep == 2) {
				if (bag.LoginMode == LoginMode.LoginWithPassword) {
					form.Add(FORM_CHAR1, bag.FirstCharacterOfPassword.ToString());
					form.Add(FORM_CHAR2, bag.SecondCharacterOfPassword.ToString());
				} else
					form.Add(FORM_TOKEN, bag.TokenPassword ?? string.Empty);
			}
			XRemotingResponseCollection responses;
			try {
				responses = Post(XRemotingPages.Login, form);
			} catch (XRemotingServerException ex) {
				bag.InternalServerErrorMessage = ex.Message;
				throw;
			}
			// A successful post clears any message left on the bag by an earlier failed attempt.
			bag.InternalServerErrorMessage = null;
			NameValueCollection values = responses[0].GetSimpleNameValueResponse();
			if (bag.LoginStep == 1) {
				bag.InternalLoginMode = values["Mode"] == "TOKEN" ? LoginMode.LoginWithToken : LoginMode.LoginWithPassword;
				// A missing position or retry count becomes 0; a value that is not a number makes
				// int.Parse throw.
				bag.InternalFirstCharacterPosition = int.Parse(values["Position1"] ?? "0");
				bag.InternalSecondCharacterPosition = int.Parse(values["Position2"] ?? "0");
				bag.InternalNumberOfAdmittedRetry = int.Parse(values["Retry"] ?? "0");
				// Step 1 ends here: the bag is moved to step 2, and no session state changes, so
				// LoggedIn stays false.
				bag.InternalLoginStep = 2;
				return;
			}
			ids = values["Ids"];
			gls = values["Gls"];
			internetCode = values["InternetCode"];
			informativaTrading = values["InformativaTrading"];
			supportedMarkets = new List<MarketDefinition>();
			// Market may repeat; each value is "code|description". "M1|Main" gives
			// MarketDefinition("M1","Main"), and "M2" without '|' gives ("M2","M2").
			string[] markets = values.GetValues("Market");
			if (markets != null)
				foreach (string market in markets) {
					string[] parts = market.Split('|');
					supportedMarkets.Add(new MarketDefinition(parts[0], parts.Length > 1 ? parts[1] : parts[0]));
				}
			userState = new XmlDocument();
			// The second response must hold the user-state XML; LoadXml throws if it is missing or
			// not well formed.
			userState.LoadXml(responses[1].Data.ToString());
			userStateInfo = new UserStateManager();
			userStateInfo.Init();
			orderManager = new OrderManager();
			balanceManager = new BalanceManager();
			// The extra info is created empty; callers call LoadValue on it to fill the lists.
			orderExtraInfo = new OrderExtraInfo();
			// If PushPort is missing or not a number, int.Parse throws here, after the managers
			// have been replaced but before loggedIn is set.
			OpenPush(int.Parse(values["PushPort"]));
			// Resetting the step to 1 lets the same bag start a new login.
			bag.InternalLoginStep = 1;
			loggedIn = true;
		}

		/// <summary>
		/// Resolves the host of RelativePath and keeps the last IPv4 address listed; with none,
		/// host stays null and the IPEndPoint constructor throws. The handler is attached before
		/// Connect so no event arrives unhandled, and the bag is wired to the link's
		/// ChangeSubscribe after Connect.
		/// </summary>
		private static void OpenPush(int port) {
			IPAddress host = null;
			foreach (IPAddress address in Dns.GetHostAddresses(new Uri(RelativePath).Host))
				if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) host = address;
			pushLink = new PushLink(new IPEndPoint(host, port));
			pushLink.PushEventIncoming += PushEventIncoming;
			pushLink.Connect();
			pushBag = new PushSubscribeBag();
			pushBag.SubscribeChanged += pushLink.ChangeSubscribe;
			// Timer callbacks run on thread-pool threads, independent of the caller's thread.
			heartbeat = new Timer(pushLink.SendHeartbeat, null, HEARTBEAT_INTERVAL, HEARTBEAT_INTERVAL);
		}

		/// <summary>
		/// Does nothing unless logged in. The flag is cleared first, and the heartbeat and push
		/// link stop before the logout post; a WebException from that post is ignored, while a
		/// server error from Post still propagates.
		/// </summary>
		public static void Logout() {
			if (!loggedIn) return;
			loggedIn = false;
			if (heartbeat != null) heartbeat.Dispose();
			if (pushLink != null) pushLink.Close();
			try {
				Post(XRemotingPages.Logout, new NameValueCollection());
			} catch (WebException) { }
		}

		public static AutoDispatchQueue CreateAutoDispatchQueue(AutoDispatchQueue.MessageDequeuedDelegate messageDequeued) {
			return new AutoDispatchQueue(messageDequeued);
		}

		/// <summary>
		/// Asks the snapshot of the instruments; Snapshot modes queue it, Refresh modes join the push feed.
		/// </summary>
		public static Subscription SubscribeInfo(SubscriptionType type, SubscribeUpdateModes mode, MessageQueue queue, List<InstrumentKey> instruments) {
			// The snapshot is fetched before the push subscription because PushEventIncoming only
			// forwards events whose push code matches a snapshot row. Snapshot only queues,
			// Refresh only joins the push feed, and SnapshotAndRefresh does both. A type with no
			// request mapping throws before anything is queued or subscribed.
			Subscription subscription = new Subscription(type, mode, instruments, queue, null);
			RequestSnapshot(subscription, InstrumentsForm(instruments));
			if (mode != SubscribeUpdateModes.Refresh)
				QueueSnapshot(subscription);
			if (mode != SubscribeUpdateModes.Snapshot)
				SubscribePush(subscription);
			return subscription;
		}

		/// <summary>
		/// Searches the instruments of a market and queues the rows found as a snapshot.
		/// </summary>
		public static Subscription StockSearch(string market, string text, SearchTypeEnum searchType, SearchModeEnum searchMode, AfterHourEnum afterHour, MessageQueue queue) {
			SearchFilter filter = new SearchFilter();
			filter.Market = market;
			filter.Text2Search = text;
			filter.SearchType = searchType;
			filter.SearchMode = searchMode;
			filter.AfterHour = afterHour;
			// A search is snapshot-only and never joins the push bag.
			Subscription subscription = new Subscription(SubscriptionType.Search, SubscribeUpdateModes.Snapshot, queue, filter);
			NameValueCollection form = new NameValueCollection();
			form.Add(FORM_MARKET_CODE, market);
			form.Add("Text", text);
			form.Add("SearchType", searchType.ToString());
			form.Add("SearchMode", searchMode.ToString());
			form.Add("AfterHour", afterHour.ToString());
			RequestSnapshot(subscription, form);
			QueueSnapshot(subscription);
			return subscription;
		}

		/// <summary>
		/// Loads the series of the instrument for the date range; a refresh mode keeps it updated by the push feed.
		/// </summary>
		public static Serie GetSerie(InstrumentKey instrument, AdditionalSubscriptionParameters parameters, SubscribeUpdateModes mode) {
			// The minute frame is passed only for Minutes series; every other series type gets a
			// frame of 1.
			Serie serie = new Serie(parameters.SerieType, parameters.SeriesInterpoled, instrument,
				parameters.SerieType == SeriesType.Minutes ? parameters.MinutesFrame : 1,
				parameters.SeriesStartDailyRangeTime, parameters.SeriesEndDailyRangeTime);
			serie.Subscribe = new Subscription(SubscriptionType.Series, mode, new InstrumentKey[] { instrument }, serie.PushMessagesQueue, parameters);
			NameValueCollection form = InstrumentsForm(serie.Subscribe.Instruments);
			form.Add("SerieType", parameters.SerieType.ToString());
			form.Add("MinutesFrame", parameters.MinutesFrame.ToString());
			form.Add("Interpoled", parameters.SeriesInterpoled ? "1" : "0");
			form.Add("StartDate", parameters.SeriesStartDate.ToString("yyyyMMdd"));
			form.Add("EndDate", parameters.SeriesEndDate.ToString("yyyyMMdd"));
			form.Add("StartTime", parameters.SeriesStartDailyRangeTime.ToString());
			form.Add("EndTime", parameters.SeriesEndDailyRangeTime.ToString());
			RequestSnapshot(serie.Subscribe, form);
			// The series is filled straight from the snapshot rows instead of from queued
			// messages; only pushed updates go through its queue.
			serie.Init(serie.Subscribe.Snapshot);
			if (mode != SubscribeUpdateModes.Snapshot) {
				SubscribePush(serie.Subscribe);
				// Dequeuing starts only after the push subscription exists, and never for a
				// snapshot-only series.
				serie.StartDequeue();
			}
			return serie;
		}

		/// <summary>
		/// Each instrument adds one StockCode and one MarketCode; the server has to pair them by
		/// position, since BuildRequest groups the values by key.
		/// </summary>
		private static NameValueCollection InstrumentsForm(List<InstrumentKey> instruments) {
			NameValueCollection form = new NameValueCollection();
			foreach (InstrumentKey instrument in instruments) {
				form.Add(FORM_STOCK_CODE, instrument.StockCode);
				form.Add(FORM_MARKET_CODE, instrument.MarketCode);
			}
			return form;
		}

		private static void RequestSnapshot(Subscription subscription, NameValueCollection form) {
			form.Add(FORM_REQUEST_TYPE, GetRequestType(subscription.Type).ToString());
			// The snapshot is the first response's data; Post has already thrown if any response
			// was an error.
			subscription.Snapshot = (SnapshotResponse)Post(XRemotingPages.Request, form)[0].Data;
		}

		private static void QueueSnapshot(Subscription subscription) {
			// The start and end markers frame the rows, so a consumer can tell when the initial
			// snapshot is complete; an empty snapshot queues only the two markers.
			subscription.Queue.Enqueue(new Message(MessageTypes.SnapshotStart));
			foreach (Row row in subscription.Snapshot.Rows)
				subscription.Queue.Enqueue(CreateMessage(subscription, row, MessageTypes.SnapshotUpdate, null));
			subscription.Queue.Enqueue(new Message(MessageTypes.SnapshotEnd));
		}

		/// <summary>
		/// Any type without a case here, such as VirtualMessage or VirtualOrderStatus, makes
		/// ArgumentOutOfRangeException, so subscribing to it fails.
		/// </summary>
		private static RequestType GetRequestType(SubscriptionType type) {
			switch (type) {
				case SubscriptionType.Anagraphy: return RequestType.REMOTING_ANAGRAPHY;
				case SubscriptionType.Price: return RequestType.REMOTING_PRICE;
				case SubscriptionType.Book: return RequestType.REMOTING_BOOK;
				case SubscriptionType.ExtendedBook: return RequestType.REMOTING_EXTENDED_BOOK;
				case SubscriptionType.Closure: return RequestType.REMOTING_CLOSURE;
				case SubscriptionType.Search: return RequestType.REMOTING_SEARCH;
				case SubscriptionType.TradeExecutions: return RequestType.REMOTING_TRADE_EXECUTIONS;
				case SubscriptionType.Series: return RequestType.REMOTING_SERIES;
				case SubscriptionType.OrderStatus: return RequestType.REMOTING_ORDER_STATUS;
				case SubscriptionType.Portfolio: return RequestType.REMOTING_PORTFOLIO;
				case SubscriptionType.ProfitLoss: return RequestType.REMOTING_PROFIT_LOSS;
				case SubscriptionType.Message: return RequestType.REMOTING_MESSAGES_EXTENDED;
				default: throw new ArgumentOutOfRangeException("type");
			}
		}

		/// <summary>
		/// A message with the row's fields, or with the key fields and the pushed values of the event's tags.
		/// </summary>
		private static Message CreateMessage(Subscription subscription, Row row, MessageTypes type, Hashtable pushed) {
			List<Field> fields = new List<Field>();
			// Walks the subscription's field structure, working on copies; a name already taken is
			// skipped, so the first occurrence wins. Key fields come from the row itself. Others
			// come from the pushed table when one is given, otherwise from the row's column of the
			// same name. Fields without a value are left out, so a RefreshUpdate carries the key
			// fields plus only the tags present in the event.
			foreach (Field structure in subscription.FieldsStructure) {
				Field field = subscription.GetFieldCopyByStructure(structure.Name);
				if (field == null || fields.Exists(delegate(Field f) { return f.Name == field.Name; })) continue;
				string value = null;
				switch (field.Name) {
					case "StockCode": value = row.StockCode; break;
					case "MarketCode": value = row.MarketCode; break;
					case "PushCode": value = row.PushCode; break;
					case "InfoProfile": value = ((int)row.RowFlags.Profile).ToString(); break;
					case "IsPushEnabled": value = row.RowFlags.IsPushEnabled ? "1" : "0"; break;
					case "BookLevels": value = row.RowFlags.BookLevels.ToString(); break;
					default:
						if (pushed != null) {
							// The tag is upper-cased before lookup: a field with tag "last"
							// matches the pushed key "LAST".
							if (field.FieldPushInfo.Tag != null && pushed.ContainsKey(field.FieldPushInfo.Tag.ToUpper()))
								value = pushed[field.FieldPushInfo.Tag.ToUpper()].ToString();
						} else if (row.Parent.ContainsColumn(field.Name)) {
							int index = row.Parent.GetOrdinal(field.Name);
							// A multiple column is flattened by joining its values with '~', so
							// "1", "2", "3" become "1~2~3".
							value = row.Parent.Columns[index].IsMultiple ? String.Join("~", row.GetStringArray(index)) : row.GetString(index);
						}
						break;
				}
				if (value == null) continue;
				field.SetContent(value);
				fields.Add(field);
			}
			return new Message(type, fields);
		}

		/// <summary>
		/// Each subscription that the bag matches to the event gets a RefreshUpdate for the
		/// snapshot row with the event's push code; events for codes outside the snapshot, and
		/// queues already disposed, are skipped.
		/// </summary>
		private static void PushEventIncoming(PushMessage pushMessage) {
			Hashtable content = pushMessage.GetContent();
			foreach (Subscription subscription in pushBag.GetSubscriptionByPushMessage(pushMessage, content)) {
				Row row = subscription.Snapshot.Rows.GetByPushCode(content[PushMessage.KEY_FIELD_VALUE_COLLECTION].ToString());
				if (row != null && !subscription.Queue.IsDisposed)
					subscription.Queue.Enqueue(CreateMessage(subscription, row, MessageTypes.RefreshUpdate, content));
			}
		}

		/// <summary>
		/// Takes the subscription out of the push feed; a snapshot-only subscription, or null, is not in it.
		/// </summary>
		public static void UnsubscribeInfo(Subscription subscription) {
			// Null, a snapshot-only subscription, or a call made before the push bag exists does
			// nothing.
			if (subscription != null && pushBag != null && pushBag.List.ContainsKey(subscription))
				pushBag.Remove(subscription);
		}

		/// <summary>
		/// Needs a completed login, since the push bag is created only in OpenPush.
		/// </summary>
		public static void SubscribePush(Subscription subscription) {
			pushBag.Add(subscription);
		}
	}
}
