/*
 * Holds one list of instruments per service for subscriptions requested locally. Add and Remove
 * report whether the list actually changed, and ListaSottoscrizioniCella uses that to decide
 * whether to touch the remote lists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using XRemoting;
using XRemoting.Data;
using XRemoting.Flow;

namespace XRemotingPlugIn2003
{
	/// <summary>
	/// Classe che contiene le liste per le sottoscrizioni locali (quelle dei client connessi all'RTD).
	/// </summary>
	public class localStockTables
	{
		private List<XRemotingPlugIn2007.XTypes.Instrument> tableStocksPrice = new List<XRemotingPlugIn2007.XTypes.Instrument>();
		private List<XRemotingPlugIn2007.XTypes.Instrument> tableStocksBook = new List<XRemotingPlugIn2007.XTypes.Instrument>();
		private List<XRemotingPlugIn2007.XTypes.Instrument> tableStocksExtendedBook = new List<XRemotingPlugIn2007.XTypes.Instrument>();

		public bool Add(XRemotingPlugIn2007.XTypes.ZenvirelServices serv, XRemotingPlugIn2007.XTypes.Instrument instr)
		{
			List<XRemotingPlugIn2007.XTypes.Instrument> serviceList = GetSubscriptionStockList(serv);
			// Duplicates are refused. Contains uses Instrument's equality, so two separately built
			// instances with the same codes match only if Instrument defines value equality.
			if(serviceList.Contains(instr))
			{
				return false;
			}

			serviceList.Add(instr);
			return true;
		}

		/// <summary>
		/// Returns true only when the instrument was present and has now been removed.
		/// </summary>
		public bool Remove (XRemotingPlugIn2007.XTypes.ZenvirelServices serv, XRemotingPlugIn2007.XTypes.Instrument instr)
		{
			List<XRemotingPlugIn2007.XTypes.Instrument> serviceList = GetSubscriptionStockList(serv);
			if(serviceList.Contains(instr))
			{
				serviceList.Remove(instr);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Restituisce la lista associata al servizio passato come parametro
		/// </summary>
		/// <param name="serv">Specifica il servizio</param>
		/// <returns></returns>
		private List<XRemotingPlugIn2007.XTypes.Instrument> GetSubscriptionStockList(XRemotingPlugIn2007.XTypes.ZenvirelServices serv)
		{
			try
			{
				switch(serv)
				{
					case XRemotingPlugIn2007.XTypes.ZenvirelServices.PRICE:
						return tableStocksPrice;

					case XRemotingPlugIn2007.XTypes.ZenvirelServices.BOOK:
						return tableStocksBook;

					case XRemotingPlugIn2007.XTypes.ZenvirelServices.EXTENDEDBOOK:
						return tableStocksExtendedBook;

					default:
						// For an unknown service the list is null, so Add and Remove throw on it.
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
}
