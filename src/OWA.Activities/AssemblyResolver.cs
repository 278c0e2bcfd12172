/*
 * XmlResolver that serves schemas from resources embedded in this assembly rather than from files
 * or the network. SchemaLoader uses it for the root schema and for any schemas that schema
 * references.
 */
using System;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Xml.Schema;

namespace OWA.Activities
{
    class AssemblyResolver : XmlResolver
    {
        private const String _resourceBaseName = "OWA.Activities.Schemas";

        /// <summary>
        /// Discards the base URI, so every reference maps to a resource by its bare relative text.
        /// </summary>
        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            return new Uri(relativeUri, UriKind.Relative);
        }

        public override System.Net.ICredentials Credentials
        {
            set { /* ignore */ }
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            XmlSchema schema = null;
            // For "all.xsd" this opens the resource "OWA.Activities.Schemas.all.xsd".
            String resourceName = _resourceBaseName + "." + absoluteUri.ToString();
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            using (Stream stream = executingAssembly.GetManifestResourceStream(resourceName)) {
                schema = XmlSchema.Read(stream, null);
            }
            return schema;
        }
    }
}
