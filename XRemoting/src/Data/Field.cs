/*
 * Defines the base of a named row field, which holds its value as an object together with key,
 * internal and push-service details, and a date-time field built on that base. Content starts null
 * and is filled by a subclass's SetContent, which parses a text representation. The GetAs methods
 * return the content directly when the field's runtime type matches the requested type. Otherwise
 * they cut the value out of ToString's "Name=value;" text and parse it. DateTimeField records
 * whether its text held only a time, and its ToString picks the time, date or full format from
 * that flag and the time of day.
 */
using System;
using XRemoting.Push;
using XRemoting.XInfo;
using XRemoting.Snapshot;

namespace XRemoting.Data
{
    /// <summary>
    /// Named, typed field of a row. Content stays null until it is set. The GetAs methods convert
    /// from other field types through the value text of ToString.
    /// </summary>
    public abstract class Field : ICloneable
    {

        private readonly ContainedTypes containedType;
        private readonly PushInfo fieldPushInfo;
        private readonly string name;
        private readonly bool isKey;
        private readonly bool isInternal;
        protected object content;

        internal abstract void SetContent(string contentRappresentation);

        internal Field(string nameParam, bool isKeyParam, bool isInternalParam, ContainedTypes containedTypeParam)
        {
            containedType = containedTypeParam;
            isKey = isKeyParam;
            name = nameParam;
            isInternal = isInternalParam;
            // A field built without push details still gets a PushInfo, with NoService and a null
            // tag, so FieldPushInfo is never null.
            fieldPushInfo = new PushInfo(SupportedClientServices.NoService, null);
        }

        internal Field(string nameParam, bool isKeyParam, bool isInternalParam, ContainedTypes containedTypeParam, 
            SupportedClientServices pushService, string pushTag)
        {
            containedType = containedTypeParam;
            isKey = isKeyParam;
            name = nameParam;
            isInternal = isInternalParam;
            fieldPushInfo = new PushInfo(pushService, pushTag);
        }

        #region Properties
        public ContainedTypes ContainedType
        {
            get
            {
                return containedType;
            }
        }
        
        public string Name
        {
            get
            {
                return name;
            }
        }
        
        public object Content
        {
            get
            {
                return content;
            }
        }

        public bool IsKey
        {
            get
            {
                return isKey;
            }
        }

        public bool IsInternal
        {
            get
            { 
                return isInternal;
            }
        }

        internal PushInfo FieldPushInfo
        {
            get
            {
                return fieldPushInfo;
            }
        }


        /// <summary>
        /// Ritorna true se il campo non ha contenuto.
        /// </summary>
        public bool IsNull
        {
            get 
            {
                return content == null;
            }
        }
        #endregion

        public override string ToString()
        {
            if(content == null)
                return string.Format("{0}={1};", Name, "<Null>");
            return string.Format("{0}={1};", Name, content);
        }

        public string GetAsString()
        {
            // The exact runtime type is compared, so a type derived from StringField takes the
            // text path below instead of the direct cast.
            if (GetType() == typeof(StringField))
                return (string)content;
            // For other field types this returns the value as that type's ToString prints it, for
            // example a DateTimeField's formatted date. With no content the result is null.
            return GetValueText();
        }

        public DateTime GetAsDateTime()
        {
            if (GetType() == typeof(DateTimeField))
                return (DateTime)content;
            return DateTime.Parse(GetValueText(), XInfoCulture.DateTimeFormat);
        }

        public int GetAsInt()
        {
            // On an IntField, null content makes this unboxing throw NullReferenceException. On
            // other types, GetValueText returns null and Int32.Parse throws ArgumentNullException.
            if (GetType() == typeof(IntField))
                return (int)content;
            return Int32.Parse(GetValueText());
        }

        public double GetAsDouble()
        {
            if (GetType() == typeof(DoubleField))
                return (double)content;
            // The text must follow XInfoCulture's number format, for example its decimal
            // separator.
            return Double.Parse(GetValueText(), XInfoCulture.NumberFormat);
        }

        public bool GetAsBool()
        {
            if (GetType() == typeof(BooleanField))
                return (bool)content;
            throw new InvalidCastException("Only BooleanField value can be getted as bool");
        }      

        /// <summary>
        /// The value part of ToString's "Name=value;" text, or null when there is no content.
        /// </summary>
        private string GetValueText()
        {
            // The null check comes first because ToString would otherwise hand back the "<Null>"
            // marker as the value. Example: Name "Qty" (length 3) with content 5 gives "Qty=5;"
            // (length 6). The cut then starts at index 4 and takes 6 - 3 - 2 = 1 character, which
            // is "5".
            if (content == null)
                return null;
            string text = ToString();
            return text.Substring(Name.Length + 1, text.Length - Name.Length - 2);
        }

        #region ICloneable Members
        
