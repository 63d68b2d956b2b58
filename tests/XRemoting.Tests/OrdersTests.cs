/*
 * Exercises the session's user state, order manager, balance manager and order extra info against
 * the in-process server that the "Server" collection fixture shares. Each test logs in first
 * through ServerFixture.Login, which logs out and calls Session.Init again, so no test depends on
 * another's session. Orders go through Prepare, which sets ErrorLevel, the messages and the
 * summary, and only then through Execute. The booked result is checked directly on the server's
 * own order list. Keys flattens KeyValue lists so that assertions compare keys in their order.
 */
using System;
using System.Collections.Generic;
using Xunit;
using XRemoting.Data;
using XRemoting.Snapshot.IO;

namespace XRemoting.Tests
{
    /// <summary>
    /// Every class in the "Server" collection receives the one ServerFixture instance, so the
    /// server is started once for all of them.
    /// </summary>
    [Collection("Server")]
    public class OrdersTests
    {
        /// <summary>
        /// Used here only to read the orders the server has booked.
        /// </summary>
        private readonly ServerFixture fixture;

        public OrdersTests(ServerFixture fixtureParam)
        {
            fixture = fixtureParam;
        }

        /// <summary>
        /// Keeps the list order, so assertions also check the order in which each call fills the
        /// list.
        /// </summary>
        private static List<string> Keys(List<KeyValue> list)
        {
            return list.ConvertAll(k => k.Key);
        }

        [Fact]
        public void AccountListsFollowTheUserState()
        {
            ServerFixture.Login("12345", "19700101", "1111", "segreto");
            UserStateManager state = Session.UserStateInfo;
            List<KeyValue> list = new List<KeyValue>();
            // The same list is passed to every call below, and each assertion sees only that
            // call's entries, so each call replaces the list's content rather than adding to it.
            state.GetBondAccounts(list, false);
            Assert.Equal(new[] { "BA100", "BA200" }, Keys(list));
            Assert.Equal("0306XX0001234501", list[0].Value);
            // With the flag set, only BA100 of the two bond accounts remains.
            state.GetBondAccounts(list, true);
            Assert.Equal(new[] { "BA100" }, Keys(list));
            // The expected keys show one extra leading entry ahead of DO200, the only dossier of
            // BA200.
            state.GetDossiers("BA200", "", "-", list);
            Assert.Equal(new[] { "", "DO200" }, Keys(list));
            // This call is narrowed to one bond account and dossier and gives only CA100, while
            // GetAllCashAccounts gives the cash accounts of both bond accounts.
            state.GetCashAccounts("BA100", "DO100", list);
            Assert.Equal(new[] { "CA100" }, Keys(list));
            state.GetAllCashAccounts(list);
            Assert.Equal(new[] { "CA100", "CA200" }, Keys(list));
            state.GetMifidServices("BA200", list);
            Assert.Equal(new[] { "CB" }, Keys(list));
            state.GetDetivateCustomerCodes(list);
            Assert.Equal(new[] { "CD12345" }, Keys(list));
        }

        /// <summary>
        /// Needs a login whose accounts include BA100, and takes that account's first dossier and
        /// first MiFID service; every order it builds is a buy on MTA.
        /// </summary>
        private static Order NewOrder(string stock, double quantity, double price)
        {
            BondAccount account = Session.UserStateInfo.GetBondAccount("BA100");
            Order order = new Order(new InstrumentKey(stock, "MTA"), account, account.Dossiers[0], account.Mifids[0]);
            order.Sign = OrderSignType.Buy;
            order.Quantity = quantity;
            order.Price = price;
            return order;
        }

        [Fact]
        public void OrderIsInsertedModifiedAndDeleted()
        {
            ServerFixture.Login("12345", "19700101", "1111", "segreto");
            Order order = NewOrder("ENEL", 10, 6.5);
            // Prepare only checks the order and fills its level and summary; the order is booked
            // by the Execute call, which also gives it the OrderCode used to find it on the
            // server.
            Session.OrderManager.PrepareInsertOrder(order);
            Assert.Equal(ErrorLevelType.Ready, order.ErrorLevel);
            Assert.Contains("Strumento: MTA ENEL", order.OrderSummary);
            Session.OrderManager.ExecuteInsertOrder(order);
            Assert.Equal(ErrorLevelType.Executed, order.ErrorLevel);
            // booked is the server's own object, so the later modify and delete can be checked
            // through it without searching again.
            XRemotingServer.ServerOrder booked = fixture.Server.Orders.Find(o => o.Code == order.OrderCode);
            Assert.Equal(10, booked.Quantity);

            // A modify order carries only the code of the booked order and the new values.
            Order modify = new Order(order.OrderCode) { Quantity = 20, Price = 6.4 };
            Session.OrderManager.PrepareModifyOrder(modify);
            // The summary still reports the booked quantity of 10, not the requested 20, which
            // only reaches the server at Execute.
            Assert.Contains("Quantità totale: 10", modify.OrderSummary);
            Assert.Contains("Classe di rischio: Classe 5", modify.OrderSummary);
            Session.OrderManager.ExecuteModifyOrder(modify);
            Assert.Equal(ErrorLevelType.Executed, modify.ErrorLevel);
            Assert.Equal(20, booked.Quantity);

            Order delete = new Order(order.OrderCode);
            Session.OrderManager.PrepareDeleteOrder(delete);
            Session.OrderManager.ExecuteDeleteOrder(delete);
            Assert.Equal("DEL", booked.Status);

            // Preparing a delete for an order that has already been deleted marks it Error, and
            // Execute then refuses it with an ApplicationException instead of sending it.
            Order again = new Order(order.OrderCode);
            Session.OrderManager.PrepareDeleteOrder(again);
            Assert.Equal(ErrorLevelType.Error, again.ErrorLevel);
            Assert.False(again.IsOrderReadyToDelete);
            Assert.Throws<ApplicationException>(() => Session.OrderManager.ExecuteDeleteOrder(again));
        }

