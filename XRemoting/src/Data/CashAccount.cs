using System;
using System.Xml;

namespace XRemoting.Data
{
    /// <summary>
    /// La classe CashAccount è la classe 'wrapper' per la manipolazione diretta dei dati, in Bridge, relativi
    /// alle Cash Accounts
    /// </summary>
    public class CashAccount : IEquatable<CashAccount>
    {
        #region Costanti

            private const string XML_NODE_QUALIFIER = "pr";
            private const string XML_NODE_QUALIFIER_COMPLETE = XML_NODE_QUALIFIER + ":";
            private const string XML_PATH_SEPARATOR = "/";

            private const string TRUE_STRING = "true";
            private const string FALSE_STRING = "false";

            private const string US_IDCASHACCOUNT = "IdCashAccount";
            private const string US_ACCOUNTBASE = "AccountBase";
            private const string US_BRANCHCODE = "BranchCode";
            private const string US_ACCOUNT11 = "Account11";
            private const string US_CASHACCOUNTDATA = "CashAccountData";
            private const string US_CURRENCY = "Currency";
            private const string US_ISOPERATIVECASHFORUSD = "IsOperativeCashForUSD";

            private const string US_X_IDCASHACCOUNT = XML_NODE_QUALIFIER_COMPLETE + US_IDCASHACCOUNT;
            private const string US_X_ACCOUNTBASE = XML_NODE_QUALIFIER_COMPLETE + US_ACCOUNTBASE;
            private const string US_X_BRANCHCODE = XML_NODE_QUALIFIER_COMPLETE + US_BRANCHCODE;
            private const string US_X_ACCOUNT11 = XML_NODE_QUALIFIER_COMPLETE + US_ACCOUNT11;
            private const string US_X_CASHACCOUNTDATA = XML_NODE_QUALIFIER_COMPLETE + US_CASHACCOUNTDATA;
            private const string US_X_CURRENCY = XML_NODE_QUALIFIER_COMPLETE + US_CURRENCY;
            private const string US_X_ISOPERATIVECASHFORUSD = XML_NODE_QUALIFIER_COMPLETE + US_ISOPERATIVECASHFORUSD;

        #endregion
        
        #region Attributi privati di classe

            private string _idCashAccount = "";
            private string _branchCode = "";
            private string _account11 = "";
            private string _currency = "";
            private bool _isOperativeCashForUSD = false;

            private XmlNamespaceManager xmlManager;
            
            private string maskAccount(string str2Mask)
            {
                            // Input shorter than 13 characters is replaced with thirteen X's, so
                            // short numbers reveal nothing. Otherwise characters 5 and 6 become
                            // XX. Example: "1234567890123" gives "1234XX7890123". A null argument
                            // throws.
                            if(str2Mask.Length < 13)
                                str2Mask = "XXXXXXXXXXXXX";
                
                            return str2Mask.Substring(0,4) + "XX" + str2Mask.Substring(6);
            }

        #endregion

        #region Proprietà pubbliche

            /// <summary>
            /// Proprietà per il recupero dell'id della cash account
            /// </summary>
            public string IdCashAccount
            {
                get
                {
                    return _idCashAccount;
                }
            }

            /// <summary>
            /// Proprietà per il recupero della valuta della cash account
            /// </summary>
            public string Currency
            {
                get
                {
                    return _currency;
                }
            }

            /// <summary>
            /// Proprietà per il recupero del flag di operatività in USD
            /// </summary>
            public bool IsOperativeCashForUSD
            {
                get
                {
                    return _isOperativeCashForUSD;
                }
            }

            /// <summary>
            /// Proprietà per il recupero del codice dello sportello
            /// </summary>
            internal string BranchCode
            {
                get
                {
                    return _branchCode;
                }
            }

            /// <summary>
            /// Proprietà per il recupero del numero del conto corrente
            /// </summary>
            internal string Account11
            {
                get
                {
                    return _account11;
                }
            }

        #endregion

        #region Costruttori

            /// <summary>
            /// Costruttore della classe CashAccount
            /// </summary>
            /// <param name="node">Nodo XML su cui è possibile recuperare le informazioni della cash account</param>
            internal CashAccount(XmlNode node)
            {
                // Inizializzazione dello xmlManager per la corretta lettura dei dati del pacchetto
                xmlManager = new XmlNamespaceManager(node.OwnerDocument.NameTable);
                // Children must be in the node's own namespace to match the "pr" prefix.
                xmlManager.AddNamespace(XML_NODE_QUALIFIER, node.NamespaceURI);

                // Lettura campi cash account dal nodo passato per argomento
                XmlNode tempNode;                

                // Absent elements leave fields at "" or false, so a bare node gives an account
                // whose ToString is all X's.
                tempNode = node.SelectSingleNode(US_X_IDCASHACCOUNT, xmlManager);
                if (tempNode != null)
                {
                    this._idCashAccount = tempNode.InnerText;
                }


                // Branch code and account number both come from under AccountBase; currency comes
                // from under CashAccountData.
                tempNode = node.SelectSingleNode(XML_NODE_QUALIFIER_COMPLETE + US_ACCOUNTBASE + XML_PATH_SEPARATOR + XML_NODE_QUALIFIER_COMPLETE + US_BRANCHCODE, xmlManager);
                if (tempNode != null)
                {
                    this._branchCode = tempNode.InnerText;
                }

                tempNode = node.SelectSingleNode(XML_NODE_QUALIFIER_COMPLETE + US_ACCOUNTBASE + XML_PATH_SEPARATOR + XML_NODE_QUALIFIER_COMPLETE + US_ACCOUNT11, xmlManager);
                if (tempNode != null)
                {
                    this._account11 = tempNode.InnerText;
                }


                tempNode = node.SelectSingleNode(XML_NODE_QUALIFIER_COMPLETE + US_CASHACCOUNTDATA + XML_PATH_SEPARATOR + XML_NODE_QUALIFIER_COMPLETE + US_CURRENCY, xmlManager);
                if (tempNode != null)
                {
                    this._currency = tempNode.InnerText;
                }


                tempNode = node.SelectSingleNode(US_X_ISOPERATIVECASHFORUSD, xmlManager);
                if (tempNode != null)
                {
                    // Only the exact lowercase "true" sets the flag.
                    if (tempNode.InnerText == CashAccount.TRUE_STRING)
                    {
                        this._isOperativeCashForUSD = true;
                    }
                    else
                    {
                        this._isOperativeCashForUSD = false;
                    }
                }
            }

        #endregion

        #region Implementazione dell'interfaccia IEquatable

            /// <summary>
            /// Compares by id only, and other must not be null.
            /// </summary>
            public bool Equals(CashAccount other)
            {
                return (other._idCashAccount == this._idCashAccount);
            }

        #endregion

        #region Overrides dei metodi di base

            /// <summary>
            /// Override del metodo ToString
            /// </summary>
            /// <returns>Restituisce la stringa di cash account mascherata</returns>
            public override string ToString()
            {
                // Branch code and account are joined before masking, so the 13-character minimum
                // applies to the combined string.
                return this.maskAccount(this._branchCode + this._account11);
            }

        #endregion
    }
}
