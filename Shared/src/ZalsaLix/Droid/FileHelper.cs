/*
 * Assigns a string value to a named public property of any object via reflection, converting it
 * first according to a type name that the caller passes in.
 */
using System;
using System.Reflection;

namespace ZalsaLix.Droid
{
    internal class FileHelper
    {
        public void SetObjectProperty(string propertyName, string value, string propType, object obj)
        {
            PropertyInfo prop = obj.GetType().GetProperty(propertyName);
            // A property name not found on the object's runtime type makes the call do nothing.
            if (prop != null)
            {
                object result;
                // Matching is case-insensitive, so "Int32" and "INT32" both convert; a value that
                // cannot be parsed, such as "abc" for int32, makes Convert.ChangeType throw.
                switch (propType.ToLower())
                {
                    case "int32":
                        result = Convert.ChangeType(value, typeof(Int32));
                        break;
                    case "boolean":
                        result = Convert.ChangeType(value, typeof(System.Boolean));
                        break;
                    case "double":
                        result = Convert.ChangeType(value, typeof(Double));
                        break;
                    case "string":
                        result = Convert.ChangeType(value, typeof(String));
                        break;
                    default:
                        result = "UNKNOWN_TYPE";
                        break;
                }
                if (result as String != "UNKNOWN_TYPE")
                {
                    prop.SetValue(obj, result, null);
                }
            }
        }
    }
}
