/*
 * Reads an attribute of type TAttribute from an enum member, found by the member's name through
 * reflection.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Welrazo.Helpers
{
    public static class EnumExtensions
    {
        public static TAttribute GetAttribute<TAttribute>(this Enum enumValue) 
            where TAttribute : Attribute
        {
            var type = enumValue.GetType();
            // ToString gives the member name for defined values; undefined numbers or combined
            // flags produce text that matches no member, so the method returns null.
            var memberInfo = type.GetMember(enumValue.ToString());
            
            if (memberInfo is null || !memberInfo.Any())
                return null;
            
            var attributes = memberInfo[0].GetCustomAttributes(typeof(TAttribute), false);
            
            return attributes.Length > 0 ? (TAttribute)attributes[0] : null;

        }
    }
}
