namespace LormeRia.Utilities
{
    using System;
    using System.Reflection;

    static class ObjectHelper
    {
        /// <summary>
        /// Recursive copy of the instance fields. Strings and value types are returned as they
        /// are; static fields stay shared. The type needs a parameterless constructor. A field
        /// that fails to copy is logged and left at its default.
        /// </summary>
        public static T DeepCopy<T>(this T obj)
        {
            if (obj == null || obj is string || obj.GetType().IsValueType)
            {
                return obj;
            }

            object target = Activator.CreateInstance(obj.GetType());
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                try
                {
                    field.SetValue(target, DeepCopy(field.GetValue(obj)));
                }
                catch (Exception e)
                {
                    Tracing.Instance.Logger.TraceException(e, "Failed on DeepCopy function.");
                }
            }

            return (T)target;
        }
    }
}
