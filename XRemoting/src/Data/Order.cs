/*
 * Holds one order's inputs and its server-side state. Three constructors cover a cash order tied
 * to a bond account, dossier and MiFID service; a derivative order tied to a derivative account;
 * and an order known only by its code. Accounts are checked against Session.UserStateInfo, and the
 * dossier and MiFID service against the chosen bond account, so construction fails early on
 * objects outside the session. Messages added later raise ErrorLevel. The IsOrderReadyTo
 * properties combine that level with warning acceptance, the prepared id and the order code to
 * gate insert, modify and delete.
 */
using System;
using System.Collections.Generic;
using XRemoting.Snapshot;
using XRemoting.XInfo;


namespace XRemoting.Data
{
    public class Order
    {
        #region Members
        private readonly InstrumentKey _instrument;
        private readonly BondAccount _bondAccount;
        private readonly Dossier _dossier;
        private readonly DerivateAccount _derivateAccount;
        private double _price;
        private double _quantity;
        private PhaseType _phase;
        private OrderSignType _sign;
        private OrderParameters _parameter;
        private int _parameterMinQuantity;
        private int _parameterViewQuantity;
        private bool _isLeverageOrder;
        private readonly MifidService _mifidService;
        private string _preparedOrderId;
        private bool _isWarningAccepted;
        /// <summary>
        /// Starts at Undefined, which no ready check accepts. Only AddMessage or the internal
        /// setter change it.
        /// </summary>
        private ErrorLevelType _errorLevel = ErrorLevelType.Undefined;
        private string _orderCode;
        private List<string> _orderSummary = new List<string>();
        private readonly List<OrderMessage> _messages = new List<OrderMessage>();
        private DateTime _validUntil;
        #endregion

        #region Constructor
        public Order(InstrumentKey cashInstrumentKey, BondAccount bondAccount,
            Dossier dossier, MifidService mifidService)
        {
            if (cashInstrumentKey == null)
                throw new ArgumentNullException("cashInstrumentKey");
            _instrument = cashInstrumentKey;
            if (!Session.UserStateInfo.BondAccounts.Contains(bondAccount))
                throw new ApplicationException("Bond account is not valid");
            _bondAccount = bondAccount;
            // These checks read the BondAccount property, so _bondAccount must be assigned first;
            // in the other order they would dereference null.
            if (!BondAccount.Dossiers.Contains(dossier))
                throw new ApplicationException("Dossier is not valid");
            _dossier = dossier;
            if (!BondAccount.Mifids.Contains(mifidService))
                throw new ApplicationException("Mifid Service is invalid");
            _mifidService = mifidService;
        }

        public Order(InstrumentKey derivativeInstrumentKey, DerivateAccount derivateAccount, 
            MifidService mifidService) 
        {
            if (derivativeInstrumentKey == null)
                throw new ArgumentNullException("derivativeInstrumentKey");
            _instrument = derivativeInstrumentKey;
            var hasFound = false;
            // The first session bond account whose derivative accounts contain this one becomes
            // the order's bond account, and the MiFID check below runs against that account.
            // _dossier stays null on this path.
            foreach (var bondAccount in Session.UserStateInfo.BondAccounts)
            {
                if (bondAccount.DerivateAccounts.Contains(derivateAccount))
                {
                    _bondAccount = bondAccount;
                    hasFound = true;
                    break;
                }
            }
            if (!hasFound)
                throw new ApplicationException("Derivative account invalid");
            _derivateAccount = derivateAccount;
            if (!BondAccount.Mifids.Contains(mifidService))
                throw new ApplicationException("Mifid Service is invalid");
            _mifidService = mifidService;
        }

        /// <summary>
        /// Used for an existing order. Only the code is set, so the instrument, accounts and MiFID
        /// service stay null, and IsOrderReadyToDelete is the only ready check that can pass
        /// without a prepared id. An empty code also throws ArgumentNullException.
        /// </summary>
        public Order(string orderCode)
        {
            if (string.IsNullOrEmpty(orderCode))
                throw new ArgumentNullException("orderCode");
            _orderCode = orderCode;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Returns or set the order Price;
        /// </summary>
        public double Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
            }
        }

