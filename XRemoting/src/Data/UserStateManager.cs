/*
 * Builds an in-memory list of BondAccount objects from the Customer/BondAccounts section of the
 * session's user-state XML and turns them into KeyValue lists of ids and display text. Init must
 * run first: it reads Session.UserState and fills _bondAccounts, which every lookup and list
 * method then walks. The public Get methods clear the caller's list, optionally put a placeholder
 * entry first, and delegate to a private ...2ListKey helper. That helper appends one KeyValue per
 * matching bond account, dossier, cash account, derivate account or MiFID service, keyed by its id
 * and valued with its ToString text.
 */
using System.Collections.Generic;
using System.Xml;
namespace XRemoting.Data
{
    public class UserStateManager
    {
        /// <summary>
        /// Init binds this prefix to the root element's namespace; XPath needs a prefix to match
        /// namespaced elements, so every query path uses the "pr:" forms below.
        /// </summary>
        private const string XML_NODE_QUALIFIER = "pr";
        private const string XML_NODE_QUALIFIER_COMPLETE = XML_NODE_QUALIFIER + ":";
        private const string XML_PATH_SEPARATOR = "/";

        private const string TRUE_STRING = "true";
        private const string FALSE_STRING = "false";

        private const string US_CUSTOMER = "Customer";
        private const string US_BONDACCOUNTS = "BondAccounts";
        private const string US_IDBONDACCOUNT = "IdBondAccount";

        private const string US_X_CUSTOMER = XML_NODE_QUALIFIER_COMPLETE + "Customer";
        private const string US_X_BONDACCOUNTS = XML_NODE_QUALIFIER_COMPLETE + "BondAccounts";
        private const string US_X_IDBONDACCOUNT = XML_NODE_QUALIFIER_COMPLETE + "IdBondAccount";

        private XmlNode root;
        private XmlNamespaceManager xmlManager;

        /// <summary>
        /// Only Init fills this list, and it never clears it; the property returns the list itself,
        /// so callers that add or remove entries change what every later lookup sees.
        /// </summary>
        private readonly List<BondAccount> _bondAccounts = new List<BondAccount>();
        public List<BondAccount> BondAccounts { get { return _bondAccounts; } }

        internal UserStateManager()
        {
        }

        /// <summary>
        /// Linear search on IdBondAccount with ordinal string equality; returns the first match, or
        /// null when none matches, including before Init has run.
        /// </summary>
        public BondAccount GetBondAccount(string idBondAccount)
        {
            foreach (BondAccount b in _bondAccounts)
                if (b.IdBondAccount == idBondAccount)
                    return b;
            return null;
        }

        /// <summary>
        /// With onlySendOrderEnabled true, accounts whose SendOrderEnabled is false are left out;
        /// the list is cleared first, so its earlier contents are lost.
        /// </summary>
        public void GetBondAccounts(List<KeyValue> retBondAccounts, bool onlySendOrderEnabled)
        {
            retBondAccounts.Clear();
            BondAccounts2ListKey(retBondAccounts, onlySendOrderEnabled);
        }
        /// <summary>
        /// The placeholder pair goes in at index 0, before all bond accounts, and the accounts are
        /// listed without the SendOrderEnabled filter.
        /// </summary>
        public void GetBondAccounts(string nullKey, string nullValue, List<KeyValue> retBondAccounts)
        {
            retBondAccounts.Clear();
            retBondAccounts.Add(new KeyValue(nullKey, nullValue));
            BondAccounts2ListKey(retBondAccounts, false);
        }

        /// <summary>
        /// An unknown idBondAccount leaves the list empty.
        /// </summary>
        public void GetDossiers(string idBondAccount, List<KeyValue> retDossiers)
        {
            retDossiers.Clear();
            Dossiers2ListKey(idBondAccount, retDossiers);
        }
        public void GetDossiers(string idBondAccount, string nullKey, string nullValue, List<KeyValue> retDossiers)
        {
            retDossiers.Clear();
            retDossiers.Add(new KeyValue(nullKey, nullValue));
            Dossiers2ListKey(idBondAccount, retDossiers);
        }

