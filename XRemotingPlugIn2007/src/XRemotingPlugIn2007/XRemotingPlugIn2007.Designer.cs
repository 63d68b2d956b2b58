namespace XRemotingPlugIn2007 {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using BridaTra;
    
    using XRemoting.Data;
    using XRemoting.Flow;
    using XRemotingPlugIn2007.XTypes;

    public class localStockTables
    {
        private List<Instrument> tableStocksPrice;
        private List<Instrument> tableStocksBook;
        private List<Instrument> tableStocksExtendedBook;

        public localStockTables()
        {
			this.tableStocksPrice = new List<XRemotingPlugIn2007.XTypes.Instrument>();
            this.tableStocksBook = new List<XRemotingPlugIn2007.XTypes.Instrument>();
            this.tableStocksExtendedBook = new List<XRemotingPlugIn2007.XTypes.Instrument>();
        }

        public bool Add(ZenvirelServices serv, XTypes.Instrument instr)
		{
			List<XTypes.Instrument> subscribedList = this.GetSubscriptionStockList(serv);
			if (subscribedList.Contains(instr))//Stock gia' presente, non aggiungo
			{
				return false;
			}
			else
			{
				subscribedList.Add(instr);
				return true;
			}
		}

		public bool Remove(ZenvirelServices serv, XTypes.Instrument instr)
		{
			List<XTypes.Instrument> subsList = this.GetSubscriptionStockList(serv);
			if(subsList.Contains(instr))
			{
				subsList.Remove(instr);
				return true;
			}
			return false;
		}

		private List<XTypes.Instrument> GetSubscriptionStockList(ZenvirelServices serv)
		{
			try
			{
				List<XTypes.Instrument> list;
				switch (serv)
				{
					case ZenvirelServices.PRICE:
						list = this.tableStocksPrice;
						break;
					case ZenvirelServices.BOOK:
						list = this.tableStocksBook;
						break;
					case ZenvirelServices.EXTENDEDBOOK:
						list = this.tableStocksExtendedBook;
						break;
					default:
						list = null;
						break;
				}
				return list;
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "Errore in GetSubscriptionStockList:" + ex.Message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
				return null;
			}

		}

    }

    public class remoteStock
    {
        public delegate void TablesNumberChangedHandler(List<int> number, SubscriptionType subType);
        public event TablesNumberChangedHandler TablesNumberChanged;

        public remoteServiceStock subscribedPrice = new remoteServiceStock(SubscriptionType.Price);
        public remoteServiceStock subscribedBook = new remoteServiceStock(SubscriptionType.Book);
        public remoteServiceStock subscribedExtendedBook = new remoteServiceStock(SubscriptionType.ExtendedBook);

        public remoteStock()
        {
            this.subscribedPrice.TableNumberChanged += new remoteServiceStock.TableNumberChangedHandler(ModifyTableNumber);
            this.subscribedBook.TableNumberChanged += new remoteServiceStock.TableNumberChangedHandler(ModifyTableNumber);
            this.subscribedExtendedBook.TableNumberChanged += new remoteServiceStock.TableNumberChangedHandler(ModifyTableNumber);
        }

        public void ModifyTableNumber(List<int> num, SubscriptionType subType)
        {
            this.TablesNumberChanged(num, subType);
        }

        public remoteServiceStock GetSubscriptionList(ZenvirelServices serv)
        {
            try
            {
                remoteServiceStock sub;
                switch (serv)
                {
                    case ZenvirelServices.PRICE: sub = this.subscribedPrice; break;
                    case ZenvirelServices.BOOK: sub = this.subscribedBook; break;
                    case ZenvirelServices.EXTENDEDBOOK: sub = this.subscribedExtendedBook; break;
                    default: sub = null; break;
                }
                return sub;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Errore in GetSubscriptionStockList:" + ex.Message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return null;
            }

        }
    }
}
