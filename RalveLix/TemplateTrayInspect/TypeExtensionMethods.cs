/*
 * Maps display names to the public properties of a type that carry a given DisplayElement
 * attribute, which the tray extents use to find their count and option properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TemplateTrayInspect
{
    public static class TypeExtensionMethods 
    {
        public static Dictionary<string,PropertyInfo> GetDisplayElementProperties<T>(this Type type) where T : DisplayElement
        {
            return type.GetProperties().Where(p => p.GetCustomAttributes<T>().FirstOrDefault() != null)
                   .ToDictionary(p => p.GetCustomAttributes<T>().FirstOrDefault().DisplayName, p => p);
        }
    }

}
