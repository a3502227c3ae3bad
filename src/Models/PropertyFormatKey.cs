/*
 * String keys for property formats: short string, HTML, JSON, single and multiple selection, and
 * categorization.
 */
namespace Dalnonix.Cms.Preview1.Content.Models
{
    internal static class PropertyFormatKey
    {
        public const string ShortString = "shortString";
        public const string Html = "html";
        public const string Json = "json";

        public const string SelectOne = "selectOne";
        public const string SelectMany = "selectMany";

        public const string Categorization = "categorization";


        /// <summary>
        /// The same format keys written entirely in lowercase, so "shortString" becomes
        /// "shortstring"; keys that are already lowercase, such as "html", stay unchanged.
        /// </summary>
        internal static class Lowered
        {
            public const string ShortString = "shortstring";
            public const string Html = "html";
            public const string Json = "json";

            public const string SelectOne = "selectone";
            public const string SelectMany = "selectmany";

            public const string Categorization = "categorization";
        }

    }
}
