/*
 * Attaches an integer limit to a feature enum field; LicenseManager reads it when computing
 * license limits.
 */
using System;

namespace Welrazo.Licensing.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ConstraintValueAttribute : Attribute
    {
        public int ConstraintValue { get; }

        public ConstraintValueAttribute(int constraintValue)
        {
            ConstraintValue = constraintValue;
        }
    }
}
