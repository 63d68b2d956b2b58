/*
 * A boolean field that parses the server's text form into a bool and can be cloned with its push
 * settings. SetContent is the only place here that turns text into a value, and GetContent and
 * ToString read that value back.
 */
using System;

using XRemoting.Snapshot;
using XRemoting.Push;

namespace XRemoting.Data
{
    public class BooleanField : Field
    {
        public BooleanField(string nameParam, bool isKeyParam, bool isInternalParam, ContainedTypes containedTypeParam, SupportedClientServices pushService, string pushTag) : base(nameParam, isKeyParam, isInternalParam, containedTypeParam, pushService, pushTag)
        {
        }

        public BooleanField(string nameParam, bool isKeyParam, bool isInternalParam, ContainedTypes containedTypeParam) : base(nameParam, isKeyParam, isInternalParam, containedTypeParam)
        {
        }

        public bool GetContent()
        {
            return (bool)Content;
        }

        #region Internal methods
        internal override void SetContent(string contentRappresentation)
        {
            // Matches "TRUE" in any letter case, or exactly "1"; any other text, including "0",
            // "yes" or an empty string, stores false.
            this.content = contentRappresentation.ToUpper().Equals("TRUE") || contentRappresentation.Equals("1");
        }
        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            BooleanField result = new BooleanField(Name, IsKey, IsInternal, ContainedType, FieldPushInfo.Service, FieldPushInfo.Tag);
            // The copy carries over the current value as well as the name, key, internal and push
            // settings.
            result.content = content;

            return result;
        }

        #endregion

        public override string ToString()
        {
            // Checks for null first so GetContent, which casts the value to bool, is only called
            // when a value is present.
            if (content == null)
                return string.Format("{0}={1};", Name, "<Null>");
            else
                return string.Format("{0}={1};", Name, GetContent());
        }
    }
}
