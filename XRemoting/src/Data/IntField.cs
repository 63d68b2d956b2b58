/*
 * Represents an integer-valued field. SetContent parses text with XInfoCulture.IsNumeric and
 * stores either the int or null. GetContent unboxes that stored value, and Clone copies both the
 * field's settings and its value.
 */
using XRemoting.XInfo;
using XRemoting.Snapshot;
using XRemoting.Push;

namespace XRemoting.Data
{
	public class IntField:Field
	{
        public IntField(string nameParam, bool isKeyParam, bool isInternalParam, ContainedTypes containedTypeParam,
            SupportedClientServices pushService, string pushTag)
            : base(nameParam, isKeyParam, isInternalParam, containedTypeParam, pushService, pushTag)
		{
		}

        public IntField(string nameParam, bool isKeyParam, bool isInternalParam, ContainedTypes containedTypeParam)
            : base(nameParam, isKeyParam, isInternalParam, containedTypeParam)
		{
		}

        public int GetContent()
        {
            // If the content is null, for example after a non-numeric SetContent, this unboxing
            // cast throws instead of returning a default.
            return (int)this.Content;
        }

        internal override void SetContent(string contentRappresentation)
        {
            int nVal;
            if (XInfoCulture.IsNumeric(contentRappresentation, out nVal))
            {
                this.content = nVal;
            }
            else
            {
                // Non-numeric text clears the previous value rather than keeping it.
                this.content = null;
            }
        }
        
        public override object Clone()
        {
            // Uses the six-argument constructor so the clone keeps the push service and tag taken
            // from FieldPushInfo.
            IntField clone = new IntField(this.Name, this.IsKey,this.IsInternal, this.ContainedType,this.FieldPushInfo.Service, this.FieldPushInfo.Tag);
            clone.content = this.content;
            return clone;
        }
	}
}
