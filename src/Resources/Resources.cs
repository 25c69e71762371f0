/*
 * Reads the embedded XSD schemas as text, anew on every property access.
 */
namespace LormeRia.Resources
{
    using System.IO;

    /// <summary>
    /// The XML schemas embedded next to this class.
    /// </summary>
    public static class Resources
    {
        public static string TemplateSchema
        {
            get { return Read("TemplateSchema.xsd"); }
        }

        public static string MarketplaceSchema
        {
            get { return Read("MarketplaceSchema.xsd"); }
        }

        private static string Read(string name)
        {
            // The name is resolved under the namespace of the Resources type, so the .xsd files
            // must be embedded under that namespace.
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(typeof(Resources), name))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
