/*
 * Enum converter that, when converting to a string, shows an enum member's Description attribute
 * text in place of its name. Every other conversion goes to EnumConverter unchanged.
 */
namespace LormeRia.Utilities
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                string buffer = string.Empty;
                if (value != null)
                {
                    buffer = value.ToString();

                    // A value that names no single field finds no field here and keeps its
                    // ToString text. Examples are a combined flags value, whose ToString is a
                    // comma list, and an undefined number.
                    System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
                        DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        // Only the first DescriptionAttribute is used, and an empty description
                        // falls back to the member name.
                        if (attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description))
                        {
                            buffer = attributes[0].Description;
                        }
                    }
                }
                return buffer;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
