/*
 * Marks whether a feature enum field is shown to users; lacking it, or passing no argument, means
 * visible.
 */
using System;

namespace Welrazo.Licensing.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class IsVisibleToUserAttribute : Attribute
    {
        public bool IsVisibleToUser { get; }

        public IsVisibleToUserAttribute(bool isVisibleToUser = true)
        {
            IsVisibleToUser = isVisibleToUser;
        }
    }
}