        /// <summary>
        /// Both ids must match; if either is unknown, the list stays empty, or holds only the
        /// placeholder in the overload below.
        /// </summary>
        public void GetCashAccounts(string idBondAccount, string idDossier, List<KeyValue> retCashAccounts)
        {
            retCashAccounts.Clear();
            CashAccounts2ListKey(idBondAccount, idDossier, retCashAccounts);
        }
        public void GetCashAccounts(string idBondAccount, string idDossier, string nullKey, string nullValue, List<KeyValue> retCashAccounts)
        {
            retCashAccounts.Clear();
            retCashAccounts.Add(new KeyValue(nullKey, nullValue));
            CashAccounts2ListKey(idBondAccount, idDossier, retCashAccounts);
        }
        /// <summary>
        /// Lists the cash accounts of every dossier of every bond account, in that nesting order.
        /// </summary>
        public void GetAllCashAccounts(List<KeyValue> retCashAccounts)
        {
            retCashAccounts.Clear();
            CashAccounts2ListKey(retCashAccounts);
        }

        public void GetDetivateAccounts(List<KeyValue> retDerivateAccounts)
        {
            retDerivateAccounts.Clear();
            DerivateAccounts2ListKey(retDerivateAccounts);
        }
        public void GetDetivateAccounts(string nullKey, string nullValue, List<KeyValue> retDerivateAccounts)
        {
            retDerivateAccounts.Clear();
            retDerivateAccounts.Add(new KeyValue(nullKey, nullValue));
            DerivateAccounts2ListKey(retDerivateAccounts);
        }

        /// <summary>
        /// Same traversal as GetDetivateAccounts, but each entry's key is the account's
        /// CustomerCode rather than its id.
        /// </summary>
        public void GetDetivateCustomerCodes(List<KeyValue> retDerivateCustomerCodes)
        {
            retDerivateCustomerCodes.Clear();
            DerivateCustomerCodes2ListKey(retDerivateCustomerCodes);
        }
        public void GetDetivateCustomerCodes(string nullKey, string nullValue, List<KeyValue> retDerivateCustomerCodes)
        {
            retDerivateCustomerCodes.Clear();
            retDerivateCustomerCodes.Add(new KeyValue(nullKey, nullValue));
            DerivateCustomerCodes2ListKey(retDerivateCustomerCodes);
        }

        public void GetMifidServices(string idBondAccount, List<KeyValue> retMifidServices)
        {
            retMifidServices.Clear();
            MifidServices2ListKey(idBondAccount, retMifidServices);
        }
        public void GetMifidServices(string idBondAccount, string nullKey, string nullValue, List<KeyValue> retMifidServices)
        {
            retMifidServices.Clear();
            retMifidServices.Add(new KeyValue(nullKey, nullValue));
            MifidServices2ListKey(idBondAccount, retMifidServices);
        }

        internal void Init()
        {
            // Reads the shared Session.UserState document, which must already be loaded when Init
            // is called.
            root = Session.UserState.DocumentElement;
            xmlManager = new XmlNamespaceManager(Session.UserState.NameTable);
            // Binds "pr" to the document element's own namespace URI, so the queries match
            // whatever namespace the document declares.
            xmlManager.AddNamespace(XML_NODE_QUALIFIER, Session.UserState.DocumentElement.NamespaceURI);

            XmlNode bondaccounts = root.SelectSingleNode(US_X_CUSTOMER + XML_PATH_SEPARATOR + US_X_BONDACCOUNTS, xmlManager);
            XmlNode idbondaccount;
            
            // Only children that contain an IdBondAccount element become BondAccount objects; the
            // others are skipped. Example: a BondAccounts node with three children, one of them
            // lacking IdBondAccount, yields two accounts.
            if (bondaccounts != null && bondaccounts.ChildNodes.Count > 0)
                foreach (XmlNode ba in bondaccounts.ChildNodes)
                {
                    idbondaccount = ba.SelectSingleNode(US_X_IDBONDACCOUNT, xmlManager);
                    if (idbondaccount != null)
                        _bondAccounts.Add(new BondAccount(ba));
                }
        }

