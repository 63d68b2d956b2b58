namespace XRemoting.Flow
{
    /// <summary>
    /// Implementazione per configurazione 
    /// pilotabile della politica di scarto
    /// messaggio
    /// </summary>
    public class QueueDiscardPolicy
    {
        /// <summary>
        /// Tipo di politica di scarto applicata
        /// </summary>
        private QueuePolicyType policyType;

        /// <summary>
        /// Limite numerico per l'applicazione della politica di scarto
        /// </summary>
        private int limit;

        /// <summary>
        /// Quantità massima da eliminare in un solo colpo per garantire 
        /// un limite massimo di approssimazione rispetto al valore
        /// di limite impostato
        /// </summary>
        private int discardAmount;


        /// <summary>
        /// Internal constructor: only this assembly creates policies, and every field starts at its
        /// default until it is set through the properties.
        /// </summary>
        internal QueueDiscardPolicy()
        {
        }


        /// <summary>
        /// Tipo di politica di scarto applicata
        /// </summary>
        public QueuePolicyType PolicyType
        {
            // The type, Limit and DiscardAmount are plain settable values with no range checks, so
            // any validation has to happen where the policy is applied.
            get { return policyType; }
            set { policyType = value; }
        }
        
        /// <summary>
        /// Limite numerico per l'applicazione della politica di scarto
        /// </summary>
        public int Limit
        {
            get { return limit; }
            set { limit = value; }
        }
        
        /// <summary>
        /// Quantità massima da eliminare in un solo colpo per garantire 
        /// un limite massimo di approssimazione rispetto al valore
        /// di limite impostato
        /// </summary>
        public int DiscardAmount
        {
            get { return discardAmount; }
            set { discardAmount = value; }
        }
    }
}
