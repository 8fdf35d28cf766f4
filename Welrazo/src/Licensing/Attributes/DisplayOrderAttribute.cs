/*
 * Gives a feature enum field a sort key; fields without it sort as order 0.
 */
using System;

namespace Welrazo.Licensing.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class DisplayOrderAttribute : Attribute
    {
        public int Order { get; }

        public DisplayOrderAttribute(int order)
        {
            Order = order;
        }
    }
}
