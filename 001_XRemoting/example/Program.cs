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
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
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
                bag.BirthDay = DateTime.ParseExact(args[1], "yyyyMMdd", null);
                bag.Pin = args[2];
                Session.Login(bag);
                if (bag.LoginMode == LoginMode.LoginWithPassword)
                {
                    bag.FirstCharacterOfPassword = args[3][bag.FirstCharacterPosition - 1];
                    bag.SecondCharacterOfPassword = args[3][bag.SecondCharacterPosition - 1];
                }
                else
                    bag.TokenPassword = args[3];
                Session.Login(bag);
                Console.WriteLine("Logged in ({0}): {1}", bag.LoginMode, Session.InformativaTrading);
                Run(args[4], args);
                Session.Logout();
                return 0;
            }
            catch (XRemotingServerException ex)
            {
                Console.WriteLine("Server error: " + ex.Message);
                return 1;
            }
        }

        private static void Run(string command, string[] args)
        {
            switch (command)
            {
                case "price":
                    List<InstrumentKey> instruments = new List<InstrumentKey>();
                    for (int i = 6; i < args.Length; i++)
                        instruments.Add(new InstrumentKey(args[i].Split(':')[1], args[i].Split(':')[0]));
                    Subscription subscription = Session.SubscribeInfo(SubscriptionType.Price, SubscribeUpdateModes.SnapshotAndRefresh,
                        Session.CreateAutoDispatchQueue(Print), instruments);
                    Thread.Sleep(int.Parse(args[5]) * 1000);
                    Session.UnsubscribeInfo(subscription);
                    subscription.Queue.Dispose();
                    break;
                case "search":
                    ManualResetEvent end = new ManualResetEvent(false);
                    Subscription search = Session.StockSearch(args[5], args[6],
                        args.Length > 7 ? (SearchTypeEnum)Enum.Parse(typeof(SearchTypeEnum), args[7]) : SearchTypeEnum.Description,
                        args.Length > 8 ? (SearchModeEnum)Enum.Parse(typeof(SearchModeEnum), args[8]) : SearchModeEnum.StartWith,
                        AfterHourEnum.AllSession, Session.CreateAutoDispatchQueue(delegate(Message message)
                        {
                            if (message.MessageType == MessageTypes.SnapshotUpdate)
                                Console.WriteLine("{0} {1} {2} {3}", message.Fields["MarketCode"].Content, message.Fields["StockCode"].Content,
                                    message.Fields["PushCode"].Content, message.Fields["DESCRIPTION"].Content);
                            if (message.MessageType == MessageTypes.SnapshotEnd) end.Set();
                        }));
                    end.WaitOne(10000);
                    search.Queue.Dispose();
                    break;
                case "series":
                    AdditionalSubscriptionParameters parameters = new AdditionalSubscriptionParameters();
                    parameters.SerieType = (SeriesType)Enum.Parse(typeof(SeriesType), args[6]);
                    parameters.SeriesStartDate = DateTime.Today.AddDays(-int.Parse(args[7]));
                    parameters.SeriesEndDate = DateTime.Today;
                    parameters.MinutesFrame = args.Length > 8 ? int.Parse(args[8]) : 0;
                    parameters.SeriesInterpoled = parameters.SerieType == SeriesType.Minutes;
                    using (Serie serie = Session.GetSerie(new InstrumentKey(args[5].Split(':')[1], args[5].Split(':')[0]), parameters, SubscribeUpdateModes.Snapshot))
                        foreach (Frame frame in serie)
                            Console.WriteLine(frame);
                    break;
                default:
                    Console.WriteLine("Unknown command: " + command);
                    break;
            }
        }

        private static void Print(Message message)
        {
            Console.WriteLine("{0} {1}", message.MessageType, message);
        }
    }
}
