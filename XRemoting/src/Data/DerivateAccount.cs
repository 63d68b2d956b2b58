/*
 * Builds a read-only derivative account from an XML element. The internal constructor reads an id,
 * a lock flag, a branch code, an Account11 code and a customer code from fixed child paths, and
 * the properties return what was read. A path missing from the element leaves its field at the
 * empty string, or false for the lock, so absent data never makes a read throw. Equality rests on
 * the id alone, and ToString returns the customer code.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XRemoting.Data
{
    /// <summary>
    /// A bank may have one or more derivative accounts. A derivative account is used to manage instrument derivatives
    /// </summary>
    public class DerivateAccount : IEquatable<DerivateAccount>
    {
        #region Constants
        /// <summary>
        /// Prefix that the constructor maps to the element's namespace. The US_X_ paths below spell
        /// "pr:" as literal text, so changing this value alone would make every query miss and
        /// leave all fields at their defaults.
        /// </summary>
        private const string XML_NODE_QUALIFIER = "pr";
        private const string XML_NODE_QUALIFIER_COMPLETE = XML_NODE_QUALIFIER + ":";
        private const string XML_PATH_SEPARATOR = "/";
        private const string TRUE_STRING = "true";
        private const string FALSE_STRING = "false";
        private const string US_IDMARGINACCOUNTDER = "IdMarginAccountDer";
        private const string US_ACCOUNTLOCK = "AccountLock";
        private const string US_ACCOUNTBASE = "AccountBase";
        private const string US_BRANCHCODE = "BranchCode";
        private const string US_ACCOUNT11 = "Account11";
        private const string US_DERIVATIVESPARAMETERS = "DerivativesParameters";
        private const string US_CUSTOMERCODE = "CustomerCode";
        private const string US_X_IDMARGINACCOUNTDER = "pr:IdMarginAccountDer";
        private const string US_X_ACCOUNTBASE = "pr:AccountBase";
        private const string US_X_ACCOUNTLOCK = "pr:AccountLock";
        private const string US_X_BRANCHCODE = "pr:BranchCode";
        private const string US_X_ACCOUNT11 = "pr:Account11";
        private const string US_X_DERIVATIVESPARAMETERS = "pr:DerivativesParameters";
        private const string US_X_CUSTOMERCODE = "pr:CustomerCode";
        #endregion

        #region Members
        private string _idDerivateAccount = "";
        private string _branchCode = "";
        private string _account11 = "";
        private string _customerCode = "";
        private List<DerivateAccount> _derivateAccounts = new List<DerivateAccount>();
        private List<Dossier> _dossiers = new List<Dossier>();
        private XmlNamespaceManager xmlManager;
        private bool _isLock = false;
        #endregion

        #region Constructor
        internal DerivateAccount(XmlNode node)
        {
            // The manager takes the owning document's name table and the element's own namespace
            // URI, so the "pr:" paths match elements in whatever namespace the element uses. A
            // node with no owning document (OwnerDocument null) fails here.
            xmlManager = new XmlNamespaceManager(node.OwnerDocument.NameTable);
            xmlManager.AddNamespace(XML_NODE_QUALIFIER, node.NamespaceURI);
            var idNode = node.SelectSingleNode(US_X_IDMARGINACCOUNTDER, xmlManager);
            if (idNode != null)
                _idDerivateAccount = idNode.InnerText;
            // Only the exact text "true" locks the account. "True", "1" or any other text gives
            // false, and a missing node keeps the default false.
            var isLockNode = node.SelectSingleNode(US_X_ACCOUNTBASE + XML_PATH_SEPARATOR + US_X_ACCOUNTLOCK, xmlManager);
            if (isLockNode != null)            
                if (isLockNode.InnerText == TRUE_STRING)
                    _isLock = true;
                else
                    _isLock = false;

            var branchCodeNode = node.SelectSingleNode(US_X_ACCOUNTBASE + XML_PATH_SEPARATOR + US_X_BRANCHCODE, xmlManager);
            if (branchCodeNode != null)
                _branchCode = branchCodeNode.InnerText;
            var account11Node = node.SelectSingleNode(US_X_ACCOUNTBASE + XML_PATH_SEPARATOR + US_X_ACCOUNT11, xmlManager);
            if (account11Node != null)
                _account11 = account11Node.InnerText;
            // The customer code sits under DerivativesParameters, not under AccountBase like the
            // two codes above.
            var customerCodeNode = node.SelectSingleNode(US_X_DERIVATIVESPARAMETERS + XML_PATH_SEPARATOR + US_X_CUSTOMERCODE, xmlManager);
            if (customerCodeNode != null)
                _customerCode = customerCodeNode.InnerText;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces characters 4 and 5 with X: "1234567890123" gives "1234XX7890123". Text shorter
        /// than 13 characters is first replaced by thirteen X characters, so the result is then all
        /// X.
        /// </summary>
        private string MaskAccount(string str2Mask)
        {
            if (str2Mask.Length < 13)
                str2Mask = "XXXXXXXXXXXXX";
            return str2Mask.Substring(0, 4) + "XX" + str2Mask.Substring(6);
        }
        #endregion

        #region IEquatable<DerivateAccount> Members

        /// <summary>
        /// Two accounts are equal when their IdMarginAccountDer texts match, whatever their other
        /// fields hold. Lookups through the default equality comparer, such as
        /// List&lt;T&gt;.Contains, use this test. Accounts read without an id all carry the empty
        /// string, so they compare equal to each other.
        /// </summary>
        public bool Equals(DerivateAccount other)
        {
            return other._idDerivateAccount == _idDerivateAccount;
        }

        #endregion
        
        /// <summary>
        /// Return a string that describes the current derivative account
        /// </summary>
        public override string ToString()
        {
            // Empty when the element had no DerivativesParameters/CustomerCode node.
            return CustomerCode;
        }

        #region Properties

        /// <summary>
        /// Returns the internal ID of the margin account
        /// </summary>
        public string IdDerivateAccount
        {
            get
            {
                return _idDerivateAccount;
            }
        }

        /// <summary>
        /// Returns the customer code
        /// </summary>
        public string CustomerCode
        {
            get
            {
                return _customerCode;
            }
        }
        /// <summary>
        /// Returns true if the derivative account is blocked
        /// </summary>
        public bool IsLock
        {
            get
            {
                return _isLock;
            }
        }

        /// <summary>
        /// Returns the branch code
        /// </summary>
        internal string BranchCode
        {
            get
            {
                return _branchCode;
            }
        }
        /// <summary>
        /// Returns the account 11 code
        /// </summary>
        internal string Account11
        {
            get 
            {
                return _account11;
            }
        }
        
        #endregion
    }
}
