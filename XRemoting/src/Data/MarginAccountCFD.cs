/*
 * Builds a read-only CFD account record from an XML node by running namespace-qualified XPath
 * queries against the node's children. The constructor binds the "pr" prefix to the node's own
 * namespace URI. It then reads the id, three AccountBase children and three CFDParameters children
 * in turn. Any absent element leaves its field at the empty-string or false default, so a partial
 * node still yields an object. Equality uses only the id text, and the text form is the CFD
 * account.
 */
using System;
using System.Xml;

namespace XRemoting.Data {
    /// <summary>
    /// Extends information of an account enabling use of CFD.
    /// </summary>
    public class MarginAccountCFD : IEquatable<MarginAccountCFD> {
        #region private constants
        private const string XML_NODE_QUALIFIER = "pr";
        /// <summary>
        /// The prefix plus a colon is prepended to each element name, so paths such as
        /// pr:AccountBase/pr:BranchCode are built by plain concatenation.
        /// </summary>
        private const string XML_NODE_QUALIFIER_COMPLETE = XML_NODE_QUALIFIER + ":";
        private const string XML_PATH_SEPARATOR = "/";
        private const string TRUE_STRING = "true";
        private const string FALSE_STRING = "false";
        private const string US_IDMARGINACCOUNTCFD = "IdMarginAccountCFD";
        private const string US_ACCOUNTBASE = "AccountBase";
        private const string US_BRANCHCODE = "BranchCode";
        private const string US_ACCOUNT11 = "Account11";
        private const string US_ACCOUNTLOCK = "AccountLock";
        private const string US_CFDPARAMETERS = "CFDParameters";
        private const string US_CFDACCOUNT = "CFDAccount";
        private const string US_CFDLEVERAGE = "CFDLeverage";
        private const string US_CFDACCOUNTDATA = "CFDAccountData";
        private const string US_CFDLIQUIDITYWAY = "CFDLiquidityWay";
        private const string US_X_IDMARGINACCOUNTCFD = XML_NODE_QUALIFIER_COMPLETE + US_IDMARGINACCOUNTCFD;
        private const string US_X_ACCOUNTBASE = XML_NODE_QUALIFIER_COMPLETE + US_ACCOUNTBASE;
        private const string US_X_BRANCHCODE = XML_NODE_QUALIFIER_COMPLETE + US_BRANCHCODE;
        private const string US_X_ACCOUNT11 = XML_NODE_QUALIFIER_COMPLETE + US_ACCOUNT11;
        private const string US_X_ACCOUNTLOCK = XML_NODE_QUALIFIER_COMPLETE + US_ACCOUNTLOCK;
        private const string US_X_CFDPARAMETERS = XML_NODE_QUALIFIER_COMPLETE + US_CFDPARAMETERS;
        private const string US_X_CFDACCOUNT = XML_NODE_QUALIFIER_COMPLETE + US_CFDACCOUNT;
        private const string US_X_CFDLEVERAGE = XML_NODE_QUALIFIER_COMPLETE + US_CFDLEVERAGE;
        private const string US_X_CFDACCOUNTDATA = XML_NODE_QUALIFIER_COMPLETE + US_CFDACCOUNTDATA;
        private const string US_X_CFDLIQUIDITYWAY = XML_NODE_QUALIFIER_COMPLETE + US_CFDLIQUIDITYWAY;
        #endregion
        /// <summary>
        /// Created per instance in the constructor; every XPath query there resolves the pr prefix
        /// through it.
        /// </summary>
        private XmlNamespaceManager xmlManager;
        #region private members
        /// <summary>
        /// Set only from AccountBase/AccountLock, and stays false when that element is missing.
        /// </summary>
        private bool _isLock = false;
        /// <summary>
        /// String fields start empty rather than null, so each getter returns an empty string for
        /// any element the XML lacks.
        /// </summary>
        private string _idMarginAccountCFD = "";
        private string _branchCode = "";
        private string _account11 = "";
        private string _cfdAccount = "";
        private string _cfdLeverage = "";
        private string _cfdLiquidityWay = "";
        #endregion
        #region properties
        public string IdMarginAccountCFD {
            get { return _idMarginAccountCFD; }
        }
        public string CfdAccount {
            get { return _cfdAccount; }
        }
        public string CfdLeverage {
            get { return _cfdLeverage; }
        }
        public string CfdLiquidityWay {
            get { return _cfdLiquidityWay; }
        }
        internal string BranchCode {
            get { return _branchCode; }
        }
        internal string Account11 {
            get { return _account11; }
        }
        #endregion

