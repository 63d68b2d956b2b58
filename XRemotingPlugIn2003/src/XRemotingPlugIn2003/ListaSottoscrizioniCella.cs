/*
 * Tracks which cell topics request which instrument fields and keeps the price, book and extended
 * book subscriptions in step with them. GetValue records a topic index against its full code and
 * counts the request per instrument. When the service table returns the "#######" marker, GetValue
 * subscribes the instrument through Insert. DeleteValue undoes this and calls Remove once an
 * instrument's count drops to zero. Insert and Remove change the local list first and the remote
 * list only when the local one changed; once loginDone is set, they then raise SnapshotNeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using XRemoting;
using XRemoting.Data;
using XRemoting.Flow;

using XTypes;
using XRemotingPlugIn2007.XTypes;
using MonitorData = XRemotingPlugIn2007.XTypes.MonitorData;

namespace XRemotingPlugIn2003
{
	/// <summary>
	/// La classe ListaSottoscrizioniCella rappresenta la base delle informazioni
	/// statiche identificate da BridaTra.
	/// Contiene il riferimento ai prezzi e alla profondità di mercato ricevuti ai quali si farà riferimento
	/// per popolare i campi.
	/// Gestisce l'inserzione e la cancellazione dalle liste di sottoscrizione.
	/// </summary>
	public class ListaSottoscrizioniCella
	{
		public localStockTables localTables = new localStockTables();
		public remoteStock remoteTables = new remoteStock();

		#region Variables and events
		/// <summary>
		/// Topic index to full code, filled by GetValue and emptied by DeleteValue. Hashtable.Add
		/// throws on a duplicate index, which GetValue's catch turns into a message box and a null
		/// result.
		/// </summary>
		public Hashtable TopicIDList = new Hashtable();
		public ServiceTable tabPrice;
		public ServiceTable tabBook;
		public ServiceTable tabExtendedBook;
		public MonitorData monData = new MonitorData();
		public bool loginDone;
		public UpdatesPool updatedValues;

		public delegate void SnapshotNeededHandler();
		public event SnapshotNeededHandler SnapshotNeeded;
		#endregion

		public ListaSottoscrizioniCella()
		{
			tabPrice = new ServiceTable(XRemotingPlugIn2007.XTypes.ZenvirelServices.PRICE, ref monData);
			tabBook = new ServiceTable(XRemotingPlugIn2007.XTypes.ZenvirelServices.BOOK, ref monData);
			tabExtendedBook = new ServiceTable(XRemotingPlugIn2007.XTypes.ZenvirelServices.EXTENDEDBOOK, ref monData);
			// Table count changes from any of the three remote service lists reach
			// ModifyTablesNumber through this handler.
			remoteTables.TablesNumberChanged += new remoteStock.TablesNumberChangedHandler(ModifyTablesNumber);
			updatedValues = new UpdatesPool();
			monData.Init();
		}

		/// <summary>
		/// Stores the count list in monData for the matching service; an unknown type is ignored.
		/// The list is the sender's live tableCount, assigned by reference and not copied.
		/// </summary>
		public void ModifyTablesNumber(List<int> number, SubscriptionType subType)
		{
			switch(subType)
			{
				case SubscriptionType.Price:
					monData.numTabellePrice = number;
					break;

				case SubscriptionType.Book:
					monData.numTabelleBook = number;
					break;

				case SubscriptionType.ExtendedBook:
					monData.numTabelleExtendedBook = number;
					break;

				default:
					break;
			}
		}

		#region Modify the topic ID list
		public object GetValue(int index, string fullCode, XRemotingPlugIn2007.XTypes.ZenvirelServices serv)
		{
			try
			{
				ServiceTable localTable = GetServiceTable(serv);
				// For a full code "A:M1_S1.F1", fieldCode is "M1_S1.F1" and instrCode is "M1_S1";
				// the market/stock split happens later in Code2InstrKey.
				string fieldCode = fullCode.Substring(fullCode.LastIndexOf(":") + 1);
				string instrCode = fieldCode.Substring(0, fieldCode.LastIndexOf("."));
				object value;

				value = localTable.GetElementValue(fieldCode);
				if(value == "@@@@@@@")
				{
					//elem inesistente
					return "#ELEM!";
				}

				// Counting, topic registration and the ElemCountHT increment happen only for
				// existing elements, so DeleteValue's decrement matches a prior increment only for
				// indexes held in TopicIDList.
				monData.numValoriOsservati++;
				TopicIDList.Add(index, fullCode);
				localTable.SetElementTopicID(instrCode, StringUtils.GetElement(fullCode), index);
				//aggiornamento hashtable degli elementi richiesti
				localTable.ElemCountHT.Increment(instrCode);

				// For this marker the instrument is subscribed via Insert and the cell is given
				// "Wait..." instead of a value.
				if(value == "#######")
				{
					InstrumentKey strum = Code2InstrKey(instrCode);
					Insert(strum, serv);
					return "Wait...";
				}
				else
				{
					return value;
				}
			}
			catch(Exception e)
			{
				// Any failure is shown and yields null, including a code with no "." (Substring
				// with length -1 throws) or a duplicate index.
				MessageBox.Show(e.Message, "Errore in GetValue: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
		}

		public void DeleteValue(int index)
		{
			string fullCode = (string)TopicIDList[index];
			ZenvirelServices serv = StringUtils.GetService(fullCode);
			ServiceTable localTable = GetServiceTable(serv);
			string fieldCode = fullCode.Substring(fullCode.LastIndexOf(":") + 1);
			// elemCode is the text after the last "." of the full code, e.g. "F1" for
			// "A:M1_S1.F1".
			string elemCode = fullCode.Substring(fullCode.LastIndexOf(".") + 1);
			string instrCode = fieldCode.Substring(0, fieldCode.LastIndexOf("."));
			InstrumentKey strum = Code2InstrKey(instrCode);
			TopicIDList.Remove(index);
			monData.numValoriOsservati--;
			// Only when the instrument's last topic goes is it unsubscribed and dropped from the
			// service table; otherwise just this element's topic ID is reset to 0.
			if(localTable.ElemCountHT.Decrement(instrCode) == 0)
			{
				Remove(strum, serv);
				GetServiceTable(serv).RemoveInstrument(instrCode);
			}
			else
			{
				GetServiceTable(serv).SetElementTopicID(instrCode, elemCode, 0);
			}
		}
		#endregion

		#region Stock operations
		public void Insert(InstrumentKey strum, ZenvirelServices serv)
		{
			XRemotingPlugIn2007.XTypes.Instrument instrument = new XRemotingPlugIn2007.XTypes.Instrument(strum.MarketCode, strum.StockCode);
			try
			{
				// The remote list and the monData count change only when the instrument is new
				// locally, so each distinct instrument is counted once per service.
				if(localTables.Add(serv, instrument))
				{
					remoteTables.GetSubscriptionList(serv).Add(strum);

					monData.SetSubscriptionCountVal(serv, 1);
				}

				// Before login no snapshot is requested. A failure in the handler is shown,
				// rethrown, and shown again by the outer catch.
				if(loginDone)
				{
					try
					{
						SnapshotNeeded();
					}
					catch(Exception e)
					{
						MessageBox.Show(e.Message, "Errore in Insert SNAPSHOT: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						throw;
					}
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, "Errore in Insert: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		public void Remove(InstrumentKey strum, ZenvirelServices serv)
		{
			try
			{
			XRemotingPlugIn2007.XTypes.Instrument instrument = new XRemotingPlugIn2007.XTypes.Instrument(strum.MarketCode, strum.StockCode);

				if(localTables.Remove(serv, instrument))
				{
					remoteTables.GetSubscriptionList(serv).Remove(strum);

					monData.SetSubscriptionCountVal(serv, -1);
				}

				if(loginDone)
				{
					SnapshotNeeded();
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, "Errore in Remove: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
		#endregion

		#region Aux methods
		private InstrumentKey Code2InstrKey(string instrCode)
		{
			try
			{
				// Splits at the first "_", so "M1_S1" gives market "M1" and stock "S1". Without
				// "_", Substring(0, -1) throws and null is returned. InstrumentKey takes the stock
				// code first.
				int i = instrCode.IndexOf("_");
				string marketcode = instrCode.Substring(0, i);
				string stockcode = instrCode.Substring(i+1);

				return new InstrumentKey(stockcode, marketcode);
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, "Errore in Code2InstrKey: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
		}

		/// <summary>
		/// An unknown service yields null.
		/// </summary>
		public ServiceTable GetServiceTable(ZenvirelServices serv)
		{
			switch(serv)
			{
				case ZenvirelServices.PRICE:
					return tabPrice;
				case ZenvirelServices.BOOK:
					return tabBook;
				case ZenvirelServices.EXTENDEDBOOK:
					return tabExtendedBook;
				default:
					return null;
			}
		}
		#endregion
	}
}