        public abstract object Clone();
        #endregion

    }

    public class DateTimeField : Field
    {
        /// <summary>
        /// Stays false until SetContent(string) sees text without a date separator.
        /// SetContent(DateTime) leaves the flag unchanged, so a field loaded that way keeps the
        /// previous setting.
        /// </summary>
        private bool isOnlyTime;

        public DateTimeField(string nameParam, bool isKeyParam, bool isInternalParam, 
            ContainedTypes containedTypeParam, SupportedClientServices pushService, string pushTag) :
            base(nameParam, isKeyParam, isInternalParam, containedTypeParam, pushService, pushTag)
        {
        }

        public DateTimeField(string nameParam, bool isKeyParam, bool isInternalParam,
            ContainedTypes containedTypeParam) : 
            base(nameParam, isKeyParam, isInternalParam, containedTypeParam)
        {
        }

        #region Properties

        public bool IsOnlyTime
        {
            get
            {
                return isOnlyTime;
            }
        }

        public bool IsOnlyDate
        {
            get
            {
                // Exactly midnight counts as date-only: a time of day of 00:00:00 gives true,
                // while 00:00:01 gives false. With null content the cast in GetContent throws;
                // ToString checks content before it reaches here.
                if (!isOnlyTime)
                {
                    DateTime value = GetContent();
                    return value.TimeOfDay.Equals(TimeSpan.Zero);
                }
                else
                    return false;
            }
        }

        #endregion

        #region Methods
        public DateTime GetContent()
        {
            return (DateTime)content;
        }

        public TimeSpan GetTime()
        {
            return GetContent().TimeOfDay;
        }

        internal override void SetContent(string contentRappresentation)
        {
            // Null or empty text leaves both content and isOnlyTime as they were, so an earlier
            // value survives.
            if (string.IsNullOrEmpty(contentRappresentation))
                return;
            DateTime loadDateTime;
            // Text containing the culture's date separator is treated as a date, and a parse
            // failure clears content instead of throwing.
            if (contentRappresentation.Contains(XInfoCulture.DateTimeFormat.DateSeparator))
            {
                isOnlyTime = false;
                if (XInfoCulture.IsDate(contentRappresentation, out loadDateTime))
                {
                    content = loadDateTime;
                    return;
                }
                content = null;
                return;
            }

            // Set before parsing, so this stays true even when parsing then fails and content
            // becomes null.
            isOnlyTime = true;
            //TIME => YYYYMMDDHHMMSS
            if (contentRappresentation.Length == 14)
            {
                // Fourteen characters are read as year (0-3), month (4-5), day (6-7), hour (8-9),
                // minute (10-11) and second (12-13). Unlike the other branches, which set null,
                // this one throws: FormatException from Int32.Parse for non-digit text, and
                // ArgumentOutOfRangeException from the DateTime constructor for out-of-range
                // parts. The flag above stays true, so ToString prints only the time part.
                loadDateTime = new DateTime(
                    Int32.Parse(contentRappresentation.Substring(0, 4)),
                    Int32.Parse(contentRappresentation.Substring(4, 2)),
                    Int32.Parse(contentRappresentation.Substring(6, 2)),
                    Int32.Parse(contentRappresentation.Substring(8, 2)),
                    Int32.Parse(contentRappresentation.Substring(10, 2)),
                    Int32.Parse(contentRappresentation.Substring(12, 2)));
                content = loadDateTime;
                return;
            }

            // Text of any other length without a date separator is tried with XInfoCulture.IsDate,
            // and a failure sets content to null.
            if (XInfoCulture.IsDate(contentRappresentation, out loadDateTime))
            {
                content = loadDateTime;
                return;
            }

            content = null;
            return;
        }

        internal void SetContent(DateTime contentParam)
        {
            content = contentParam;
        }
        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            // The clone copies the content and isOnlyTime, so it prints and reports IsOnlyDate
            // exactly as the original does.
            DateTimeField clone = new DateTimeField(Name, IsKey, IsInternal, ContainedType, FieldPushInfo.Service, FieldPushInfo.Tag);
            clone.content = content;
            clone.isOnlyTime = isOnlyTime;
            return clone;
        }
        #endregion

        public override string ToString()
        {
            if (content == null)
                return string.Format("{0}={1};", Name, "<Null>");
            // Checks run in this order: only-time text prints the short time; otherwise a nonzero
            // time of day prints the full date string, and midnight prints the short date.
            if (isOnlyTime)
                return string.Format("{0}={1};", Name, XInfoCulture.GetShortStringTime(GetContent()));
            if (!IsOnlyDate)
                return string.Format("{0}={1};", Name, XInfoCulture.GetStringDate(GetContent()));
            return string.Format("{0}={1};", Name, XInfoCulture.GetShortStringDate(GetContent()));
        }
    }
}
