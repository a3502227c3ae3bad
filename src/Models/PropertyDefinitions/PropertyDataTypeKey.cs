using System;

namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>
    /// These are the valid keys of a known <see cref="IPropertyDefinitionType"/>
    /// </summary>
    internal static class PropertyDataTypeKey
    {
        public const string String = "string";
        public const string Url = "url";
        public const string Boolean = "boolean";
        public const string Integer = "integer";
        public const string Float = "float";
        public const string DateTime = "dateTime";
        public const string ContentReference = "contentReference";
        public const string Content = "content";
        public const string Binary = "binary";

        public const string Array = "array"; // Not a property itself, but a type of a composed property

        // Custom type of property consisting of child properties
        public const string Component = "component"; 


        /// <summary>
        /// Lower-case copies of the keys above, for matching lowered input; keep both sets in step,
        /// as with "dateTime" and "datetime".
        /// </summary>
        internal static class Lowered
        {
            public const string String = "string";
            public const string Url = "url";
            public const string Boolean = "boolean";
            public const string Integer = "integer";
            public const string Float = "float";
            public const string DateTime = "datetime";
            public const string ContentReference = "contentreference";
            public const string Content = "content";
            public const string Binary = "binary";

            public const string Array = "array"; // Not a property itself, but a type of a composed property

            // Custom type of property consisting of child properties
            public const string Component = "component";
        }
    }
}