        private void BondAccounts2ListKey(List<KeyValue> retList, bool onlySendOrderEnabled)
        {
            // Example: with three accounts, of which one has SendOrderEnabled true, filtering adds
            // one pair and no filtering adds three, in list order.
            foreach (BondAccount ba in BondAccounts)
                if (onlySendOrderEnabled)
                {
                    if (ba.SendOrderEnabled)
                    {
                        retList.Add(new KeyValue(ba.IdBondAccount, ba.ToString()));
                    }
                }
                else retList.Add(new KeyValue(ba.IdBondAccount, ba.ToString()));
        }

        private void Dossiers2ListKey(string idBondAccount, List<KeyValue> retList)
        {
            foreach (BondAccount ba in BondAccounts)
            {
                if (ba.IdBondAccount == idBondAccount)
                {
                    foreach (Dossier d in ba.Dossiers)
                    {
                        retList.Add(new KeyValue(d.IdDossier, d.ToString()));
                    }
                    // Stops at the first account with the matching id, so with duplicate ids only
                    // the first account's dossiers are listed.
                    break;
                }
            }
        }

        private void CashAccounts2ListKey(List<KeyValue> retList)
        {
            foreach (BondAccount ba in BondAccounts)
                foreach (Dossier d in ba.Dossiers)
                    foreach (CashAccount c in d.CashAccounts)
                        retList.Add(new KeyValue(c.IdCashAccount, c.ToString()));
        }

        private void CashAccounts2ListKey(string idBondAccount, string idDossier, List<KeyValue> retList)
        {
            foreach (BondAccount ba in BondAccounts)
            {
                if (ba.IdBondAccount == idBondAccount)
                {
                    foreach (Dossier d in ba.Dossiers)
                    {
                        if (d.IdDossier == idDossier)
                        {
                            foreach (CashAccount c in d.CashAccounts)
                            {
                                retList.Add(new KeyValue(c.IdCashAccount, c.ToString()));
                            }
                            // The two breaks stop at the first matching dossier and at the first
                            // matching bond account.
                            break;
                        }
                    }
                    break;
                }
            }
        }

        private void DerivateAccounts2ListKey(List<KeyValue> retList)
        {
            foreach (BondAccount ba in BondAccounts)
                foreach (DerivateAccount da in ba.DerivateAccounts)
                    retList.Add(new KeyValue(da.IdDerivateAccount, da.ToString()));
        }

        /// <summary>
        /// Customer codes repeated across accounts produce repeated keys; nothing removes the
        /// duplicates.
        /// </summary>
        private void DerivateCustomerCodes2ListKey(List<KeyValue> retList)
        {
            foreach (BondAccount ba in BondAccounts)
                foreach (DerivateAccount da in ba.DerivateAccounts)
                    retList.Add(new KeyValue(da.CustomerCode, da.ToString()));
        }

        /// <summary>
        /// Keys are the ServiceId values of the first bond account whose id matches; an unmatched
        /// id adds nothing.
        /// </summary>
        private void MifidServices2ListKey(string idBondAccount, List<KeyValue> retList)
        {
            foreach (BondAccount ba in BondAccounts)
            {
                if (ba.IdBondAccount == idBondAccount)
                {
                    foreach (MifidService m in ba.Mifids)
                    {
                        retList.Add(new KeyValue(m.ServiceId, m.ToString()));
                    }
                    break;
                }
            }
        }
    }
}
