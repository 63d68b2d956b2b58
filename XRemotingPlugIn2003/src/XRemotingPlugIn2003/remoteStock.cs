/*
 * Keeps, per service, the instruments subscribed remotely, split into tables of at most 1000
 * instruments, each with its own subscription. remoteStock owns the three remoteServiceStock
 * objects and relays their table count changes. Add puts an instrument in the current free table
 * and queues it for a snapshot. PerformSnapshots sends up to 1000 queued instruments in one
 * snapshot request. SyncSubscription drops and recreates every table's refresh subscription and
 * returns how many instruments those subscriptions cover.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using XRemoting;
using XRemoting.Data;
using XRemoting.Flow;

namespace XRemotingPlugIn2003
{
	/// <summary>
	/// Classe che contiene le liste per le sottoscrizioni del remote plugin (cioè quelle gestite con i servizi di interrogazioni del ZenvirelTradingBridge).
	/// </summary>
	public class remoteStock
	{
		/// <summary>
		/// PRICE pairs with Price, BOOK with Book, EXTENDEDBOOK with ExtendedBook; ModifyTablesNumber
		/// relies on this pairing.
		/// </summary>
		public remoteServiceStock subscribedPrice = new remoteServiceStock(SubscriptionType.Price);		//prezzi
		public remoteServiceStock subscribedBook = new remoteServiceStock(SubscriptionType.Book);		//profondità
		public remoteServiceStock subscribedExtendedBook = new remoteServiceStock(SubscriptionType.ExtendedBook);		//profondità estesa

		public remoteStock()
		{
			subscribedPrice.TableNumberChanged += new remoteServiceStock.TableNumberChangedHandler(ModifyTableNumber);
			subscribedBook.TableNumberChanged += new remoteServiceStock.TableNumberChangedHandler(ModifyTableNumber);
			subscribedExtendedBook.TableNumberChanged += new remoteServiceStock.TableNumberChangedHandler(ModifyTableNumber);
		}

		public delegate void TablesNumberChangedHandler(List<int> number, SubscriptionType subType);
		public event TablesNumberChangedHandler TablesNumberChanged;

		public void ModifyTableNumber(List<int> num, SubscriptionType subType)
		{
			// Passes the sender's live tableCount list on unchanged, together with its
			// subscription type.
			this.TablesNumberChanged(num, subType);
		}

		public remoteServiceStock GetSubscriptionList(XRemotingPlugIn2007.XTypes.ZenvirelServices serv)
		{
			try
			{
				switch(serv)
				{
					case XRemotingPlugIn2007.XTypes.ZenvirelServices.PRICE:
						return subscribedPrice;

					case XRemotingPlugIn2007.XTypes.ZenvirelServices.BOOK:
						return subscribedBook;

					case XRemotingPlugIn2007.XTypes.ZenvirelServices.EXTENDEDBOOK:
						return subscribedExtendedBook;

					default:
						return null;
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, "Errore in GetSubscriptionStockList:" + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
		}
	}

	public class remoteServiceStock
	{
		public delegate void TableNumberChangedHandler(List<int> num, SubscriptionType st);
		public event TableNumberChangedHandler TableNumberChanged;
		
		/// <summary>
		/// subscriptionList and subscriptionShadow are parallel: entry i of each holds the same
		/// instruments in the same order, one as InstrumentKey and one as Instrument.
		/// </summary>
		public List<List<InstrumentKey>> subscriptionList = new List<List<InstrumentKey>>();
		public List<List<XRemotingPlugIn2007.XTypes.Instrument>> subscriptionShadow = new List<List<XRemotingPlugIn2007.XTypes.Instrument>>();
		/// <summary>
		/// One subscription per table index, null while a table has none; SyncSubscription replaces
		/// these.
		/// </summary>
		public List<Subscription> subscriptionTable = new List<Subscription>();
		/// <summary>
		/// Instruments added but not yet sent in a snapshot; PerformSnapshots drains this queue.
		/// </summary>
		public Queue<InstrumentKey> pendingSubscriptions = new Queue<InstrumentKey>();
		
		/// <summary>
		/// Instrument to table index. A fresh Instrument is built for each lookup, so hits depend
		/// on Instrument's hashing and equality.
		/// </summary>
		public Hashtable instrInTable = new Hashtable();
		/// <summary>
		/// Count per table, kept equal to subscriptionList[i].Count and sent whole with every
		/// TableNumberChanged.
		/// </summary>
		public List<int> tableCount = new List<int>();

		public int freeIndex;
		public Subscription snapshotSubscription;
		public SubscriptionType subType;

		/// <summary>
		/// Starts with one empty table at index 0 so that freeIndex 0 is valid; the four per-table
		/// lists always grow together.
		/// </summary>
		public remoteServiceStock(SubscriptionType st)
		{
			freeIndex = 0;
			subType = st;
			subscriptionList.Add(new List<InstrumentKey>());
			subscriptionShadow.Add(new List<XRemotingPlugIn2007.XTypes.Instrument>());
			subscriptionTable.Add(null);
			tableCount.Add(0);
		}

		public int GetFreeIndex()
		{
			// Returns the lowest index whose table holds fewer than 1000 instruments, or -1 when
			// all are full. The local variable shadows the field, which this method leaves
			// unchanged.
			int freeIndex = -1;

			for(int i = 0; i < subscriptionList.Count; i++)
			{
				if(subscriptionList[i].Count < 1000)
				{
					freeIndex = i;
					break;
				}
			}

			return freeIndex;
		}

		#region Modify the local tables
		public bool Add(InstrumentKey instr)
		{
			XRemotingPlugIn2007.XTypes.Instrument strum = new XRemotingPlugIn2007.XTypes.Instrument(instr.MarketCode, instr.StockCode);
			if(!instrInTable.Contains(strum))
			{
				subscriptionList[freeIndex].Add(instr);
				subscriptionShadow[freeIndex].Add(strum);
				pendingSubscriptions.Enqueue(instr);
				instrInTable.Add(strum, freeIndex);

				tableCount[freeIndex] = tableCount[freeIndex] + 1;
				TableNumberChanged(tableCount, subType);

				// Example: the 1000th Add to table 0 makes tableCount[0] 1000. With no table below
				// 1000, a new empty table 1 is appended, announced, and becomes freeIndex.
				if(tableCount[freeIndex] >= 1000)
				{
					int index = GetFreeIndex();
					if(index == -1)
					{
						subscriptionList.Add(new List<InstrumentKey>());
						subscriptionShadow.Add(new List<XRemotingPlugIn2007.XTypes.Instrument>());
						subscriptionTable.Add(null);
						tableCount.Add(0);
						TableNumberChanged(tableCount, subType);
						freeIndex = subscriptionList.Count - 1;
					}
					else
					{
						freeIndex = index;
					}
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		public bool Remove(InstrumentKey instr)
		{
			XRemotingPlugIn2007.XTypes.Instrument strum = new XRemotingPlugIn2007.XTypes.Instrument(instr.MarketCode, instr.StockCode);

			if(instrInTable.Contains(strum))
			{
				int tableIndex = (int)instrInTable[strum];
				// The position is looked up in the shadow list because it holds Instrument values,
				// the same type as the hashtable key.
				int index = subscriptionShadow[tableIndex].IndexOf(strum);

				subscriptionList[tableIndex].RemoveAt(index);
				subscriptionShadow[tableIndex].RemoveAt(index);
				instrInTable.Remove(strum);

				tableCount[tableIndex] = tableCount[tableIndex] - 1;
				TableNumberChanged(tableCount, subType);

				// A removal from a lower table moves freeIndex back so that earlier gaps fill
				// first. For example, with freeIndex 2, a removal from table 0 sets it to 0.
				if(tableIndex < freeIndex)
				{
					freeIndex = tableIndex;
				}
				return true;
			}
			else
			{
				return false;
			}
		}
		#endregion

		#region Subscribe and Unsubscribe methods
		public void PerformSnapshots(AutoDispatchQueue.MessageDequeuedDelegate del)
		{
			if(pendingSubscriptions.Count > 0)
			{
				// At most 1000 instruments go out per call: with 2500 pending, three calls send
				// 1000, 1000 and 500.
				int counter = 1000;
				List<InstrumentKey> listToAdd = new List<InstrumentKey>();

				if(pendingSubscriptions.Count < 1000)
				{
					counter = pendingSubscriptions.Count;
				}

				for(int i = 0; i < counter; i++)
				{
					listToAdd.Add(pendingSubscriptions.Dequeue());
				}

				// Each call creates a new dispatch queue, and the resulting subscription replaces
				// snapshotSubscription.
				snapshotSubscription = Session.SubscribeInfo(subType, SubscribeUpdateModes.Snapshot, Session.CreateAutoDispatchQueue(del), listToAdd);
			}
		}

		public int SyncSubscription(AutoDispatchQueue.MessageDequeuedDelegate del)
		{
			int instrumentCount = 0;

			try
			{
				for(int i = 0; i < subscriptionList.Count; i++)
				{
					// An existing subscription is unsubscribed and its queue disposed before a new
					// one is made, so a table never holds two.
					if(subscriptionTable[i] != null)
					{
						Session.UnsubscribeInfo(subscriptionTable[i]);

						//Elimination of a subscription
						subscriptionTable[i].Queue.Dispose();
						subscriptionTable[i] = null;
					}

					// Empty tables stay without a subscription. The returned total sums the
					// Instruments of every live subscription.
					if(subscriptionList[i].Count != 0)
					{
						subscriptionTable[i] = Session.SubscribeInfo(subType, SubscribeUpdateModes.Refresh, Session.CreateAutoDispatchQueue(del), subscriptionList[i]);
					}

					if(subscriptionTable[i] != null)
					{
						instrumentCount = instrumentCount + subscriptionTable[i].Instruments.Count;
					}
				}
			}
			catch(Exception e)
			{
				// On an error the loop stops and the count gathered so far is returned.
				MessageBox.Show(e.Message, "Errore in SyncSubscription: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return instrumentCount;
		}
		#endregion
	}
}
