using System;
using System.Collections;
using System.Collections.Generic;

using XRemoting.Flow;
using XRemoting.Push;


namespace XRemoting.Snapshot
{
    /// <summary>
    /// Descrizione di una collezione di colonne utilizzate 
    /// durante le richieste snapshot
    /// </summary>
    internal class ColumnList : ArrayList
    {
        /// <summary>
        /// Restituisce la colonna con i parametri specificati
        /// </summary>
        /// <param name="index">Posizione da estrarre</param>
        /// <returns>Colonna specificata</returns>
        public new Column this[int index]
        {
            get { return (Column)base[index]; }
        }


        /// <summary>
        /// Verifica se una stringa corrisponde ad un certo elemento 
        /// della collezione
        /// </summary>
        /// <param name="item">Nome colonna</param>
        /// <returns>True alla presenza del campo</returns>
        public bool Contains(string item)
        {
            // Comparison by DbIdentifier is exact and case sensitive; when identifiers repeat, the
            // first match wins.
            foreach (Column col in this)
                if (col.DbIdentifier == item)
                    return true;

            return false;
        }


        /// <summary>
        /// Ricerca una colonna per Db Identifier
        /// </summary>
        /// <param name="item">Db Identifier ricercato</param>
        /// <returns>Colonna trovata o null</returns>
        public Column this[string item]
        {
            get
            {
                foreach (Column col in this)
                    if (col.DbIdentifier == item)
                        return col;

                return null;
            }
        }


        /// <summary>
        /// Verifica se una tipologia di servizi di sottoscrizione
        /// richiede un tag push specifico su una o piu' colonne della collezione
        /// </summary>
        /// <param name="serviceTypes">Tipologia servizi da verificare</param>
        public List<SupportedClientServices> GetPushServices(SubscriptionType serviceTypes)
        {
            List<SupportedClientServices> pushServices = new List<SupportedClientServices>();

            // Codes below 200 other than the two message types take their services from the
            // columns. Everything else goes to the fixed mapping below, which throws for unknown
            // types.
            if ((int)serviceTypes < 200 &&
                serviceTypes != SubscriptionType.Message &&
                serviceTypes != SubscriptionType.VirtualMessage)
            {
                // Esamino le colonne...
                foreach (Column col in this)
                {
                    if (!string.IsNullOrEmpty(col.Service))
                    {
                        // Column services are parsed case-insensitively as names or numbers. An
                        // unknown value makes Enum.Parse throw, and duplicates are collapsed.
                        SupportedClientServices clientService = (SupportedClientServices)Enum.Parse(typeof(SupportedClientServices), col.Service, true);
                        if (!pushServices.Contains(clientService))
                            pushServices.Add(clientService);
                    }
                }
            }
            else
                switch (serviceTypes)
                {
                    // Profit and loss deliberately returns an empty list.
                    case SubscriptionType.ProfitLoss:
                        break;

                    case SubscriptionType.OrderStatus:
                        pushServices.Add(SupportedClientServices.Orders);
                        break;

                    case SubscriptionType.VirtualOrderStatus:
                        pushServices.Add(SupportedClientServices.VirtualOrders);
                        break;

                    case SubscriptionType.Portfolio:
                        pushServices.Add(SupportedClientServices.Portfolio);
                        break;

                    case SubscriptionType.Message:
                        pushServices.Add(SupportedClientServices.Messages);
                        break;

                    case SubscriptionType.VirtualMessage:
                        pushServices.Add(SupportedClientServices.VirtualMessages);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("serviceTypes");
                }

            return pushServices;
        }

        /// <summary>
        /// Reperisce una colonna dato il proprio PushTag ed il tipo
        /// di servizio utilizzato
        /// </summary>
        /// <param name="pushTag">Tag ricercato</param>
        /// <param name="service">Servizio assonciato</param>
        /// <returns>Colonna trovata o null</returns>
        public Column GetByPushTagAndService(string pushTag, SupportedClientServices service)
        {
            foreach (Column col in this)
            {
                if (col.PushTag == pushTag && !string.IsNullOrEmpty(col.Service) &&
                    (SupportedClientServices)Enum.Parse(typeof(SupportedClientServices), col.Service, true) == service)
                {
                    return col;
                }
            }

            return null;
        }

        /// <summary>
        /// Reperisce una colonna dato il proprio DbIdentifier
        /// </summary>
        /// <param name="dbIdentifier">Db Identifier ricercato</param>
        /// <returns>Colonna trovata o null</returns>
        public Column GetByDbIndentifier(string dbIdentifier)
        {
            foreach (Column col in this)
            {
                if (col.DbIdentifier == dbIdentifier)
                {
                    return col;
                }
            }

            return null;
        }

    }
}
