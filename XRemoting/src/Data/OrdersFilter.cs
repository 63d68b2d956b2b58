/*
 * Carries the criteria for an order search as plain settable properties: identifiers, flags and
 * free-text selectors, a date range and a page number. Nothing is validated, defaulted from other
 * fields or combined here. Each setter stores its value as given, and the getter returns that same
 * value.
 */
using System;

namespace XRemoting.Data
{
    public class OrdersFilter
    {
        /// <summary>
        /// String criteria start null, not empty, until set.
        /// </summary>
        private string _idBondAccount;
        private string _idDossier;
        private string _idCashAccount;
        private string _idDerivateAccount;
        private string _derivateCustomerCode;
        /// <summary>
        /// Flag criteria start false.
        /// </summary>
        private bool onlyMyCode;
        
        
        private string _orderCode;
        private string _searchOrderStatus;
        private string _searchOrderType;
        /// <summary>
        /// Starts at the enum's zero value until set.
        /// </summary>
        private OperationTypeEnum _operationType;
        private bool _shortOrder;
        private bool _leverageOrder;
        private string _valorizationMode;
        private string _valorizationCurrency;
        private string _valorizationAfterHour;
        private string _positionStatus;
        private string _currencyType;
        private string _viewType;
        private string _market;
        private string _instrumentText;
        private string _instrumentType;
        private string _macroGroup;
        private string _family;
        private string _subFamily;
        private string _classId;
        /// <summary>
        /// Both dates come from separate DateTime.Now calls in the constructor. They therefore
        /// carry the current time of day rather than midnight, and DateTo can be a few ticks later
        /// than DateFrom.
        /// </summary>
        private DateTime _dateFrom;
        private DateTime _dateTo;
        /// <summary>
        /// Starts at 1; the setter accepts any int, including 0 or negative values.
        /// </summary>
        private int _pageNumber = 1;

        public OrdersFilter() 
        {
            _dateFrom = DateTime.Now;
            _dateTo = DateTime.Now;
        }

        public string IdBondAccount
        {
            get
            {
                return _idBondAccount;
            }
            set
            {
                _idBondAccount = value;
            }
        }

        public string IdDossier
        {
            get
            {
                return _idDossier;
            }
            set
            {
                _idDossier = value;
            }
        }

        public string IdCashAccount
        {
            get
            {
                return _idCashAccount;
            }
            set
            {
                _idCashAccount = value;
            }
        }

        public string IdDerivateAccount
        {
            get
            {
                return _idDerivateAccount;
            }
            set
            {
                _idDerivateAccount = value;
            }
        }

        public string DerivateCustomerCode
        {
            get
            {
                return _derivateCustomerCode;
            }
            set
            {
                _derivateCustomerCode = value;
            }
        }

        public bool OnlyMyCode
        {
            get
            {
                return onlyMyCode;
            }
            set
            {
                onlyMyCode = value;
            }
        }

        public OperationTypeEnum OperationType
        {
            get
            {
                return _operationType;
            }
            set
            {
                _operationType = value;
            }
        }

        public bool ShortOrder
        {
            get
            {
                return _shortOrder;
            }
            set
            {
                _shortOrder = value;
            }
        }

        public bool LeverageOrder
        {
            get
            {
                return _leverageOrder;
            }
            set
            {
                _leverageOrder = value;
            }
        }

        public string OrderCode
        {
            get
            {
                return _orderCode;
            }
            set
            {
                _orderCode = value;
            }
        }

        public string SearchOrderStatus
        {
            get 
            {
                return _searchOrderStatus;
            }
            set 
            {
                _searchOrderStatus = value;
            }
        }

        public string SearchOrderType
        {
            get 
            {
                return _searchOrderType;
            }
            set 
            {
                _searchOrderType = value;
            }
        }
        public string ValorizationMode
        {
            get
            {
                return _valorizationMode;
            }
            set
            {
                _valorizationMode = value;
            }
        }

        public string ValorizationCurrency
        {
            get
            {
                return _valorizationCurrency;
            }
            set
            {
                _valorizationCurrency = value;
            }
        }

        public string ValorizationAfterHour
        {
            get
            {
                return _valorizationAfterHour;
            }
            set
            {
                _valorizationAfterHour = value;
            }
        }

        public string PositionStatus
        {
            get
            {
                return _positionStatus;
            }
            set
            {
                _positionStatus = value;
            }
        }

        public string CurrencyType
        {
            get
            {
                return _currencyType;
            }
            set
            {
                _currencyType = value;
            }
        }

        public string ViewType
        {
            get
            {
                return _viewType;
            }
            set
            {
                _viewType = value;
            }
        }

        public string Market
        {
            get
            {
                return _market;
            }
            set
            {
                _market = value;
            }
        }

        public string InstrumentText
        {
            get
            {
                return _instrumentText;
            }
            set
            {
                _instrumentText = value;
            }
        }

        public string InstrumentType
        {
            get
            {
                return _instrumentType;
            }
            set
            {
                _instrumentType = value;
            }
        }

        public string MacroGroup
        {
            get
            {
                return _macroGroup;
            }
            set
            {
                _macroGroup = value;
            }
        }

        public string Family
        {
            get
            {
                return _family;
            }
            set
            {
                _family = value;
            }
        }

        public string SubFamily
        {
            get
            {
                return _subFamily;
            }
            set
            {
                _subFamily = value;
            }
        }

        public string ClassId
        {
            get
            {
                return _classId;
            }
            set
            {
                _classId = value;
            }
        }

        /// <summary>
        /// No check keeps DateFrom at or before DateTo.
        /// </summary>
        public DateTime DateFrom
        {
            get
            {
                return _dateFrom;
            }
            set
            {
                _dateFrom = value;
            }
        }

        public DateTime DateTo
        {
            get
            {
                return _dateTo;
            }
            set
            {
                _dateTo = value;
            }
        }

        public int PageNumber
        {
            get
            {
                return _pageNumber;
            }
            set
            {
                _pageNumber = value;
            }
        }

    }
}
