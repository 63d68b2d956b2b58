using System;
using System.Collections.Generic;
using System.Text;
using XRemoting.Commons;
using XRemoting.XInfo;

namespace XRemoting.Data
{
    /// <summary>
    /// <para>Objects of this class are exchanged through
    /// <see cref="MessageQueue"/> and are used to update
    /// displayed lists (MarketList).</para>
    /// <para>For example when every stock is
    /// updated a message is created here and sent through live data servers.</para>
    /// <para>You normally do not access this object from within 
    /// applications, except when using low level libraries for PUSH subscriptions.</para>
    /// </summary>
    public class Message : ICloneable
    {
        
        ///<summary>Fields in this message (both visible and internal)</summary>
        private FieldsCollection fields;
        
        ///<summary>Key fields in this message</summary>
        private FieldsCollection keyFields;

        /// <summary>Internal fields in this message</summary>
        private FieldsCollection internalFields;

        /// <summary>Type of message</summary>
        private readonly MessageTypes messageType;

        /// <summary>Identifier of snapshot associated with message</summary>
        private int snapshotID;
       
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Message class, with
        /// specified message type.
        ///</summary>
        ///<param name="type">Message type</param>
        internal Message(MessageTypes type) {
            this.messageType = type;
            this.fields = new FieldsCollection();
            this.keyFields = new FieldsCollection();
            this.internalFields = new FieldsCollection();
        }

        /// <summary>
        /// Initializes a new instance of the Message class, with
        /// message type and fields list.
        /// </summary>
        /// <param name="type">Message type</param>
        /// <param name="fieldsParam">List of fields</param>
        internal Message(MessageTypes type, IEnumerable<Field> fieldsParam) {
            this.messageType = type;
            this.fields = new FieldsCollection();
            this.keyFields = new FieldsCollection();
            this.internalFields = new FieldsCollection();

            // fieldsParam must not be null. Each list gets its own clone, so a key or internal
            // field in KeyFields is a separate object from its copy in Fields, and changing one
            // does not change the other.
            foreach (Field f in fieldsParam) {
                this.fields.Add((Field)f.Clone());
                if (f.IsKey)
                    this.keyFields.Add((Field)f.Clone());
                if (f.IsInternal) 
                    this.internalFields.Add((Field) f.Clone());
            }
        }
        #endregion
        
        #region Public Properties
        /// <summary>
        /// Gets message type (see <see cref="MessageTypes"/>)
        /// </summary>
        public MessageTypes MessageType {
            get {
                return this.messageType;
            }
        }

        /// <summary>
        /// Gets fields in this messages (both visible and internal ones)
        /// </summary>
        public FieldsCollection Fields {
            get {
                return fields;
            }
        }

        /// <summary>
        /// Gets key fields in this messages (both visible and internal ones)
        /// </summary>
        public FieldsCollection KeyFields {
            get {
                return keyFields;
            }
        }

        /// <summary>
        /// Gets internal fields in this messages
        /// </summary>
        public FieldsCollection InternalFields {
            get {
                return internalFields;
            }
        }

        /// <summary>
        /// Gets or sets snapshot identifier 
        /// </summary>
        public int SnapshotID {
            get {
                return snapshotID;
            }
            set {
                snapshotID = value;
            }
        }
        #endregion



        #region Public Methods

        /// <summary>
        /// Returns a string representing this message.
        /// </summary>
        public override string ToString() {
            StringBuilder output = new StringBuilder();
            // Output starts with the snapshot id and a semicolon, then every field's text with no
            // separator between them. For example, id 7 gives "7;" followed by the fields.
            output.Append(this.snapshotID).Append(';');
            foreach (Field field in this.fields) {
                output.Append(field.ToString());
            }
            return output.ToString();
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Clones this object
        /// </summary>
        public object Clone()
        {
            // The clone never copies snapshotID, so the copy always starts at 0.
            Message message = new Message(this.messageType);
            // Each collection is cloned on its own, so the copy stays independent of this
            // message's collections. How deep each clone goes is up to FieldsCollection.Clone.
            message.fields = (FieldsCollection)this.fields.Clone();
            message.internalFields = (FieldsCollection)this.internalFields.Clone();
            message.keyFields = (FieldsCollection)this.keyFields.Clone();
            return message;
        }

        #endregion
    }        
}
