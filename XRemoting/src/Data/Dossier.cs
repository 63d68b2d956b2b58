using System;
using System.Collections.Generic;
using System.Xml;

namespace XRemoting.Data
{
    //
    // La classe Dossier contiene anche le CashAccounts relative.
    //

    /// <summary>
    /// Classe per la definizione e la manipolazione dei dossier relativamente
    /// all'integrazione di Bridge
    /// </summary>
    public class Dossier : IEquatable<Dossier>
    {
        #region Costanti

            private const string XML_NODE_QUALIFIER = "pr";
            private const string XML_NODE_QUALIFIER_COMPLETE = XML_NODE_QUALIFIER + ":";
            private const string XML_PATH_SEPARATOR = "/";

            private const string TRUE_STRING = "true";
            private const string FALSE_STRING = "false";

            private const string US_IDDOSSIER = "IdDossier";
            private const string US_DOSSIERDATA = "DossierData";
            private const string US_CUSTOMIZEDALIASDOSSIER = "CustomizedAliasDossier";
            private const string US_ISDEFAULTDOSSIER = "IsDefaultDossier";
            private const string US_CASHACCOUNTS = "CashAccounts";

            private const string US_X_IDDOSSIER = XML_NODE_QUALIFIER_COMPLETE + US_IDDOSSIER;
            private const string US_X_DOSSIERDATA = XML_NODE_QUALIFIER_COMPLETE + US_DOSSIERDATA;
            private const string US_X_CUSTOMIZEDALIASDOSSIER = XML_NODE_QUALIFIER_COMPLETE + US_CUSTOMIZEDALIASDOSSIER;
            private const string US_X_ISDEFAULTDOSSIER = XML_NODE_QUALIFIER_COMPLETE + US_ISDEFAULTDOSSIER;
            private const string US_X_CASHACCOUNTS = XML_NODE_QUALIFIER_COMPLETE + US_CASHACCOUNTS;

        #endregion

        #region Attributi privati di classe

            private string _idDossier = "";
            private string _customizedAliasDossier = "";
            private bool _isDefault = false;
            private List<CashAccount> _cashAccounts = new List<CashAccount>();

            private XmlNamespaceManager xmlManager;

        #endregion
        
        #region Proprietà pubbliche

            /// <summary>
            /// Proprietà per il recupero dell'id del dossier
            /// </summary>
            public string IdDossier
            {
                get
                {
                    return _idDossier;
                }
            }

            /// <summary>
            /// Proprietà per il recupero del nome aliasato personalizzato del dossier
            /// </summary>
            public string CustomizedAliasDossier
            {
                get
                {
                    return _customizedAliasDossier;
                }
            }

            /// <summary>
            /// Proprietà per il recupero del flag di default del dossier
            /// </summary>
            public bool IsDefault
            {
                get
                {
                    return _isDefault;
                }
            }

            /// <summary>
            /// Proprietà per il recupero delle CashAccount
            /// </summary>
            public List<CashAccount> CashAccounts
            {
                get
                {
                    return _cashAccounts;
                }
            }

        #endregion

        #region Costruttori

            /// <summary>
            /// Costruttore della classe Dossier
            /// </summary>
            /// <param name="node">Nodo XML su cui è possibile recuperare le informazioni dei dossier</param>
            internal Dossier(XmlNode node)
            {
                // Inizializzazione dello xmlManager per la corretta lettura dei dati del pacchetto
                xmlManager = new XmlNamespaceManager(node.OwnerDocument.NameTable);
                // The prefix "pr" is bound to the namespace of the node passed in, so the child
                // elements must share that namespace or none of them will match.
                xmlManager.AddNamespace(XML_NODE_QUALIFIER, node.NamespaceURI);

                // Lettura campi dossier dal nodo passato per argomento
                XmlNode tempNode;

                // A missing element leaves the field at its initial value ("" or false), so a
                // dossier with no id still builds.
                tempNode = node.SelectSingleNode(US_X_IDDOSSIER, xmlManager);
                if (tempNode != null)
                {
                    this._idDossier = tempNode.InnerText;
                }

                // The alias is read from DossierData/CustomizedAliasDossier, not from a direct
                // child.
                tempNode = node.SelectSingleNode(XML_NODE_QUALIFIER_COMPLETE + US_DOSSIERDATA + XML_PATH_SEPARATOR + XML_NODE_QUALIFIER_COMPLETE + US_CUSTOMIZEDALIASDOSSIER, xmlManager);
                if (tempNode != null)
                {
                    this._customizedAliasDossier = tempNode.InnerText;
                }

                tempNode = node.SelectSingleNode(US_X_ISDEFAULTDOSSIER, xmlManager);
                if (tempNode != null)
                {
                    // Only the exact lowercase "true" counts as default. Values such as "True" or
                    // "1" give false.
                    if (tempNode.InnerText == Dossier.TRUE_STRING)
                    {
                        this._isDefault = true;
                    }
                    else
                    {
                        this._isDefault = false;
                    }
                }

                XmlNode ndCashAccounts = node.SelectSingleNode(US_X_CASHACCOUNTS, xmlManager);
                // Each child node of CashAccounts becomes a CashAccount, including any whitespace
                // or comment nodes.
                if ((ndCashAccounts != null) && (ndCashAccounts.ChildNodes.Count > 0))
                {
                    foreach (XmlNode ndCurrentCashAccount in ndCashAccounts.ChildNodes)
                    {
                        this._cashAccounts.Add(new CashAccount(ndCurrentCashAccount));
                    }
                }
            }

        #endregion

        #region Implementazione dell'interfaccia IEquatable

            /// <summary>
            /// Equality depends on the id only. other must not be null or this throws. GetHashCode
            /// is not overridden to match.
            /// </summary>
            public bool Equals(Dossier other)
            {
                return (other._idDossier == this._idDossier);
            }

        #endregion

        #region Overrides dei metodi di base

            /// <summary>
            /// Override del metodo ToString
            /// </summary>
            /// <returns>Restituisce il nome aliasato personalizzato</returns>
            public override string ToString()
            {
                // Returns "" when the XML has no alias.
                return this.CustomizedAliasDossier;
            }

        #endregion
    }
}
