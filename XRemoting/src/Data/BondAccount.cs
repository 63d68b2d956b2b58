namespace XRemoting.Data
{
	using System;
	using System.Collections.Generic;
	using System.Xml;

	/// <summary>
	/// Contains all informations related to a bond account.
	/// </summary>
    public class BondAccount : IEquatable<BondAccount>
	{
		// tag definition
		private const string XML_NODE_QUALIFIER = "pr";
        /// <summary>
        /// The "pr" prefix used in every XPath below. It is bound in the constructor to the
        /// namespace of the node being parsed.
        /// </summary>
        private const string XML_NODE_QUALIFIER_COMPLETE = XML_NODE_QUALIFIER + ":";
		private const string XML_PATH_SEPARATOR = "/";

		private const string TRUE_STRING = "true";
		private const string FALSE_STRING = "false";
		
		// xml helpers
		private const string US_ACCOUNTBASE = "AccountBase";
		private const string US_IDBONDACCOUNT = "IdBondAccount";
		private const string US_BRANCHCODE = "BranchCode";
		private const string US_ACCOUNT11 = "Account11";
		private const string US_MARGINACCOUNTDERS = "MarginAccountDers";
		private const string US_DOSSIERS = "Dossiers";
		private const string US_MIFIDSERVICES = "MifidServices";
		private const string US_ISDEFAULTBONDACCOUNT = "IsDefaultBondAccount";
		private const string US_BONDACCOUNTDATA = "BondAccountData";
		private const string US_ADEQUACYCLASS = "AdequacyClass";
		
		// xml helpers
		private const string US_X_ACCOUNTBASE = XML_NODE_QUALIFIER_COMPLETE + US_ACCOUNTBASE;
		private const string US_X_IDBONDACCOUNT = XML_NODE_QUALIFIER_COMPLETE + US_IDBONDACCOUNT;
		private const string US_X_BRANCHCODE = XML_NODE_QUALIFIER_COMPLETE + US_BRANCHCODE;
		private const string US_X_ACCOUNT11 = XML_NODE_QUALIFIER_COMPLETE + US_ACCOUNT11;
		private const string US_X_ISDEFAULTBONDACCOUNT = XML_NODE_QUALIFIER_COMPLETE + US_ISDEFAULTBONDACCOUNT;
		private const string US_X_MARGINACCOUNTDERS = XML_NODE_QUALIFIER_COMPLETE + US_MARGINACCOUNTDERS;
		private const string US_X_DOSSIERS = XML_NODE_QUALIFIER_COMPLETE + US_DOSSIERS;
		private const string US_X_MIFIDSERVICES = XML_NODE_QUALIFIER_COMPLETE + US_MIFIDSERVICES;
		private const string US_X_BONDACCOUNTDATA = XML_NODE_QUALIFIER_COMPLETE + US_BONDACCOUNTDATA;
		private const string US_X_ADEQUACYCLASS = XML_NODE_QUALIFIER_COMPLETE + US_ADEQUACYCLASS;
		#region Memebers
		private XmlNamespaceManager xmlManager;
		private bool _isDefault;
		#endregion
		#region Properties
		/// <summary>
		/// Gets the bond account id.
		/// </summary>
		public string IdBondAccount{get{return _idBondAccount;}}
		/// <summary>
		/// Gets a value indicating whether the bond account is the default one.
		/// </summary>
		public bool IsDefault{get{return _isDefault;}}
		/// <summary>
		/// Check if the order insert of this bond account mifid eligible.
		/// </summary>
		public bool SendOrderEnabled
		{
			get
			{
                // Orders are enabled only when the adequacy class is at least 5 and no MIFID
                // service has IsConsulenza set. The default class of 1 disables orders when the
                // node is missing.
                if (_adequacyClass >= 5)
                {
                    for (int i = 0; i < this._mifids.Count; i++)
                        if (this._mifids[i].IsConsulenza)
                            return false;

                    return true;
                }

                return false;
			}
		}
		/// <summary>
		/// Gets a list of derivate account informations.
		/// </summary>
		public List<DerivateAccount> DerivateAccounts{get{return _derivateAccounts;}}
		/// <summary>
		/// Gets a list of bond dossier informations.
		/// </summary>
		public List<Dossier> Dossiers{get{return _dossiers;}}
		/// <summary>
		/// Gets a list of mifid services that the account able to use.
		/// </summary>
		public List<MifidService> Mifids{get{return _mifids;}}
		/// <summary>
		/// Gets the branch code account.
		/// </summary>
		internal string BranchCode{get{return _branchCode;}}
		/// <summary>
		/// Gets the account number.
		/// </summary>
		internal string Account11{get{return _account11;}}
		/// <summary>
		/// Gets the adequacy class.
		/// </summary>
		internal int AdequacyClass{get{return _adequacyClass;}}
		#endregion
		#region Member
		/// <summary>
		/// Defaults kept when the matching XML node is absent.
		/// </summary>
		private string _idBondAccount = "";
		private string _branchCode = "";
		private string _account11 = "";
		private int _adequacyClass = 1;
		private List<DerivateAccount> _derivateAccounts = new List<DerivateAccount>();
		private List<Dossier> _dossiers = new List<Dossier>();
		private List<MifidService> _mifids = new List<MifidService>();
		#endregion
		#region Constructor
		internal BondAccount(XmlNode node)
		{
			// The prefix is mapped to the node's own namespace URI. The qualified paths then match
			// whatever namespace the document uses.
			this.xmlManager = new XmlNamespaceManager(node.OwnerDocument.NameTable);
			this.xmlManager.AddNamespace(XML_NODE_QUALIFIER, node.NamespaceURI);

			XmlNode nodeIDBondAccount = node.SelectSingleNode(US_X_IDBONDACCOUNT , this.xmlManager);
			if(nodeIDBondAccount != null)
				this._idBondAccount = nodeIDBondAccount.InnerText;
			
			XmlNode nodeBranch = node.SelectSingleNode(US_X_ACCOUNTBASE + XML_PATH_SEPARATOR + US_X_BRANCHCODE , this.xmlManager);
			if(nodeBranch != null)
				this._branchCode = nodeBranch.InnerText;
			
			XmlNode nodeAccount = node.SelectSingleNode(US_X_ACCOUNTBASE + XML_PATH_SEPARATOR + US_X_ACCOUNT11 , this.xmlManager);
			if(nodeAccount != null)
				this._account11 = nodeAccount.InnerText;

			XmlNode nodeIsDefault = node.SelectSingleNode(US_X_ISDEFAULTBONDACCOUNT , this.xmlManager);
			if(nodeIsDefault != null)
			{
				// The comparison is case-sensitive. Only the exact text "true" sets the flag, and
				// any other text clears it.
				if(nodeIsDefault.InnerText == TRUE_STRING)
					this._isDefault = true;
				else
					this._isDefault = false;
			}
			
			XmlNode nodeAdequacyClass = node.SelectSingleNode(US_X_BONDACCOUNTDATA + XML_PATH_SEPARATOR + US_X_ADEQUACYCLASS , this.xmlManager);
			if(nodeAdequacyClass != null)
				this._adequacyClass = Int32.Parse(nodeAdequacyClass.InnerText);

			XmlNode nodeMarginAccountDers = node.SelectSingleNode(US_X_MARGINACCOUNTDERS , this.xmlManager);
			// Every child node is passed on in document order. The list order follows the XML.
			if(nodeMarginAccountDers != null && nodeMarginAccountDers.ChildNodes.Count > 0)
			{
				foreach(XmlNode marginAccountDersNode in nodeMarginAccountDers.ChildNodes)
				{
					this._derivateAccounts.Add(new DerivateAccount(marginAccountDersNode));
				}
			}
			
			XmlNode nodeDossiers = node.SelectSingleNode(US_X_DOSSIERS , this.xmlManager);
			if(nodeDossiers != null && nodeDossiers.ChildNodes.Count > 0)
			{
				foreach(XmlNode dossierNode in nodeDossiers.ChildNodes)
				{
					this._dossiers.Add(new Dossier(dossierNode));
				}
			}
			
			XmlNode nodeMifidServices = node.SelectSingleNode(US_X_MIFIDSERVICES , this.xmlManager);
			if(nodeMifidServices != null && nodeMifidServices.ChildNodes.Count > 0)
			{
				foreach(XmlNode mifidNode in nodeMifidServices.ChildNodes)
				{
					this._mifids.Add(new MifidService(mifidNode));
				}
			}
		}
		#endregion
		#region Public
		/// <summary>
		/// Gets the Dossier according with the id provided as parameter.
		/// </summary>
		/// <param name="idDossier">Id of the Dossier</param>
		/// <returns>Dossier object if exist, null otherwise.</returns>
		public Dossier GetDossier(string idDossier)
		{
            // String == is an ordinal, case-sensitive comparison. The first match wins.
            foreach (Dossier dossier in _dossiers)
                if (dossier.IdDossier == idDossier)
                    return dossier;

            return null;
		}

		/// <summary>
		/// Gets the MifidService according with the id provided as parameter.
		/// </summary>
		/// <param name="idService">Id of the MifidService</param>
		/// <returns>MifidService object if exist, null otherwise.</returns>
        public MifidService GetMifidService(string idService)
        {
            foreach (MifidService service in _mifids)
                if (service.ServiceId == idService)
                    return service;

            return null;
		}
 
		private string MaskAccount(string str2Mask)
		{
			// Input shorter than 13 characters is replaced entirely by X's, so short values never
			// leak. Longer input keeps its length, and only characters 4 and 5 are masked. For
			// example, "0123456789012" becomes "0123XX6789012".
			if(str2Mask.Length < 13)
                str2Mask = "XXXXXXXXXXXXX";
			
			return str2Mask.Substring(0, 4) + "XX" + str2Mask.Substring(6);
		}

        /// <summary>
        /// Gets a value that indicates whether this bond account is equal to another one.
        /// </summary>
        /// <param name="other">Bond account to compare with this.</param>
        /// <returns>true if the specified account equals this account; false otherwise.</returns>
        public bool Equals(BondAccount other)
        {
            // Identity is the bond account id alone. Two accounts with empty ids compare equal,
            // and other must not be null.
            return other._idBondAccount == this._idBondAccount;
        }

		/// <summary>
		/// Returns a string that represents the current BondAccount.
		/// </summary>
		/// <returns>A string that represents the current BondAccount.</returns>
		public override string ToString()
		{
			// The masked branch code plus account number. The concatenation is never null, so
			// MaskAccount always gets a string.
			return MaskAccount(this._branchCode + this._account11);
		}
		#endregion
	}
}
