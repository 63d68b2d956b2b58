using System;
using System.Collections;
using System.Windows.Forms;


namespace XRemotingPlugIn2007.XTypes
{
	/// <summary>
	/// Local store for one service. ValuesHT maps instrument code to a table of element name and
	/// value. TopicIDsHT maps instrument code to a table of element name and topic ID, where 0
	/// means no topic.
	/// </summary>
	public class ServiceTable
	{
		public ZenvirelServices service;

		public MonitorData monData;

		public  delegate void CellUpdateNeededHandler();

		//tabelle di valori per strumento
		public Hashtable ValuesHT = new Hashtable();

		//tabelle di corrispondenza tra indici dei topics da parte di Excel e i campi gestiti come Type del DB locale
		public Hashtable TopicIDsHT = new Hashtable();

		//struttura dati di conteggio utilizzatori di ogni elemento
		public ElementCounter ElemCountHT = new ElementCounter();

		public ServiceTable (ZenvirelServices serv, ref MonitorData md)
		{
			service = serv;
            monData = md;
		}

        public static bool IdDefined(string elem, ZenvirelServices serv)
		{
			Type enumType = null;

		    switch (serv)
		    {
				case ZenvirelServices.PRICE:
					enumType = typeof(Price);
					break;

                case ZenvirelServices.BOOK:
					enumType = typeof(Book);
					break;

                case ZenvirelServices.EXTENDEDBOOK:
					enumType = typeof(ExtendedBook);
					break;

				default:
					break;
			}
			// For a service not listed above enumType stays null, and Enum.IsDefined throws.
			if (System.Enum.IsDefined(enumType, elem))
				return true;
			else
				return false;
		}

		public Type GetEnumType()
		{
			switch (service)
			{
                case ZenvirelServices.PRICE:
					return typeof(Price);
                case ZenvirelServices.BOOK:
					return typeof(Book);
                case ZenvirelServices.EXTENDEDBOOK:
					return typeof(ExtendedBook);
				default:
					return null;
			}		
		}

		/// <summary>
		/// Creates one entry per name of the service enum, with value "Wait..." and topic ID 0. An
		/// instrument already present is left as it is.
		/// </summary>
		public void InsertInstrument(string mktInstr)
		{
			try
			{
				if(!ValuesHT.ContainsKey(mktInstr))
				{
					string[] elementArray = System.Enum.GetNames(GetEnumType());

					//ogni tabella specifica contiene un'hashtable secondaria che rappresenta l'insieme dei valori per quello strumento
					ValuesHT.Add(mktInstr, new Hashtable());
					TopicIDsHT.Add(mktInstr, new Hashtable());
					foreach(string elem in elementArray)
					{
						((Hashtable)ValuesHT[mktInstr]).Add(elem, "Wait...");
						//creo un'hashtable che rappresenta l'associazione tra il topicID (che è l'indice della hashtable)
						//e l'effettivo campo di ogni scambio nel DB
						((Hashtable)TopicIDsHT[mktInstr]).Add(elem, 0);
					}
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, "Errore in InsertInstrument: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		public void RemoveInstrument(string mktInstr)
		{
			lock (this)
			{
				ValuesHT.Remove(mktInstr);
				TopicIDsHT.Remove(mktInstr);
			}
		}

		/// <summary>
		/// Returns the stored value. It returns "@@@@@@@" for an unknown element name, or for a
		/// known instrument lacking that element. It returns "#######" after creating an unknown
		/// instrument. The input needs a '.', or Substring throws.
		/// </summary>
		public object GetElementValue(string mktInstrElem)
		{
			int posLastPoint = mktInstrElem.LastIndexOf(".");
			string mktInstr = mktInstrElem.Substring(0, posLastPoint);
			string elemName = mktInstrElem.Substring(posLastPoint+1);

			if(ValuesHT.ContainsKey(mktInstr) && ((Hashtable)ValuesHT[mktInstr]).ContainsKey(elemName))
			{
				return ((Hashtable)ValuesHT[mktInstr])[elemName];
			}
			else if(!IdDefined(elemName, service))
			{
				return "@@@@@@@";
			}
			else if(!ValuesHT.ContainsKey(mktInstr))
			{
				InsertInstrument(mktInstrElem.Substring(0, posLastPoint));
				return "#######";
			}
			else
				return "@@@@@@@";			
		}

		/// <summary>
		/// The instrument must already be in TopicIDsHT; otherwise indexing the null table throws.
		/// </summary>
		public void SetElementTopicID(string instr, string elem, int index)
		{
			((Hashtable)TopicIDsHT[instr])[elem] = index;
		}


	}
}
