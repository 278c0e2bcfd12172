/*
 * Builds a compiled XmlSchemaSet from the embedded "all.xsd" schema. It loads that schema and any
 * schemas it references through AssemblyResolver.
 */
using System;
using System.Xml;
using System.Xml.Schema;

namespace OWA.Activities
{
    public static class SchemaLoader
    {
        private static readonly String _rootSchema = "all.xsd";

        public static XmlSchemaSet GetAllSchemas() {
            XmlSchemaSet xss = new XmlSchemaSet();
            AssemblyResolver resolver = new AssemblyResolver();
            xss.XmlResolver = resolver;
            Uri relSchemaUri = resolver.ResolveUri(null, _rootSchema);
            xss.Add((XmlSchema)resolver.GetEntity(relSchemaUri, null, null));
            xss.Compile();
            return xss;
        }
    }
}
