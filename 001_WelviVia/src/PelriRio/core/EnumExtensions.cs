/*
 * Extension that returns the text of an enum value's Description attribute, or the value's own
 * name when no such attribute is set.
 */
using System;
using System.ComponentModel;

namespace PelriRio.core
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum val)
        {
            // Reflection finds the enum field named by the value's ToString and reads its
            // DescriptionAttribute, if any.
            System.Attribute attribute = System.Attribute.GetCustomAttribute(val.GetType().GetField(val.ToString()), typeof(DescriptionAttribute));
            //如果没有设置Description特性，就返回最原始的名字，也就是枚举的名字val.ToString()。
            if (attribute != null)
            {
                return ((DescriptionAttribute)attribute).Description;
            }
            else
            {
                return val.ToString();
            }
        }
    }
}
