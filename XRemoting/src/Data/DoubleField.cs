/*
 * A Field that holds a double, parsed from text through XInfoCulture, with cloning and a
 * "Name=value;" text form; text that does not parse is stored as null and printed as "<Null>".
 */
using System;
using XRemoting.Commons;
using XRemoting.Push;
using XRemoting.Snapshot;
using XRemoting.XInfo;

namespace XRemoting.Data
{
    public class DoubleField : Field
    {
        public DoubleField(String nameParam, bool isKeyParam, bool isInternalParam, ContainedTypes containedTypeParam, SupportedClientServices pushService, String pushTag)
            : base(nameParam, isKeyParam, isInternalParam, containedTypeParam, pushService, pushTag) { }
        public DoubleField(String nameParam, bool isKeyParam, bool isInternalParam, ContainedTypes containedTypeParam)
            : base(nameParam, isKeyParam, isInternalParam, containedTypeParam) { }

        /// <summary>
        /// Unboxes the stored content, so the content must not be null; ToString checks for null
        /// before calling it.
        /// </summary>
        public double GetContent()
        {
            return (double)Content;
        }

        internal override void SetContent(string contentRappresentation)
        {
            double number;
            // Any text that IsNumeric rejects clears the value to null instead of keeping the
            // previous one.
            if (XInfoCulture.IsNumeric(contentRappresentation, out number))
                content = number;
            else
                content = null;
        }
        public override object Clone()
        {
            DoubleField clone = new DoubleField(Name, IsKey, IsInternal, ContainedType, FieldPushInfo.Service, FieldPushInfo.Tag);
            // Copies the parsed value directly, so the clone does not parse the text again.
            clone.content = content;
            return clone;
        }
        public override string ToString()
        {
            if (content == null)
            {
                return String.Format("{0}={1};", Name, "<Null>");
            }
            return String.Format("{0}={1};", Name, XRemoting.XInfo.XInfoCulture.GetStringNumber(GetContent()));
        }
    }
}
