/*
 * Lists a model's public properties by name with their current values.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Utility
{
    public static class ReflectUtil
    {
        /// <summary>
        /// 属性名与属性值
        /// </summary>
        public static Dictionary<string, object> GetProperties<T>(T model)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            // typeof(T) is the declared type, so a derived object passed as its base type yields
            // only the base type's properties.
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                dictionary.Add(property.Name, property.GetValue(model));
            }
            return dictionary;
        }
    }
}
