/*
 * Tracks which subscriptions need which push services and raises SubscribeChanged when the set of
 * watched keys changes. Services whose numeric value is below 32 are indexed by each row's push
 * code, in a per-service table mapping code to a set of subscriptions. The other services keep one
 * flat subscription set each. Add and Remove walk the services reported by the snapshot's columns,
 * update these tables under a lock on the bag, and fire events while still holding it.
 * GetSubscriptionByPushMessage reads the same tables to find the receivers of an incoming message.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using XRemoting.Push;
using XRemoting.Flow;
using XRemoting.Snapshot;

namespace XRemoting
{
	public class PushSubscribeBag 
	{
		/// <summary>
		/// Every subscription currently in the bag. A dictionary mapping each subscription to
		/// itself serves as a set, so membership follows Subscription's equality.
		/// </summary>
		private readonly Dictionary<Subscription, Subscription> list;
		/// <summary>
		/// For a code-indexed service, maps each push code to the subscriptions that have a
		/// real-time, push-enabled row carrying that code; a code stays present only while its set
		/// is non-empty.
		/// </summary>
		private readonly Dictionary<string, Dictionary<Subscription, Subscription>> tablePrice;
        private readonly Dictionary<string, Dictionary<Subscription, Subscription>> tableBook;
        private readonly Dictionary<string, Dictionary<Subscription, Subscription>> tableBookExtended;
        private readonly Dictionary<string, Dictionary<Subscription, Subscription>> tableEvents;
        private readonly Dictionary<string, Dictionary<Subscription, Subscription>> tableAllprices;
        /// <summary>
        /// For services at or above 32, the set of subscriptions currently needing that service,
        /// with no split by code.
        /// </summary>
        private readonly Dictionary<Subscription, Subscription> tableOrderStatus;
        private readonly Dictionary<Subscription, Subscription> tableVirtualOrderStatus;
        private readonly Dictionary<Subscription, Subscription> tablePortfolio;
        private readonly Dictionary<Subscription, Subscription> tableMessages;
        private readonly Dictionary<Subscription, Subscription> tableVirtualMessages;
        private readonly Dictionary<Subscription, Subscription> tableNews;

        /// <summary>
        /// Raised with the service and a filter string. For code-indexed services the filter is
        /// every watched code joined by '#'; for the others it is "ACTIVATE" or "STOP". Handlers
        /// run while the bag's lock is held.
        /// </summary>
        public event SubscribeChangeHandler SubscribeChanged;
		public delegate void SubscribeChangeHandler(SupportedClientServices service, string filter);
		
		internal PushSubscribeBag()
		{
			this.list = new Dictionary<Subscription, Subscription>();

			
            this.tablePrice = new Dictionary<string, Dictionary<Subscription, Subscription>>();
            this.tableBook = new Dictionary<string, Dictionary<Subscription, Subscription>>();
            this.tableBookExtended = new Dictionary<string, Dictionary<Subscription, Subscription>>();
            this.tableEvents= new Dictionary<string, Dictionary<Subscription, Subscription>>();
            this.tableAllprices= new Dictionary<string, Dictionary<Subscription, Subscription>>();
            this.tableOrderStatus= new Dictionary<Subscription, Subscription>();
            this.tableVirtualOrderStatus= new Dictionary<Subscription, Subscription>();
            this.tablePortfolio= new Dictionary<Subscription, Subscription>();
            this.tableMessages= new Dictionary<Subscription, Subscription>();
            this.tableVirtualMessages= new Dictionary<Subscription, Subscription>();
            this.tableNews = new Dictionary<Subscription, Subscription>();
		}

        /// <summary>
        /// Maps a code-indexed service to its table and throws for any other service, so callers
        /// must test IsServiceInfo first.
        /// </summary>
        private Dictionary<string, Dictionary<Subscription, Subscription>> GetInfoTableByService(SupportedClientServices service)
        {
            switch (service)
            {
                case SupportedClientServices.PriceInfo:
                    return tablePrice;
                case SupportedClientServices.Book:
                    return tableBook;
                case SupportedClientServices.AllPrice:
                    return tableAllprices;
                case SupportedClientServices.Events:
                    return tableEvents;
                case SupportedClientServices.BookExtended:
                    return tableBookExtended;
                default:
                    throw new ArgumentOutOfRangeException("service");
            }
        }

        /// <summary>
        /// Counterpart for services at or above 32; code-indexed services throw here.
        /// </summary>
        private Dictionary<Subscription, Subscription> GetInfoDispTableByService(SupportedClientServices service)
        {
            switch (service)
            {
                case SupportedClientServices.Orders:
                    return tableOrderStatus;
                case SupportedClientServices.VirtualOrders:
                    return tableVirtualOrderStatus;
                case SupportedClientServices.Portfolio:
                    return tablePortfolio;
                case SupportedClientServices.Messages:
                    return tableMessages;
                case SupportedClientServices.VirtualMessages:
                    return tableVirtualMessages;
                case SupportedClientServices.News:
                    return tableNews;
                default:
                    throw new ArgumentOutOfRangeException("service");
            }
        }

        /// <summary>
        /// Single split point deciding which family of tables a service uses.
        /// GetSubscriptionByPushMessage repeats the same 32 threshold on the raw ID, so both places
        /// must change together.
        /// </summary>
        private static bool IsServiceInfo(SupportedClientServices serviceType)
        {
            return (int)serviceType < 32;
        }

		internal void Add(Subscription subscription)
		{
			// A subscription can be added only once; to re-add it, Remove must be called first.
			if (List.ContainsKey(subscription))
				throw new ApplicationException("Subscription already exist. Remove and add subscription");

            if (subscription.Snapshot == null)
                throw new ApplicationException("Snapshot of subscription is null");

            List<SupportedClientServices> notifyIds = new List<SupportedClientServices>();
            // Computed outside the lock. Remove recomputes the services and rereads the rows from
            // the snapshot, so the snapshot should look the same at both calls for the same
            // entries to be removed.
            List<SupportedClientServices> servicesToNotify = subscription.Snapshot.Columns.GetPushServices(subscription.Type);

			lock(this)
			{
                List.Add(subscription, subscription);

                foreach (SupportedClientServices service in servicesToNotify)
                {
                    if (IsServiceInfo(service))
                    {
                        bool notifyService = false;
                        foreach (Row row in subscription.Snapshot.Rows)
                        {
                            // Only real-time, push-enabled rows are indexed; other rows get no
                            // pushes through this bag.
                            if (row.RowFlags.IsPushEnabled && row.RowFlags.Profile == InfoProfileLevel.RealTime)
                            {
                                Dictionary<string, Dictionary<Subscription, Subscription>> table = GetInfoTableByService(service);
                                // A brand-new code changes this service's filter, so a
                                // notification is queued; joining an existing code does not.
                                // Example: with A and B already watched, a subscription with rows
                                // B and C adds C, and the event later sends all three codes in the
                                // table's key order.
                                if (!table.ContainsKey(row.PushCode))
                                {
                                    table.Add(row.PushCode, new Dictionary<Subscription, Subscription>());
                                    notifyService = true;
                                }
                                table[row.PushCode].Add(subscription, subscription);
                            }
                        }
                        // At most one event per service per Add, however many new codes appeared.
                        if (notifyService)
                            notifyIds.Add(service);
                    }
                    else
                    {
                        // Each added subscription sends ACTIVATE, not only the first one for the
                        // service.
                        Dictionary<Subscription, Subscription> dispTable = GetInfoDispTableByService(service);
                        if (!dispTable.ContainsKey(subscription))
                        {
                            dispTable.Add(subscription, subscription);
                            NotifyChangeDispo(service, true);
                        }
                    }
                }

				// Code events fire only after every service is updated, so each filter reflects
				// the final state of this Add.
				foreach (SupportedClientServices changedId in notifyIds)
					NotifyChange(changedId);
			}
		}


        internal void Remove(Subscription subscription)
		{
			// Mirrors Add: the subscription must already be in the bag.
			if (!List.ContainsKey(subscription))
				throw new ApplicationException("Subscription does not exist in push bag. Only snapshot subscription should not be romved");

            if (subscription.Snapshot == null)
                throw new ApplicationException("Snapshot of subscription is null");

            List<SupportedClientServices> notifyIds = new List<SupportedClientServices>();
            List<SupportedClientServices> servicesToNotify = subscription.Snapshot.Columns.GetPushServices(subscription.Type);

			lock(this)
			{
				List.Remove(subscription);
                foreach (SupportedClientServices service in servicesToNotify)
				{
					bool notifyService = false;
                    if (IsServiceInfo(service))
                    {
                        foreach (Row row in subscription.Snapshot.Rows)
                        {
                            if (row.RowFlags.IsPushEnabled && row.RowFlags.Profile == InfoProfileLevel.RealTime)
                            {
                                Dictionary<string, Dictionary<Subscription, Subscription>> table = GetInfoTableByService(service);
                                if (table.ContainsKey(row.PushCode))
                                {
                                    Dictionary<Subscription, Subscription> dispTable = table[row.PushCode];
                                    if (dispTable.ContainsKey(subscription)) dispTable.Remove(subscription);  
                                    // When the last subscriber of a code leaves, the code is
                                    // dropped and the filter is re-sent without it; while other
                                    // subscribers remain, the code stays and nothing is sent.
                                    if (dispTable.Count == 0)
                                    {
                                        table.Remove(row.PushCode);
                                        notifyService = true;
                                    }
                                }
                            }
                        }
                    }
				    else
				    {
				        Dictionary<Subscription, Subscription> dispTable = GetInfoDispTableByService(service);
                        if (dispTable.ContainsKey(subscription))
                        {
                            dispTable.Remove(subscription); 
                            // STOP is sent for each removed subscription, even when others still
                            // use the service.
                            NotifyChangeDispo(service, false);
                        }
                    }
					if (notifyService)
						notifyIds.Add(service);
				}

				foreach (SupportedClientServices changedId in notifyIds)
					NotifyChange(changedId);
			}
		}

        private void NotifyChange(SupportedClientServices changed)
        {
            Dictionary<string, Dictionary<Subscription, Subscription>> table = GetInfoTableByService(changed);
            // Copies the current keys so the filter lists every code still watched; an empty table
            // gives an empty filter, for example after the last code goes.
            string[] keys = new string[table.Count];
            table.Keys.CopyTo(keys, 0);
            SubscribeChanged.Invoke(changed, String.Join("#", keys));
        }

        private void NotifyChangeDispo(SupportedClientServices changed, bool activate)
        {
            SubscribeChanged.Invoke(changed, (activate) ? "ACTIVATE" : "STOP");
        }

		internal Dictionary<Subscription, Subscription> List
		{
			get {return this.list;}
		}

        public Dictionary<string, Dictionary<Subscription, Subscription>> TableAllprices
        {
            get { return this.tableAllprices; }
        }

        internal List<Subscription> GetSubscriptionByPushMessage(PushMessage pushMessage, Hashtable content)
        {
            // Takes the same lock as Add and Remove and returns a new list, so callers can iterate
            // the result after the lock is released without seeing later changes.
            lock (this)
            {
                List<Subscription> list = new List<Subscription>();

                SupportedClientServices serviceType = (SupportedClientServices)pushMessage.ServiceID;

                // For IDs at or above 32 the message goes to every subscriber of that service,
                // whatever its content.
                if (pushMessage.ServiceID >= 32)
                {
                    Dictionary<Subscription, Subscription> subscriptionList = GetInfoDispTableByService(serviceType);
                    foreach (Subscription sub in subscriptionList.Values)
                    {
                        list.Add(sub);
                    }
                }
                else
                {
                    Dictionary<string, Dictionary<Subscription, Subscription>> subscriptionList = GetInfoTableByService(serviceType);
                    // Code-indexed messages must carry their push code under the "[KEY]" entry; a
                    // code with no subscribers yields an empty list.
                    string PushCode = content["[KEY]"].ToString();
                    if (subscriptionList.ContainsKey(PushCode))
                    {
                        foreach (Subscription sub in subscriptionList[PushCode].Values)
                        {
                            list.Add(sub);
                        }
                    }
                }  

                return list;
            }

        }
 
    }
}
