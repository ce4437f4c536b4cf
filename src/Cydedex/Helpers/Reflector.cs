/*
 * Reads and writes a public property of any object by name through reflection, with an optional
 * write that is skipped when the property already holds an equal value.
 */
using System;
using System.Reflection;

namespace Cydedex.Helpers
{
    public static class Reflector
    {
        public static T GetPropertyValue<T>(object obj, string propertykey)
        {
            var prop = obj.GetType().GetProperty(propertykey);
            // A boxed value unboxes only to its exact type, so reading an int property as long
            // throws InvalidCastException.
            return (T)prop.GetValue(obj, null);
        }

        public static void SetPropertyValue<T>(object obj, string propertykey, T value)
        {
            SetPropertyValue<T>(obj, propertykey, value, false);
        }

        public static void SetPropertyValue<T>(object obj, string propertykey, T value, bool setOnlyWhenValuesDiffer)
        {
            var prop = obj.GetType().GetProperty(propertykey);

            if (setOnlyWhenValuesDiffer)
            {
                var objValue = (T)prop.GetValue(obj, null);
                // A null current value counts as different from any value but null.
                if (Equals(objValue, value))
                    return;
            }
            
            prop.SetValue(obj, value, null);
        }
    }
}
