/*
 * Implements a Field whose content is kept as text exactly as it was received. The Clone method
 * copies the field's name, flags, push service and tag, and its content, into a new StringField.
 */
using XRemoting;
using XRemoting.Push;
using XRemoting.Snapshot;

namespace XRemoting.Data
{
    public class StringField : Field
    {
        public StringField(string nameParam, bool isKeyParam, bool isInternalParam, ContainedTypes containedTypeParam, SupportedClientServices pushService, string pushTag)
            : base(nameParam, isKeyParam, isInternalParam, containedTypeParam, pushService, pushTag)
        {
        }

        /// <summary>
        /// This overload passes no push service or tag to the base Field.
        /// </summary>
        public StringField(string nameParam, bool isKeyParam, bool isInternalParam, ContainedTypes containedTypeParam)
            : base(nameParam, isKeyParam, isInternalParam, containedTypeParam)
        {
        }

        public string GetContent()
        {
            return ((string)Content);
        }

        internal override void SetContent(string contentRappresentation)
        {
            // Stores the representation as is, with no parsing or conversion.
            this.content = contentRappresentation;
        }


        public override object Clone()
        {
            StringField outputValue = new StringField(Name, IsKey, IsInternal, ContainedType, FieldPushInfo.Service, FieldPushInfo.Tag);
            // Strings are immutable in .NET, so sharing the reference gives the clone its own
            // content in effect.
            outputValue.content = content;
            return outputValue;
        }

    }
}
