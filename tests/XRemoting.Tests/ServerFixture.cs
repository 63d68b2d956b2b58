using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using XRemoting.Data;
using XRemoting.Flow;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XRemoting.Tests
{
    /// <summary>
    /// The stand-in server, started once for the tests on the port of the tests' App.config.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly XRemotingServer.Server Server;

        public ServerFixture()
        {
            // The stand-in server shares the thread pool with the add-ins' threads in this process.
            ThreadPool.SetMinThreads(32, 32);
            Server = new XRemotingServer.Server(18180, AppDomain.CurrentDomain.BaseDirectory);
            Server.Start();
        }

        public void Dispose()
        {
            Session.Logout();
            Server.Stop();
        }

        /// <summary>
        /// Moves the prices every second until the change is seen: a new subscription reaches the push
        /// side of the server a moment after the call that makes it returns.
        /// </summary>
        public bool MoveUntil(Func<bool> seen)
        {
            for (int move = 0; move < 20; move++)
            {
                Server.MovePrices();
                for (int wait = 0; wait < 10; wait++, Thread.Sleep(100))
                    if (seen()) return true;
            }
            return false;
        }

        public static LoginBag Login(string code, string birthDate, string pin, string secret, OrderExecutionMode mode = OrderExecutionMode.RealMode)
        {
            Session.Logout();
            Session.Init(mode);
            LoginBag bag = new LoginBag { UserName = code, BirthDay = DateTime.ParseExact(birthDate, "yyyyMMdd", null), Pin = pin };
            Session.Login(bag);
            if (bag.LoginMode == LoginMode.LoginWithPassword)
            {
                bag.FirstCharacterOfPassword = secret[bag.FirstCharacterPosition - 1];
                bag.SecondCharacterOfPassword = secret[bag.SecondCharacterPosition - 1];
            }
            else
                bag.TokenPassword = secret;
            Session.Login(bag);
            return bag;
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Collects the messages a queue dispatches, and waits for them.
    /// </summary>
    public class Collector
    {
        public readonly List<Message> Messages = new List<Message>();

        public void Add(Message message)
        {
            lock (Messages) { Messages.Add(message); Monitor.PulseAll(Messages); }
        }

        public Message WaitFor(Predicate<Message> match)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            lock (Messages)
                while (true)
                {
                    Message found = Messages.Find(match);
                    if (found != null || DateTime.Now > end) return found;
                    Monitor.Wait(Messages, 200);
                }
        }
    }
}