        /// <summary>
        /// Returns or set the order Quantity;
        /// </summary>
        public double Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                // Zero and negative values are rejected here, so the zero that FormalCheck tests
                // for can only mean Quantity was never set.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "La quantità deve essere maggiore di 0");
                _quantity = value;
            }
        }

        /// <summary>
        /// Returns a string representing Order Type; 
        /// </summary>
        public OrderType OrderType
        {
            get 
            {
                // Derived from Price alone. A price of 0, the default, gives Market; any other
                // value, such as 12.5 or even -1, gives Limited.
                if (_price != 0)
                    return OrderType.Limited;
                else
                    return OrderType.Market;
            }
        }

        /// <summary>
        /// Returns order phase
        /// </summary>
        public PhaseType Phase
        {
            get
            {
                return _phase;
            }
            set
            {
                _phase = value;
            }
        }

        /// <summary>
        /// Returns order sign
        /// </summary>
        public OrderSignType Sign
        {
            get
            {
                return _sign;
            }
            set
            {
                _sign = value;
            }
        }

        /// <summary>
        /// Getter/setter of parameters order
        /// </summary>
        public OrderParameters Parameter
        {
            get
            {
                return _parameter;
            }
            set
            {
                _parameter = value;
            }
        }

        /// <summary>
        /// Getter/setter of parameters min quantity for order
        /// </summary>
        public int ParameterMinQuantity
        {
            get
            {
                return _parameterMinQuantity;
            }
            set
            {
                _parameterMinQuantity = value;
            }
        }

        /// <summary>
        /// Getter/setter of parameters view quantity for order
        /// </summary>
        public int ParameterViewQuantity
        {
            get
            {
                return _parameterViewQuantity;
            }
            set
            {
                _parameterViewQuantity = value;
            }
        }

        public bool IsLeverageOrder
        {
            get
            {
                return _isLeverageOrder;
            }
            set
            {
                _isLeverageOrder = value;
            }
        }

        public BondAccount BondAccount
        {
            get
            {
                return _bondAccount;
            }
        }

        public Dossier Dossier
        {
            get
            {
                return _dossier;
            }
        }

        public MifidService MifidService
        {
            get
            {
                return _mifidService;
            }
        }

        public DerivateAccount DerivateAccount
        {
            get
            {
                return _derivateAccount;
            }
        }

        public InstrumentKey Instrument
        {
            get
            {
                return _instrument;
            }
        }

        public string PreparedOrderId
        {
            get
            {
                return _preparedOrderId;
            }
            internal set
            {
                _preparedOrderId = value;
            }
        }

        public bool IsWarningAccepted
        {
            get
            {
                return _isWarningAccepted;
            }
        }

        public string OrderCode
        {
            get
            {
                return _orderCode;
            }
            internal set
            {
                _orderCode = value;
            }
        }

        /// <summary>
        /// Is true if order is ready for insert
        /// </summary>
        public bool IsOrderReadyToInsert
        {
            get
            {
                // Insert needs a prepared id and a level of Ready, or a level of Warning after
                // AcceptWarningMessage; any other level fails whatever else is set.
                return !string.IsNullOrEmpty(_preparedOrderId) && (_errorLevel == ErrorLevelType.Ready ||
                    (_errorLevel == ErrorLevelType.Warning && _isWarningAccepted));
            }
        }

        /// <summary>
        /// Is true if order is ready for modify
        /// </summary>
        public bool IsOrderReadyToModify
        {
            get
            {
                // Same rule as insert, plus an existing order code.
                return !string.IsNullOrEmpty(_preparedOrderId) && !string.IsNullOrEmpty(_orderCode) && (_errorLevel == ErrorLevelType.Ready ||
                    (_errorLevel == ErrorLevelType.Warning && _isWarningAccepted));
            }
        }

        /// <summary>
        /// Is true if order is ready for delete
        /// </summary>
        public bool IsOrderReadyToDelete
        {
            get
            {
                // Delete checks the order code and the level but not the prepared id.
                return !string.IsNullOrEmpty(_orderCode) && (_errorLevel == ErrorLevelType.Ready ||
                    (_errorLevel == ErrorLevelType.Warning && _isWarningAccepted));
            }
        }

        /// <summary>
        /// Returns or set the valid date of order 
        /// </summary>
        public DateTime ValidUntil
        {
            get 
            {
                return _validUntil;
            }
            set 
            {
                // Parameter must already be VSD when this is set, so set Parameter first.
                if (Parameter != OrderParameters.VSD)
                    throw new ApplicationException("Only order with VSD parameters can have validity date");
                // The bound is midnight at the start of tomorrow: a value later today is rejected,
                // and tomorrow at 00:00 passes.
                if (value < DateTime.Now.Date.AddDays(1))
                    throw new ArgumentOutOfRangeException("value", "ValidUntil values should be greater than today");
                _validUntil = value;
            }
        }

        /// <summary>
        /// Returns the error level of order 
        /// </summary>
        public ErrorLevelType ErrorLevel
        {
            get
            {
                return _errorLevel;
            }
            internal set
            {
                _errorLevel = value;
            }
        }

        /// <summary>
        /// Returns the messages of order 
        /// </summary>
        public List<OrderMessage> Message
        {
            get
            {
                // The live list is returned, so callers that change it bypass AddMessage and leave
                // ErrorLevel as it was.
                return _messages;
            }
        }

        /// <summary>
        /// Returns formal order summary 
        /// </summary>
        public List<string> OrderSummary
        {
            get
            {
                return _orderSummary;
            }
            internal set
            {
                // The setter replaces the list as a whole, so a reference taken earlier keeps the
                // old list.
                _orderSummary = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Method for validate warning messages of order 
        /// </summary>
        public void AcceptWarningMessage()
        {
            // Acceptance is allowed only when the level is exactly Warning. The flag stays true
            // afterwards, even across ResetMessage, because nothing in this class clears it.
            if (_errorLevel != ErrorLevelType.Warning)
                throw new ApplicationException("Operation not allowed. Order is not prepared or warnign message does not exist");
            _isWarningAccepted = true;
        }

        internal void FormalCheck()
        {
            if (_quantity == 0)
                throw new ArgumentException("Order quantity is mandatory");
            // Catches a Parameter changed away from VSD after ValidUntil was set, because the
            // setter checks only at the moment of assignment. An unset ValidUntil is
            // DateTime.MinValue and passes.
            if (ValidUntil > DateTime.MinValue && Parameter != OrderParameters.VSD)
                throw new ArgumentException("Valid Until date requires VSD parameter");
        }

        internal void AddMessage(OrderMessage message)
        {
            _messages.Add(message);
            // Keeps the most severe level seen, comparing ErrorLevelType by numeric value, so a
            // milder message never lowers it.
            if (message.ErrorLevel > _errorLevel)
                _errorLevel = message.ErrorLevel;
        }

        internal void ResetMessage()
        {
            // Only the list is cleared; ErrorLevel and warning acceptance keep their values.
            _messages.Clear();
        }
        #endregion
    }
}
