using System;
using System.Collections.Generic;
using XRemoting.Push;
using XRemoting.Snapshot;
using XRemoting.Data;
using XRemoting.Commons;

namespace XRemoting.Flow
{
    /////////////////////////////////////////////////////////////////
    /// 
    /// <summary>Represents a Push subscription to send to <see cref="PushClient"/>.</summary>
    /// 
    /////////////////////////////////////////////////////////////////
    /// <remarks>
    ///     <para>The <see cref="Subscription"/> object holds the following information:</para>
    ///     <para>the subscription <see cref="Type"/> and the <see cref="UpdateMode"/>.</para> 
    ///     <para>Every time the user enters an <see cref="InstrumentKey"/>, the XRemoting objects create subscriptions
    ///     (that is, instances of this class) based on the above parameters.</para>
    ///     <para>A subscription object is always linked to a <see cref="MessageQueue"/> that is created 
    ///     by XRemoting objects and populated with <see cref="Message"/> objects by a <see cref="LiveDataServer"/>.
    ///     Finally, <see cref="UpdateMode"/> represents the Push rate (that is, how ofter LiveDataServer sends messages to queue).</para>
    /// </remarks>
    public class Subscription
    {
        private SubscriptionType type;
        private readonly SubscribeUpdateModes updateMode;
        private SnapshotResponse snapshot;
        private readonly List<InstrumentKey> instruments;
        private readonly MessageQueue queue;
        private readonly Guid id;
        private readonly List<Field> fieldsStructure;
        private readonly AdditionalSubscriptionParameters additionalParameters;
        private readonly OrdersFilter ordersFilterParameters;
        private readonly SearchFilter searchFilterParameters;


