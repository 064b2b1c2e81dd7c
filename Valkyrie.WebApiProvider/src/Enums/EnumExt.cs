/*
 * Turns an enum value into the text of its Description attribute, or into the member name when
 * there is none; the provider uses it for exception messages built from return codes.
 */
using System;
using System.ComponentModel;
using Valkyrie.WebApiProvider.Contracts;

namespace Valkyrie.WebApiProvider.Enums
{
    public static class EnumExt
    {
        public static string GetEnumDescription(this Enum value)
        {
            // A value with no matching member, such as a cast number like 99 or a combination of
            // flags, has no field of that name, so the lookup yields null and the method throws.
            var field = value.GetType().GetField(value.ToString());
            if (field == null)
            {
                throw new InvalidOperationException("Not supported enum value " + value);
            }
            var attributes =
                (DescriptionAttribute[])field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (attributes.Length > 0)
                return attributes[0].Description;

            return value.ToString();
        }
    }
}
