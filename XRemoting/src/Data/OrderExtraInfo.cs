/*
 * Fills the lists and the date range that order and portfolio screens offer as choices, by posting
 * FILL_COMBO forms to TradingExtraInfo.aspx through Session.BuildRequest. LoadValue runs three
 * posts in a fixed order: order-status lists with the date range, then portfolio lists, then the
 * macro groups. LoadFamilyProduct can then be called again with a narrower mode and codes to
 * refill the family, subfamily or class lists. Each answer is a name/value response whose values
 * are '|'-separated entries of '#'-separated parts, parsed by LoadKeyValue and LoadDate into the
 * private fields that the read-only properties expose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using XRemoting;
using XRemoting.Snapshot.IO;

namespace XRemoting.Data {
	public class OrderExtraInfo {
		/// <summary>
		/// Both dates hold the construction time until LoadDate replaces them with midnight of the
		/// dates the server sends.
		/// </summary>
		private DateTime _minDate = DateTime.Now;
		private DateTime _maxDate = DateTime.Now;
		/// <summary>
		/// The properties hand out these same list instances, and reloads clear and refill them in
		/// place, so a caller holding a list sees later reloads.
		/// </summary>
		private List<KeyValue> _markets = new List<KeyValue>();
		private List<KeyValue> _instruments = new List<KeyValue>();
		private List<KeyValue> _orderStatus = new List<KeyValue>();
		private List<KeyValue> _orderType = new List<KeyValue>();
		private List<KeyValue> _postionStatus = new List<KeyValue>();
		private List<KeyValue> _valorizationModes = new List<KeyValue>();
		private List<KeyValue> _valorizationCurrencies = new List<KeyValue>();
		private List<KeyValue> _afterhourModalities = new List<KeyValue>();
		private List<KeyValue> _currencyType = new List<KeyValue>();
		private List<KeyValue> _viewType = new List<KeyValue>();
		private List<KeyValue> _macroGroup = new List<KeyValue>();
		private List<KeyValue> _family = new List<KeyValue>();
		private List<KeyValue> _subFamily = new List<KeyValue>();
		private List<KeyValue> _classes = new List<KeyValue>();
		
		private const string FORM_REQUEST_TYPE = "TipoRichiesta";
		private const string FORM_ACTION = "action";
		private const string FORM_MARKET = "Market";
		private const string FORM_FAMILY_MACRO_GROUP = "FamilyMacroGroup";
		private const string FORM_FAMILY_CODE = "FamilyCode";
		private const string FORM_SUB_FAMILY = "SubFamily";

		public DateTime MinDate { get { return _minDate; } }
		public DateTime MaxDate { get { return _maxDate; } }
		public List<KeyValue> Markets { get { return _markets; } }
		public List<KeyValue> Instruments { get { return _instruments; } }
		public List<KeyValue> OrderStatus { get { return _orderStatus; } }
		public List<KeyValue> OrderType { get { return _orderType; } }
		public List<KeyValue> PostionStatus { get { return _postionStatus; } }
		public List<KeyValue> ValorizationModes { get { return _valorizationModes; } }
		public List<KeyValue> ValorizationCurrencies { get { return _valorizationCurrencies; } }
		public List<KeyValue> AfterhourModalities { get { return _afterhourModalities; } }
		public List<KeyValue> CurrencyType { get { return _currencyType; } }
		public List<KeyValue> ViewType { get { return _viewType; } }
		public List<KeyValue> MacroGroup { get { return _macroGroup; } }
		public List<KeyValue> Family { get { return _family; } }
		public List<KeyValue> SubFamily { get { return _subFamily; } }
		public List<KeyValue> Classes { get { return _classes; } }


		/// <summary>
		/// Session.Login creates the instance after a successful second login step; the constructor
		/// sends nothing, so the lists stay empty until LoadValue is called.
		/// </summary>
		internal OrderExtraInfo() {
		}

		public void LoadValue() {
			LoadOrderStatusValue();
			LoadPortfolioValue();
			LoadFamilyProduct(LoadFamilyModeEnum.MacroGroup, null, null, null, null);
		}

		/// <summary>
		/// Example: mode Family with marketCode "M1" and the other codes null posts
		/// TipoRichiesta=FILL_COMBO, action=profitlossfillfamily and Market=M1, then refills only
		/// the lists whose keys come back with a non-empty value.
		/// </summary>
		public void LoadFamilyProduct(LoadFamilyModeEnum actionType, String marketCode, String familyMacroGroup, String familyCode, String subFamilyCode) {
			NameValueCollection form = new NameValueCollection();
			form.Add(FORM_REQUEST_TYPE, "FILL_COMBO");
			// There is no default branch, so a value outside the four modes posts the form without
			// an action field.
			switch (actionType) {
				case LoadFamilyModeEnum.MacroGroup: form.Add(FORM_ACTION, "profitlossfillfamilymacrogroup"); break;
				case LoadFamilyModeEnum.Family: form.Add(FORM_ACTION, "profitlossfillfamily"); break;
				case LoadFamilyModeEnum.SubFamily: form.Add(FORM_ACTION, "profitlossfillsubfamily"); break;
				case LoadFamilyModeEnum.Classes: form.Add(FORM_ACTION, "profitlossfillclasses"); break;
			}
			// Null or empty codes are left out of the form entirely rather than sent as empty
			// fields.
			if (!String.IsNullOrEmpty(marketCode)) { form.Add(FORM_MARKET, marketCode); }
			if (!String.IsNullOrEmpty(familyMacroGroup)) { form.Add(FORM_FAMILY_MACRO_GROUP, familyMacroGroup); }
			if (!String.IsNullOrEmpty(familyCode)) { form.Add(FORM_FAMILY_CODE, familyCode); }
			if (!String.IsNullOrEmpty(subFamilyCode)) { form.Add(FORM_SUB_FAMILY, subFamilyCode); }
			XRemotingResponseCollection responses;
			responses = new XRemotingResponseCollection(Session.BuildRequest(Session.RelativePath + "/TradingExtraInfo.aspx", form).GetResponse());
			// Only the first response is checked; an Error response carries the server exception
			// in Data, which is thrown as is.
			if (responses[0].Type == ResponseContentTypes.Error) {
				throw (XRemotingServerException)responses[0].Data;
			}
			NameValueCollection keyValueResponse;
			keyValueResponse = responses[0].GetSimpleNameValueResponse();
			// A list is replaced only when its key holds a non-empty value, so lists missing from
			// this answer keep what earlier calls loaded.
			if (!String.IsNullOrEmpty(keyValueResponse["MACRO_GROUP"])) {
				LoadKeyValue(keyValueResponse["MACRO_GROUP"], _macroGroup);
			}
			if (!String.IsNullOrEmpty(keyValueResponse["FAMILY"])) {
				LoadKeyValue(keyValueResponse["FAMILY"], _family);
			}
			if (!String.IsNullOrEmpty(keyValueResponse["SUBFAMILY"])) {
				LoadKeyValue(keyValueResponse["SUBFAMILY"], _subFamily);
			}
			if (!String.IsNullOrEmpty(keyValueResponse["CLASSES"])) {
				LoadKeyValue(keyValueResponse["CLASSES"], _classes);
			}
		}

		/// <summary>
		/// Fills the market, instrument, order-status and order-type lists and the allowed date
		/// range from one orderstatusfillallcombo answer.
		/// </summary>
		private void LoadOrderStatusValue() {
			NameValueCollection form = new NameValueCollection();
			form.Add(FORM_REQUEST_TYPE, "FILL_COMBO");
			form.Add(FORM_ACTION, "orderstatusfillallcombo");

			XRemotingResponseCollection responses;
			responses = new XRemotingResponseCollection(Session.BuildRequest(Session.RelativePath + "/TradingExtraInfo.aspx", form).GetResponse());
			if (responses[0].Type == ResponseContentTypes.Error) {
				throw (XRemotingServerException)responses[0].Data;
			}
			NameValueCollection keyValueResponse;
			keyValueResponse = responses[0].GetSimpleNameValueResponse();
			// Unlike LoadFamilyProduct, these lists are cleared and refilled without a non-empty
			// check, so a key with an empty value leaves its list empty.
			LoadKeyValue(keyValueResponse["MARKET"], _markets);
			LoadKeyValue(keyValueResponse["INSTRUMENTS"], _instruments);
			LoadKeyValue(keyValueResponse["ORDER_STATUS"], _orderStatus);
			LoadKeyValue(keyValueResponse["ORDER_TYPE"], _orderType);
			LoadDate(keyValueResponse["DATE"]);
		}

		/// <summary>
		/// Fills the six portfolio lists from one profitlossfillallcombo answer; it does not touch
		/// the dates.
		/// </summary>
		private void LoadPortfolioValue() {
			NameValueCollection form = new NameValueCollection();
			form.Add(FORM_REQUEST_TYPE, "FILL_COMBO");
			form.Add(FORM_ACTION, "profitlossfillallcombo");

			XRemotingResponseCollection responses;
			responses = new XRemotingResponseCollection(Session.BuildRequest(Session.RelativePath + "/TradingExtraInfo.aspx", form).GetResponse());
			if (responses[0].Type == ResponseContentTypes.Error) {
				throw (XRemotingServerException)responses[0].Data;
			}
			NameValueCollection keyValueResponse;
			keyValueResponse = responses[0].GetSimpleNameValueResponse();
			LoadKeyValue(keyValueResponse["POSITION_STATUS"], _postionStatus);
			LoadKeyValue(keyValueResponse["VALORIZATION_MODES"], _valorizationModes);
			LoadKeyValue(keyValueResponse["VALORIZATION_CURRENCIES"], _valorizationCurrencies);
			LoadKeyValue(keyValueResponse["AFTERHOUR_MODALITIES"], _afterhourModalities);
			LoadKeyValue(keyValueResponse["CURRENCY_TYPE"], _currencyType);
			LoadKeyValue(keyValueResponse["VIEW_TYPE"], _viewType);
		}

		/// <summary>
		/// Parses entries separated by '|' and parts separated by '#'; the second part is passed to
		/// KeyValue first and the first part second. Example: "A#Alpha|B#Beta|" gives
		/// KeyValue("Alpha","A") and KeyValue("Beta","B"), the trailing '|' adds nothing, an entry
		/// without '#' is skipped and parts after the second are ignored.
		/// </summary>
		private void LoadKeyValue(String str2Parse, List<KeyValue> lst2Load) {
			// The list is emptied first, so every call replaces the whole content rather than
			// appending to it.
			lst2Load.Clear();
			String[] temp = str2Parse.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			String[] words;
			if (temp.Length > 0) {
				foreach(String str in temp) {
					words = str.Split("#".ToCharArray());
					if (words.Length >= 2) {
						lst2Load.Add(new KeyValue(words[1], words[0]));
					}
				}
			}
		}

		/// <summary>
		/// Reads the minimum date from the first '|' entry and the maximum from the second; each
		/// date is the first '#' part, read as four digits of year, two of month and two of day.
		/// </summary>
		private void LoadDate(String str2Parse) {
			String[] temp = str2Parse.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			String[] words;
			// With fewer than two entries both dates keep their previous values, and an entry with
			// fewer than two '#' parts leaves only its own date unchanged.
			if (temp.Length >= 2) {
				words = temp[0].Split("#".ToCharArray());
				if (words.Length >= 2) {
					_minDate = new DateTime(int.Parse(words[0].Substring(0, 4)), int.Parse(words[0].Substring(4, 2)), int.Parse(words[0].Substring(6, 2)));
				}
				words = temp[1].Split("#".ToCharArray());
				if (words.Length >= 2) {
					_maxDate = new DateTime(int.Parse(words[0].Substring(0, 4)), int.Parse(words[0].Substring(4, 2)), int.Parse(words[0].Substring(6, 2)));
				}
			}
		}
	}
}
