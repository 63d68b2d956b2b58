namespace XRemoting.Data
{
	using System;
	using System.Xml;

	/// <summary>
	/// Contains all informations related to single mifid service.
	/// For explanation on mifid service description and proper use <b>please consult the platform documentation</b>. 
	/// </summary>
    public class MifidService : IEquatable<MifidService>
	{
		#region Constant
		private const string XML_NODE_QUALIFIER = "pr";
        private const string XML_NODE_QUALIFIER_COMPLETE = XML_NODE_QUALIFIER + ":";
		private const string XML_PATH_SEPARATOR = "/";
		private const string TRUE_STRING = "true";
		private const string FALSE_STRING = "false";

		// xml helpers
		private const string US_CODICE = "CODICE";
		private const string US_MIFIDSERVICETYPEDETAIL = "MifidServiceTypeDetail";
		private const string US_MIFIDSERVICETYPEDETAILDESC = "MifidServiceTypeDetailDesc";
		private const string US_MIFIDIDOPERAZIONE = "MifidIdOperazione";

		private const string US_X_CODICE = XML_NODE_QUALIFIER_COMPLETE + US_CODICE;
		private const string US_X_MIFIDSERVICETYPEDETAIL = XML_NODE_QUALIFIER_COMPLETE + US_MIFIDSERVICETYPEDETAIL;
		private const string US_X_MIFIDSERVICETYPEDETAILDESC = XML_NODE_QUALIFIER_COMPLETE + US_MIFIDSERVICETYPEDETAILDESC;
		private const string US_X_MIFIDIDOPERAZIONE = XML_NODE_QUALIFIER_COMPLETE + US_MIFIDIDOPERAZIONE;
		#endregion
		#region Memebers
		private XmlNamespaceManager xmlManager;
		private bool _isConsulenza;
		#endregion
		#region Properties
		/// <summary>
		/// Gets the operation id.
		/// </summary>
		public string OperationId{get{return _operationId;}}
		/// <summary>
		/// Gets the service id.
		/// </summary>
		public string ServiceId{get{return _serviceId;}}
		/// <summary>
		/// Gets the mifid service description.
		/// </summary>
		public string Description{get{return _description;}}
		/// <summary>
		/// Gets a boolean value which indicates to proper use of the service since the consulenza (CO) or SemplInforma (SoinClie) are mutual excludent.
		/// </summary>
		internal bool IsConsulenza{get{return _isConsulenza;}}
		#endregion
		#region Member
		private string _operationId = "";
		private string _serviceId = "";
		private string _description = "";
		#endregion
		#region Constructor
		internal MifidService(XmlNode node)
		{
			this.xmlManager = new XmlNamespaceManager(node.OwnerDocument.NameTable);
			this.xmlManager.AddNamespace(XML_NODE_QUALIFIER, node.NamespaceURI);

			XmlNode zz = node.SelectSingleNode(US_X_CODICE , this.xmlManager);
			if(zz != null)
			{
				if(zz.InnerText.ToUpper().StartsWith("CO"))
					this._isConsulenza = true;
				else
					this._isConsulenza = false;
			}

			XmlNode nodoServiceType = node.SelectSingleNode(US_X_MIFIDSERVICETYPEDETAIL , this.xmlManager);
			if(nodoServiceType != null)
				this._serviceId = nodoServiceType.InnerText;

			XmlNode nodeIDOPerazione = node.SelectSingleNode(US_X_MIFIDIDOPERAZIONE , this.xmlManager);
			if(nodeIDOPerazione != null)
				this._operationId = nodeIDOPerazione.InnerText;

			XmlNode nodoServiceTypeDESC = node.SelectSingleNode(US_X_MIFIDSERVICETYPEDETAILDESC , this.xmlManager);
			if(nodoServiceTypeDESC != null)
				this._description = nodoServiceTypeDESC.InnerText;
		}
		#endregion
		#region Internal
		internal string GetValue()
		{
			return this._operationId + "|" + this._serviceId;
		}
		#endregion
		#region Public
		/// <summary>
		/// Gets a value that indicates whether this service is equal to another one.
		/// </summary>
		/// <param name="other">Service to compare with this.</param>
		/// <returns>true if the specified service equals this service; false otherwise.</returns>
		public bool Equals(MifidService other)
		{
			if (ReferenceEquals(null, other)) return false;
			return other._operationId == this._operationId && other._serviceId == this._serviceId;
		}

		/// <summary>
		/// Returns a string that represents the current MifidService.
		/// </summary>
		/// <returns>A string that represents the current MifidService.</returns>
		public override string ToString()
		{
			return this.Description;
		}
		#endregion
	}
}