        #region constructor
        internal MarginAccountCFD(XmlNode node) {
            // Uses the name table of the node's owning document, so a node without an owner
            // document fails here with a NullReferenceException.
            xmlManager = new XmlNamespaceManager(node.OwnerDocument.NameTable);
            // Because pr maps to the node's own namespace URI, children match only when they are
            // in the same namespace as the node.
            xmlManager.AddNamespace(XML_NODE_QUALIFIER, node.NamespaceURI);
            // The path is relative, so only a direct child matches; if several match,
            // SelectSingleNode takes the first in document order.
            XmlNode xnIdMarginAccountCFD = node.SelectSingleNode(US_X_IDMARGINACCOUNTCFD, xmlManager);
            if (xnIdMarginAccountCFD != null) {
                //id account cfd
                _idMarginAccountCFD = xnIdMarginAccountCFD.InnerText;
            }
            //account base
            XmlNode xnAccountBaseBranchCode = node.SelectSingleNode(US_X_ACCOUNTBASE + XML_PATH_SEPARATOR + US_X_BRANCHCODE, xmlManager);
            if (xnAccountBaseBranchCode != null) {
                //branch code
                _branchCode = xnAccountBaseBranchCode.InnerText;
            }
            // Each AccountBase child is looked up on its own, so one missing child does not stop
            // the others from being read.
            XmlNode xnAccountBaseAccount11 = node.SelectSingleNode(US_X_ACCOUNTBASE + XML_PATH_SEPARATOR + US_X_ACCOUNT11, xmlManager);
            if (xnAccountBaseAccount11 != null) {
                //account 11
                _account11 = xnAccountBaseAccount11.InnerText;
            }
            XmlNode xnAccountBaseAccountLock = node.SelectSingleNode(US_X_ACCOUNTBASE + XML_PATH_SEPARATOR + US_X_ACCOUNTLOCK, xmlManager);
            if (xnAccountBaseAccountLock != null) {
                // This is an exact, case-sensitive match: an InnerText of "true" sets the flag,
                // while "True", "1" or " true" leave it false.
                if (xnAccountBaseAccountLock.InnerText == TRUE_STRING) {
                    _isLock = true;
                }
                else {
                    _isLock = false;
                }
            }
            //cfd parameters
            XmlNode xnCFDParametersCFDAccount = node.SelectSingleNode(US_X_CFDPARAMETERS + XML_PATH_SEPARATOR + US_X_CFDACCOUNT, xmlManager);
            if (xnCFDParametersCFDAccount != null) {
                //account
                _cfdAccount = xnCFDParametersCFDAccount.InnerText;
            }
            XmlNode xnCFDParametersCFDLeverage = node.SelectSingleNode(US_X_CFDPARAMETERS + XML_PATH_SEPARATOR + US_X_CFDLEVERAGE, xmlManager);
            if (xnCFDParametersCFDLeverage != null) {
                //leverage
                _cfdLeverage = xnCFDParametersCFDLeverage.InnerText;
            }
            XmlNode xnCFDParametersCFDLiquidityWay = node.SelectSingleNode(US_X_CFDPARAMETERS + XML_PATH_SEPARATOR + US_X_CFDLIQUIDITYWAY, xmlManager);
            if (xnCFDParametersCFDLiquidityWay != null) {
                //liquidity way
                _cfdLiquidityWay = xnCFDParametersCFDLiquidityWay.InnerText;
            }
        }
        #endregion

        #region implementations
        public bool Equals(MarginAccountCFD other) {
            // Only the id is compared, so two records built from nodes that both lack
            // IdMarginAccountCFD hold empty ids and count as equal.
            return other != null && other.IdMarginAccountCFD == _idMarginAccountCFD;
        }

        public override string ToString() {
            // Returns the CFDParameters/CFDAccount text, or an empty string when that element was
            // absent.
            return CfdAccount;
        }
        #endregion
    }
}
