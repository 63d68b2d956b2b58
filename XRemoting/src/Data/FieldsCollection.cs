/*
 * Gives a read-only list of Field objects that can also be looked up by name through a private
 * dictionary kept beside the list. Internal code fills it through Add or the list constructor, and
 * Clone builds a new collection holding a clone of each field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace XRemoting.Data
{
    public class FieldsCollection : ReadOnlyCollection<Field>, ICloneable
    {
        private readonly Dictionary<string, Field> fieldsDictionary;

        internal FieldsCollection(IList<Field> list)
            : base(list)
        {
            fieldsDictionary = new Dictionary<string, Field>();
            foreach (Field field in list)
            {
                // Dictionary.Add throws ArgumentException if two fields in the list share a name.
                fieldsDictionary.Add(field.Name, field);
            }
        }

        internal FieldsCollection()
            : base(new List<Field>())
        {
            fieldsDictionary = new Dictionary<string, Field>();
        }

        internal Field Add(Field field)
        {
            // Items is the wrapped list itself, so the field shows up in the read-only view even
            // though the collection is read-only to outside code.
            Items.Add(field);
            // When names repeat, the first field stays reachable by name and later ones only by
            // position.
            if (!fieldsDictionary.ContainsKey(field.Name))
            {
                fieldsDictionary.Add(field.Name, field);
            }
            return field;
        }

        public Field this[string fieldNameParam]
        {
            // An unknown name throws KeyNotFoundException.
            get { return fieldsDictionary[fieldNameParam]; }
        }

        public Dictionary<string, Field>.KeyCollection FieldNames
        {
            get
            {
                return fieldsDictionary.Keys;
            }
        }



        public object Clone()
        {
            FieldsCollection outputValue = new FieldsCollection();
            foreach (Field field in this)
            {
                outputValue.Add((Field)field.Clone());
            }
            return outputValue;
        }
    }
}