        #region Costructors
        /// <summary>
        /// Initializes a new instance of Subscription
        /// </summary>
        /// <param name="typeParam">Subscription type.</param>
        /// <param name="updateModeParam">Update mode.</param>
        /// <param name="queueParam">Push queue.</param>
        internal Subscription(SubscriptionType typeParam, SubscribeUpdateModes updateModeParam, MessageQueue queueParam) : 
            this (typeParam, updateModeParam, null, queueParam, null, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of Subscription, spefyfing instruments
        /// and additional parameters
        /// </summary>
        /// <param name="typeParam">Subscription type.</param>
        /// <param name="updateModeParam">Update Mode (at what frequency to refresh)</param>
        /// <param name="instrumentsParam">List of instruments to subscribe</param>
        /// <param name="queueParam">Output queue for updates</param>
        /// <param name="additionalParametersParam">Additional parameters</param>
        internal Subscription(SubscriptionType typeParam, SubscribeUpdateModes updateModeParam, IEnumerable<InstrumentKey> instrumentsParam,
            MessageQueue queueParam, AdditionalSubscriptionParameters additionalParametersParam) : 
            this (typeParam, updateModeParam, instrumentsParam, queueParam, additionalParametersParam, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of Subscription, specifying Orders Filter
        /// (this is the special constructor for "Orders" subscriptions)
        /// </summary>
        /// <param name="typeParam">Subscription type.</param>
        /// <param name="updateModeParam">Update Mode (at what frequency to refresh)</param>        
        /// <param name="queueParam">Output queue for updates</param>
        /// <param name="ordersFilterParam">Orders Filter object</param>
        internal Subscription(SubscriptionType typeParam, SubscribeUpdateModes updateModeParam, MessageQueue queueParam, OrdersFilter ordersFilterParam) : 
            this (typeParam, updateModeParam, null, queueParam, null, ordersFilterParam, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of Subscription, specifying Search Filter
        /// (this is the special constructor for "Securities" subscriptions)
        /// </summary>
        /// <param name="typeParam">Subscription type.</param>
        /// <param name="updateModeParam">Update Mode (at what frequency to refresh)</param>        
        /// <param name="queueParam">Output queue for updates</param>
        /// <param name="searchFilterParam">SearchFilter object</param>
        internal Subscription(SubscriptionType typeParam, SubscribeUpdateModes updateModeParam, MessageQueue queueParam, SearchFilter searchFilterParam) :
            this(typeParam, updateModeParam, null, queueParam, null, null, searchFilterParam)
        {
        }

        /// <summary>
        /// Initializes a new instance of Subscription, spefyfing instruments,
        /// and additional parameters and also ORDERS filter or SEARCH filter
        /// (this is the constructor that all the others call)
        /// </summary>
        /// <param name="typeParam">Subscription type.</param>
        /// <param name="updateModeParam">Update Mode (at what frequency to refresh)</param>
        /// <param name="instrumentsParam">List of instruments to subscribe</param>
        /// <param name="queueParam">Output queue for updates</param>
        /// <param name="additionalParametersParam">Additional parameters</param>
        /// <param name="ordersFilterParam">Orders Filter object</param>
        /// <param name="searchFilterParam">SearchFilter object</param>
        internal Subscription(SubscriptionType typeParam, SubscribeUpdateModes updateModeParam, IEnumerable<InstrumentKey> instrumentsParam,
            MessageQueue queueParam, AdditionalSubscriptionParameters additionalParametersParam, OrdersFilter ordersFilterParam, SearchFilter searchFilterParam)
        {
            // A fresh Guid per instance, so two subscriptions with identical parameters still have
            // distinct identities.
            id = Guid.NewGuid();
            type = typeParam;
            updateMode = updateModeParam;
            // The queue is the only mandatory argument; every other reference parameter may be
            // null.
            if (queueParam == null)
                throw new ArgumentNullException("queueParam");
            queue = queueParam;
            // A null instrument list becomes an empty list, so Instruments is never null.
            // Otherwise the caller's sequence is copied, so later changes to it do not reach this
            // subscription.
            if (instrumentsParam == null)
                instruments = new List<InstrumentKey>();
            else
                instruments = new List<InstrumentKey>(instrumentsParam);
            additionalParameters = additionalParametersParam;
            ordersFilterParameters = ordersFilterParam;
            searchFilterParameters = searchFilterParam;

            // Default key fields are added before any snapshot arrives.
            // CreateSnapshotFieldStructure only appends, so these six always come first in the
            // structure.
            fieldsStructure = new List<Field>();

            //
            // In here I create the default structure of fields. Once the snapshot is obtained the real structure will be completed.
            //
            FieldsStructure.Add(new StringField("StockCode", true, true, ContainedTypes.TXT));
            FieldsStructure.Add(new StringField("MarketCode", true, true, ContainedTypes.TXT));
            FieldsStructure.Add(new StringField("PushCode", true, true, ContainedTypes.TXT));
            FieldsStructure.Add(new StringField("InfoProfile", true, true, ContainedTypes.TXT));
            // IsPushEnabled is a boolean field even though its contained type is INT.
            FieldsStructure.Add(new BooleanField("IsPushEnabled", true, true, ContainedTypes.INT));
            FieldsStructure.Add(new IntField("BookLevels", true, true, ContainedTypes.INT));
        }

        #endregion
        #region Public Properties
        /// <summary>
        /// Gets subscription type.
        /// </summary>
        public SubscriptionType Type
        {
            get
            {
                // Type is not readonly, because ForceSubscriptionType can change it after
                // construction.
                return type;
            }
        }

        /// <summary>
        /// Gets update mode.
        /// </summary>
        public SubscribeUpdateModes UpdateMode
        {
            get
            {
                return updateMode;
            }
        }

        /// <summary>
        /// Gets subscribed instruments.
        /// </summary>
        public List<InstrumentKey> Instruments
        {
            get
            {
                return instruments;
            }
        }

        /// <summary>
        /// Gets the output queue for updates.
        /// </summary>
        public MessageQueue Queue
        {
            get
            {
                return queue;
            }
        }

        /// <summary>
        /// Gets subscription identifier.
        /// </summary>
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Gets or sets the snapshot; setting it completes the fields structure.
        /// </summary>
        internal SnapshotResponse Snapshot
        {
            get
            {
                return snapshot;
            }
            set
            {
                // Assigning a snapshot appends its columns to FieldsStructure. Assigning a second
                // time appends again without removing the earlier columns, and assigning null
                // throws when the loop reads Columns.
                snapshot = value;
                CreateSnapshotFieldStructure();
            }
        }

        /// <summary>
        /// Gets the structure of fields.
        /// </summary>
        internal List<Field> FieldsStructure
        {
            get
            {
                return fieldsStructure;
            }
        }

        /// <summary>
        /// Gets additional parameters.
        /// </summary>
        public AdditionalSubscriptionParameters AdditionalParameters
        {
            get
            {
                return additionalParameters;
            }
        }

        /// <summary>
        /// Gets Orders Filter parameters.
        /// </summary>
        public OrdersFilter OrdersFilterParameters
        {
            get
            {
                return ordersFilterParameters;
            }
        }

        /// <summary>
        /// Gets Search Filter parameters.
        /// </summary>
        public SearchFilter SearchFilterParameters
        {
            get
            {
                return searchFilterParameters;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a copy of the field in the structure with the given name, or null.
        /// </summary>
        /// <param name="dbIdentifier">Field name</param>
        internal Field GetFieldCopyByStructure(string dbIdentifier)
        {
            Field copy = null;
            // Only the first field with a matching name is returned, so a snapshot column named
            // like a default field is shadowed by the default. Name matching is case-sensitive.
            foreach (Field field in fieldsStructure)
            {
                if (field.Name == dbIdentifier)
                {
                    // The result is a clone, so callers can fill in values without touching the
                    // shared structure.
                    copy = (Field)field.Clone();
                    break;
                }
            }
            // Returns null when no field has that name.
            return copy;
        }

        /// <summary>
        /// Forces the subscription type.
        /// </summary>
        /// <param name="typeParam">Subscription type.</param>
        internal void ForceSubscriptionType(SubscriptionType typeParam)
        {
            // Changes only the type. The update mode, filters and field structure stay as they
            // were.
            type = typeParam;
        }

        /// <summary>
        /// Completes the fields structure using the snapshot columns.
        /// </summary>
        private void CreateSnapshotFieldStructure()
        {
            SupportedClientServices service;
            string pushTag;
            // Columns are appended in snapshot order, after the default fields.
            foreach (Column column in snapshot.Columns)
            {
                // Both values are reset on every column, so a column without a service never
                // inherits the previous column's service or push tag.
                service = SupportedClientServices.NoService;
                pushTag = null;
                if (!string.IsNullOrEmpty(column.Service))
                {
                    // Parsing ignores case. A service name that is not a SupportedClientServices
                    // member throws ArgumentException and stops the loop, leaving the structure
                    // partly filled.
                    service = (SupportedClientServices)Enum.Parse(typeof(SupportedClientServices), column.Service, true);
                    // The push tag is taken only when a service is present; otherwise it stays
                    // null.
                    pushTag = column.PushTag;
                }
                switch (column.Type)
                {
                    case ContainedTypes.DSC:
                    case ContainedTypes.TXT:
                    case ContainedTypes.TXTM424:
                    case ContainedTypes.TXTM427:
                    case ContainedTypes.TND:
                    case ContainedTypes.RSK:
                        FieldsStructure.Add(new StringField(column.DbIdentifier, false, false, column.Type, service, pushTag));
                        break;
                    case ContainedTypes.PRC:
                    case ContainedTypes.VAR:
                    case ContainedTypes.CUR:
                    case ContainedTypes.TCK:
                        FieldsStructure.Add(new DoubleField(column.DbIdentifier, false, false, column.Type, service, pushTag));
                        break;
                    case ContainedTypes.INT:
                        FieldsStructure.Add(new IntField(column.DbIdentifier, false, false, column.Type, service, pushTag));
                        break;
                    case ContainedTypes.DTE:
                    case ContainedTypes.DBDATE:
                    case ContainedTypes.DBTIME:
                    case ContainedTypes.DBDATETIME:
                        FieldsStructure.Add(new DateTimeField(column.DbIdentifier, false, false, column.Type, service, pushTag));
                        break;
                    // Placeholder and FCK columns get no field at all, so looking them up by name
                    // returns null.
                    case ContainedTypes.EMPTY:
                    case ContainedTypes.EMPTY_ANAG:
                    case ContainedTypes.EMPTY_CURR:
                    case ContainedTypes.FCK:
                        break;
                    // Any unlisted type falls back to a string field, so new contained types still
                    // produce a field.
                    default:
                        FieldsStructure.Add(new StringField(column.DbIdentifier, false, false, column.Type, service, pushTag));
                        break;
                }
            }
        }
        #endregion
    }
}
