using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RalveLix
{
    /// <summary>
    /// The state flags a type declares (its long constants named Sf..., its base types' included), by name.
    /// </summary>
    public class StateFlagsCollection : Dictionary<string, long>
    {
        public StateFlagsCollection(Type type)
        {
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(f => f.IsLiteral && f.FieldType == typeof(long) && f.Name.StartsWith("Sf")))
            {
                this[field.Name] = (long)field.GetRawConstantValue();
            }
        }
    }
}
