/*
 * Precomputes, for each value of an enum type, a result drawn from the first attribute of a chosen
 * type on that enum member, and serves it through the indexer. The constructor fills the
 * dictionary once with the supplied function. Members without the attribute get the default value,
 * and attributeRequired decides only whether that absence triggers Debug.Assert.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace HardCore.Types
{
    public class AttributeValueCache<Type, Attribute, AttributeType>
        where Type : struct
    {
        private readonly Dictionary<Type, AttributeType> cache;
        private readonly bool attributeRequired = true;

        public AttributeValueCache(Func<Attribute, AttributeType> attributeValueFunc)
            : this(attributeValueFunc, default(AttributeType)) { }

        public AttributeValueCache(Func<Attribute, AttributeType> attributeValueFunc, bool attributeRequired)
            : this(attributeValueFunc, default(AttributeType), attributeRequired) { }

        public AttributeValueCache(Func<Attribute, AttributeType> attributeValueFunc, AttributeType defaultValue)
            : this(attributeValueFunc, defaultValue, true) { }

        public AttributeValueCache(Func<Attribute, AttributeType> attributeValueFunc, AttributeType defaultValue, bool attributeRequired)
        {
            Debug.Assert(typeof(Type).IsEnum, "Type '" + typeof(Type).FullName + "' is not an enum!");
            // Must be set before the loop, because GetAttributeValue reads it while the cache is
            // filled.
            this.attributeRequired = attributeRequired;

            cache = new Dictionary<Type, AttributeType>();
            // If Type is not an enum the cache stays empty, and every indexer lookup then throws
            // KeyNotFoundException.
            if (typeof(Type).IsEnum)
            {
                foreach (Type value in Enum.GetValues(typeof(Type)))
                {
                    cache[value] = GetAttributeValue(value, attributeValueFunc, defaultValue);
                }
            }
        }

        public AttributeType this[Type value]
        { get { return cache[value]; } }

        private AttributeType GetAttributeValue(Type value, Func<Attribute, AttributeType> attributeValueFunc, AttributeType defaultValue)
        {
            // Members that share one numeric value map to one name through ToString and to one
            // key, so they share a single cached value.
            MemberInfo[] memInfo = typeof(Type).GetMember(value.ToString());

            Debug.Assert((memInfo.Length > 0), "No member info found for '" + value + "'!");
            if (memInfo.Length > 0)
            {
                object[] attributes = memInfo[0].GetCustomAttributes(typeof(Attribute), false);
                Debug.Assert(!attributeRequired || attributes.Length > 0, () => String.Format("No {0} found for '{1}'!", typeof(Attribute).Name, value));
                if (attributes.Length > 0)
                {
                    return attributeValueFunc((Attribute)attributes[0]);
                }
            }

            return defaultValue;
        }
    }
}
