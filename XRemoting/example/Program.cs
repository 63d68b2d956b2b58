/*
 * Runs one command-line session: Main initialises Session in real mode, logs in with two
 * Session.Login calls on one LoginBag, hands the command word and the whole argument array to Run,
 * and logs out in a finally block however the try ends. Run dispatches on the command word; each
 * branch reads its own arguments from index 5 on and works through Session's static managers. The
 * three Print overloads write key/value lists, order results and streamed messages to the console.
 * Main returns 2 for too few arguments, 1 for a server error and 0 otherwise, an unknown command
 * included.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using XRemoting;
using XRemoting.Data;
using XRemoting.Flow;
using XRemoting.Series;
using XRemoting.Snapshot.IO;

namespace XRemotingExample
{
    /// <summary>
    /// Logs in to the server with the credentials on the command line and runs one command:
    ///   XRemotingExample CODE BIRTHDATE(yyyyMMdd) PIN PASSWORD|TOKEN price SECONDS MARKET:STOCK [MARKET:STOCK ...]
    ///   XRemotingExample CODE BIRTHDATE PIN PASSWORD|TOKEN search MARKET TEXT [Description|Symbol|ISIN] [StartWith|Contain|Equal]
    ///   XRemotingExample CODE BIRTHDATE PIN PASSWORD|TOKEN series MARKET:STOCK Daily|Weekly|Monthly|Minutes DAYS [MINUTES]
    ///   XRemotingExample CODE BIRTHDATE PIN PASSWORD|TOKEN accounts
    ///   XRemotingExample CODE BIRTHDATE PIN PASSWORD|TOKEN insert MARKET:STOCK Buy|Sell QUANTITY PRICE
    ///   XRemotingExample CODE BIRTHDATE PIN PASSWORD|TOKEN modify ORDERCODE QUANTITY PRICE
    ///   XRemotingExample CODE BIRTHDATE PIN PASSWORD|TOKEN delete ORDERCODE
    ///   XRemotingExample CODE BIRTHDATE PIN PASSWORD|TOKEN balance CASHACCOUNT
    ///   XRemotingExample CODE BIRTHDATE PIN PASSWORD|TOKEN extra
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With fewer than five arguments only the price usage line is printed and 2 returned;
            // this return comes before the try, so neither Session.Init nor Logout runs.
            if (args.Length < 5)
            {
                Console.WriteLine("XRemotingExample CODE BIRTHDATE(yyyyMMdd) PIN PASSWORD|TOKEN price SECONDS MARKET:STOCK [MARKET:STOCK ...]");
                return 2;
            }
            try
            {
                Session.Init(OrderExecutionMode.RealMode);
                LoginBag bag = new LoginBag();
                bag.UserName = args[0];
                // A null provider parses with the current culture and takes eight digits, year
                // first; a FormatException is not caught by the catch below, so it leaves Main
                // after Logout has run.
                bag.BirthDay = DateTime.ParseExact(args[1], "yyyyMMdd", null);
                bag.Pin = args[2];
                // After this first call the code reads LoginMode and, in password mode, the two
                // character positions from the same bag.
                Session.Login(bag);
                if (bag.LoginMode == LoginMode.LoginWithPassword)
                {
                    // The positions count from 1, so position 3 of the password "abcdef" reads
                    // args[3][2], 'c'; a position past the end throws IndexOutOfRangeException,
                    // which is not caught here.
                    bag.FirstCharacterOfPassword = args[3][bag.FirstCharacterPosition - 1];
                    bag.SecondCharacterOfPassword = args[3][bag.SecondCharacterPosition - 1];
                }
                else
                    bag.TokenPassword = args[3];
                Session.Login(bag);
                Console.WriteLine("Logged in ({0}): {1}", bag.LoginMode, Session.InformativaTrading);
                // Run gets the whole array, so every command reads its own arguments from index 5.
                Run(args[4], args);
                return 0;
            }
            catch (XRemotingServerException ex)
            {
                Console.WriteLine("Server error: " + ex.Message);
                return 1;
            }
            finally
            {
                // Runs on every exit from the try, also when Init or a Login threw.
                Session.Logout();
            }
        }

        private static void Run(string command, string[] args)
        {
            switch (command)
            {
                case "price":
                    List<InstrumentKey> instruments = new List<InstrumentKey>();
                    // Instruments start at index 6, after SECONDS at 5. Each MARKET:STOCK is split
                    // on ':' and passed stock part first: "XX:ABC" gives new InstrumentKey("ABC",
                    // "XX"); an argument without ':' throws IndexOutOfRangeException.
                    for (int i = 6; i < args.Length; i++)
                        instruments.Add(new InstrumentKey(args[i].Split(':')[1], args[i].Split(':')[0]));
                    // The method group Print binds to the Print(Message) overload, so every
                    // message of the subscription is written by it.
                    Subscription subscription = Session.SubscribeInfo(SubscriptionType.Price, SubscribeUpdateModes.SnapshotAndRefresh,
                        Session.CreateAutoDispatchQueue(Print), instruments);
                    // The main thread sleeps SECONDS times 1000 ms (30 gives 30000) while messages
                    // come through the queue; then the subscription is cancelled before its queue
                    // is disposed.
                    Thread.Sleep(int.Parse(args[5]) * 1000);
                    Session.UnsubscribeInfo(subscription);
                    subscription.Queue.Dispose();
                    break;
                case "search":
                    ManualResetEvent end = new ManualResetEvent(false);
                    // args[5] is the market and args[6] the text; type and mode default to
                    // Description and StartWith, and Enum.Parse is case-sensitive, so "symbol"
                    // throws ArgumentException.
                    Subscription search = Session.StockSearch(args[5], args[6],
                        args.Length > 7 ? (SearchTypeEnum)Enum.Parse(typeof(SearchTypeEnum), args[7]) : SearchTypeEnum.Description,
                        args.Length > 8 ? (SearchModeEnum)Enum.Parse(typeof(SearchModeEnum), args[8]) : SearchModeEnum.StartWith,
                        AfterHourEnum.AllSession, Session.CreateAutoDispatchQueue(delegate(Message message)
                        {
                            // Each SnapshotUpdate is one match; SnapshotEnd marks the last and
                            // releases the wait below.
                            if (message.MessageType == MessageTypes.SnapshotUpdate)
                                Console.WriteLine("{0} {1} {2} {3}", message.Fields["MarketCode"].Content, message.Fields["StockCode"].Content,
                                    message.Fields["PushCode"].Content, message.Fields["DESCRIPTION"].Content);
                            if (message.MessageType == MessageTypes.SnapshotEnd) end.Set();
                        }));
                    // Waits at most 10 seconds; without SnapshotEnd the command ends after the
                    // timeout with whatever was printed.
                    end.WaitOne(10000);
                    search.Queue.Dispose();
                    break;
                case "series":
                    AdditionalSubscriptionParameters parameters = new AdditionalSubscriptionParameters();
                    parameters.SerieType = (SeriesType)Enum.Parse(typeof(SeriesType), args[6]);
                    // DAYS counts back from today: 30 asks for the range from 30 days ago up to
                    // today.
                    parameters.SeriesStartDate = DateTime.Today.AddDays(-int.Parse(args[7]));
                    parameters.SeriesEndDate = DateTime.Today;
                    // MINUTES is optional and 0 when missing; only the Minutes series type is
                    // requested interpolated.
                    parameters.MinutesFrame = args.Length > 8 ? int.Parse(args[8]) : 0;
                    parameters.SeriesInterpoled = parameters.SerieType == SeriesType.Minutes;
                    // The using block disposes the serie once every frame has been printed.
                    using (Serie serie = Session.GetSerie(new InstrumentKey(args[5].Split(':')[1], args[5].Split(':')[0]), parameters, SubscribeUpdateModes.Snapshot))
                        foreach (Frame frame in serie)
                            Console.WriteLine(frame);
                    break;
                case "accounts":
                    // The one list is passed to every Get call and printed after each.
                    List<KeyValue> list = new List<KeyValue>();
                    Session.UserStateInfo.GetBondAccounts(list, false);
                    Print("Bond accounts", list);
                    Session.UserStateInfo.GetBondAccounts(list, true);
                    Print("Bond accounts enabled to send orders", list);
                    // Dossiers and MiFID services are read per bond account, keyed by its
                    // IdBondAccount.
                    foreach (BondAccount bondAccount in Session.UserStateInfo.BondAccounts)
                    {
                        Session.UserStateInfo.GetDossiers(bondAccount.IdBondAccount, list);
                        Print("Dossiers of " + bondAccount.IdBondAccount, list);
                        Session.UserStateInfo.GetMifidServices(bondAccount.IdBondAccount, list);
                        Print("MiFID services of " + bondAccount.IdBondAccount, list);
                    }
                    Session.UserStateInfo.GetAllCashAccounts(list);
                    Print("Cash accounts", list);
                    Session.UserStateInfo.GetDetivateAccounts(list);
                    Print("Derivative accounts", list);
                    break;
                case "insert":
                    // The order always uses the first bond account with its first dossier and
                    // first MiFID service; an empty collection throws.
                    BondAccount account = Session.UserStateInfo.BondAccounts[0];
                    Order order = new Order(new InstrumentKey(args[5].Split(':')[1], args[5].Split(':')[0]), account, account.Dossiers[0], account.Mifids[0]);
                    order.Sign = (OrderSignType)Enum.Parse(typeof(OrderSignType), args[6]);
                    // InvariantCulture makes "1.5" mean one and a half on any locale.
                    order.Quantity = double.Parse(args[7], System.Globalization.CultureInfo.InvariantCulture);
                    order.Price = double.Parse(args[8], System.Globalization.CultureInfo.InvariantCulture);
                    // The prepared order is printed before execution, so its messages show even
                    // when it is not ready.
                    Session.OrderManager.PrepareInsertOrder(order);
                    Print(order);
                    // A Warning is accepted on the user's behalf; the order is sent only if
                    // IsOrderReadyToInsert is then true.
                    if (order.ErrorLevel == ErrorLevelType.Warning) order.AcceptWarningMessage();
                    if (order.IsOrderReadyToInsert)
                    {
                        Session.OrderManager.ExecuteInsertOrder(order);
                        Print(order);
                        Console.WriteLine("Order code: " + order.OrderCode);
                    }
                    break;
                case "modify":
                case "delete":
                    // modify and delete share this branch: the order is built from ORDERCODE
                    // alone, and the command word picks which Prepare and Execute pair runs.
                    Order existing = new Order(args[5]);
                    if (command == "modify")
                    {
                        existing.Quantity = double.Parse(args[6], System.Globalization.CultureInfo.InvariantCulture);
                        existing.Price = double.Parse(args[7], System.Globalization.CultureInfo.InvariantCulture);
                        Session.OrderManager.PrepareModifyOrder(existing);
                    }
                    else
                        Session.OrderManager.PrepareDeleteOrder(existing);
                    Print(existing);
                    if (existing.ErrorLevel == ErrorLevelType.Warning) existing.AcceptWarningMessage();
                    if (command == "modify" && existing.IsOrderReadyToModify) Session.OrderManager.ExecuteModifyOrder(existing);
                    if (command == "delete" && existing.IsOrderReadyToDelete) Session.OrderManager.ExecuteDeleteOrder(existing);
                    Print(existing);
                    break;
                case "balance":
                    // Both calls run before any BalanceManager property is read, and the printed
                    // amounts come from those properties.
                    Session.BalanceManager.GetBalance(args[5]);
                    Session.BalanceManager.GetCashAmount(args[5]);
                    Console.WriteLine("Total {0} engaged {1} available {2} buy {3} sell {4} cash {5}", Session.BalanceManager.TotalAmount,
                        Session.BalanceManager.AcctEngaged, Session.BalanceManager.AcctAvailable, Session.BalanceManager.BuyAmount,
                        Session.BalanceManager.SellAmount, Session.BalanceManager.CashAmount);
                    break;
                case "extra":
                    OrderExtraInfo extra = Session.OrderExtraInfo;
                    // LoadValue comes before any list of extra is read.
                    extra.LoadValue();
                    Console.WriteLine("Dates {0:d} - {1:d}", extra.MinDate, extra.MaxDate);
                    Print("Markets", extra.Markets);
                    Print("Instruments", extra.Instruments);
                    Print("Order status", extra.OrderStatus);
                    Print("Order type", extra.OrderType);
                    Print("Position status", extra.PostionStatus);
                    Print("Valorization modes", extra.ValorizationModes);
                    Print("Valorization currencies", extra.ValorizationCurrencies);
                    Print("After hour", extra.AfterhourModalities);
                    Print("Currency type", extra.CurrencyType);
                    Print("View type", extra.ViewType);
                    Print("Macro groups", extra.MacroGroup);
                    // Families are loaded for the first macro group only, and only when there is
                    // one.
                    if (extra.MacroGroup.Count > 0)
                    {
                        extra.LoadFamilyProduct(LoadFamilyModeEnum.Family, null, extra.MacroGroup[0].Key, null, null);
                        Print("Families of " + extra.MacroGroup[0].Key, extra.Family);
                    }
                    break;
                default:
                    // An unknown command is only reported; Main still returns 0.
                    Console.WriteLine("Unknown command: " + command);
                    break;
            }
        }

        private static void Print(string title, List<KeyValue> list)
        {
            Console.WriteLine(title + ":");
            foreach (KeyValue item in list)
                Console.WriteLine("  {0} = {1}", item.Key, item.Value);
        }

        private static void Print(Order order)
        {
            // An order without a code yet is shown as "(new)".
            Console.WriteLine("Order {0}: {1}", order.OrderCode ?? "(new)", order.ErrorLevel);
            foreach (OrderMessage message in order.Message)
                Console.WriteLine("  {0}: {1}", message.ErrorLevel, message.Message);
            foreach (string line in order.OrderSummary)
                Console.WriteLine("  " + line);
        }

        private static void Print(Message message)
        {
            Console.WriteLine("{0} {1}", message.MessageType, message);
        }
    }
}