        [Fact]
        public void OrderChecksGiveErrorsAndWarnings()
        {
            ServerFixture.Login("12345", "19700101", "1111", "segreto");
            // An unknown instrument code gives an Error level, which blocks insertion.
            Order unknown = NewOrder("NONE", 1, 1);
            Session.OrderManager.PrepareInsertOrder(unknown);
            Assert.Equal(ErrorLevelType.Error, unknown.ErrorLevel);
            Assert.False(unknown.IsOrderReadyToInsert);

            // A countervalue of 1,000,000 × 14 = 14,000,000 gives a Warning whose first message
            // starts with "Controvalore". The order stays blocked until the warning is accepted.
            Order large = NewOrder("ENI", 1000000, 14);
            Session.OrderManager.PrepareInsertOrder(large);
            Assert.Equal(ErrorLevelType.Warning, large.ErrorLevel);
            Assert.StartsWith("Controvalore", large.Message[0].Message);
            Assert.False(large.IsOrderReadyToInsert);
            large.AcceptWarningMessage();
            Assert.True(large.IsOrderReadyToInsert);
            // Accepting a warning on an order that was never prepared, and so has no warning,
            // throws.
            Assert.Throws<ApplicationException>(() => NewOrder("ENI", 1, 1).AcceptWarningMessage());
        }

        [Fact]
        public void BalanceFollowsCashAndOpenOrders()
        {
            // This second user owns CA300 and logs in in real mode, the default of Login, which
            // SetNewAmount needs.
            ServerFixture.Login("54321", "19800202", "2222", "987654");
            Session.BalanceManager.SetNewAmount("CA300", 20000);
            BondAccount account = Session.UserStateInfo.BondAccounts[0];
            // 1000 × 3 = 3000 is held by the open order, so 20000 − 3000 = 17000 stays available
            // and is also the effective and cash amount.
            Order order = new Order(new InstrumentKey("ISP", "MTA"), account, account.Dossiers[0], account.Mifids[0]) { Sign = OrderSignType.Buy, Quantity = 1000, Price = 3 };
            Session.OrderManager.PrepareInsertOrder(order);
            Session.OrderManager.ExecuteInsertOrder(order);

            Session.BalanceManager.GetBalance("CA300");
            Assert.Equal(20000, Session.BalanceManager.TotalAmount);
            Assert.Equal(3000, Session.BalanceManager.AcctEngaged);
            Assert.Equal(17000, Session.BalanceManager.AcctAvailable);
            Assert.Equal(17000, Session.BalanceManager.EffectiveAmtCashTotal);
            Session.BalanceManager.GetCashAmount("CA300");
            Assert.Equal(17000, Session.BalanceManager.CashAmount);
            // CA100 is one of the first user's accounts: reading its balance fails on the server,
            // while setting its amount is refused on the client with an ApplicationException.
            Assert.Throws<XRemotingServerException>(() => Session.BalanceManager.GetBalance("CA100"));
            Assert.Throws<ApplicationException>(() => Session.BalanceManager.SetNewAmount("CA100", 1));
        }

        [Fact]
        public void VirtualModeRefusesSetNewAmount()
        {
            // The mode reaches Session.Init through Login, and in virtual mode SetNewAmount throws
            // before any call to the server.
            ServerFixture.Login("54321", "19800202", "2222", "987654", OrderExecutionMode.VirtualMode);
            ApplicationException ex = Assert.Throws<ApplicationException>(() => Session.BalanceManager.SetNewAmount("CA300", 1));
            Assert.Equal("Operation not allowed in virtual mode", ex.Message);
        }

        [Fact]
        public void ExtraListsAreLoaded()
        {
            ServerFixture.Login("12345", "19700101", "1111", "segreto");
            OrderExtraInfo extra = Session.OrderExtraInfo;
            // LoadValue fills the markets, instruments, max date, position status and macro
            // groups. The families are loaded only by the separate LoadFamilyProduct call.
            extra.LoadValue();
            Assert.Equal(new[] { "MTA", "MOT" }, Keys(extra.Markets));
            Assert.Contains("ENI", Keys(extra.Instruments));
            Assert.Equal(DateTime.Today, extra.MaxDate);
            Assert.Equal(new[] { "ALL", "OPEN", "CLOSED" }, Keys(extra.PostionStatus));
            Assert.Equal(new[] { "AZ", "OB" }, Keys(extra.MacroGroup));
            // Family mode for macro group "OB" with the other filters left null gives that group's
            // two families.
            extra.LoadFamilyProduct(LoadFamilyModeEnum.Family, null, "OB", null, null);
            Assert.Equal(new[] { "OBST", "OBCO" }, Keys(extra.Family));
        }
    }
}
