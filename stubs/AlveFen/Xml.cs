// Stand-in for the maker's XML persistence (AlveFen.FFrx.Persistence.Xml, AlveFen.Common.Persistence.Xml).
// Written from its callers in src/; the real framework cannot be had.
using AlveFen.Common.App;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace AlveFen.FFrx.Persistence.Xml
{
    public class XmlSession
    {
        public XmlSession(MetaSession session)
        {
            MetaSession = session;
        }

        public MetaSession MetaSession { get; }

        public void Serialize(XDocument xml, DataObject obj)
        {
            xml.Add(Write(obj, true));
        }

        public T Deserialize<T>(XDocument xml, object parent) where T : DataObject
        {
            var obj = (T)Read(xml.Root, typeof(T), parent);
            MetaSession.MarkSaved(obj);
            return obj;
        }

        // One element per object, named by its type: persistent columns as attributes, relations as child elements.
        internal static XElement Write(DataObject obj, bool recursive)
        {
            var element = new XElement(obj.GetType().Name);
            var type = obj.GetType();

            foreach (var (property, column) in MetaSession.Columns(type).Where(c => c.Column.Usage.HasFlag(MetaUsage.Persistence)))
            {
                var value = MetaSession.ReadValue(property, obj);
                if (value != null)
                    element.SetAttributeValue(column.FieldName ?? property.Name, TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value));
            }

            if (recursive)
            {
                var listed = MetaSession.Relations(type).Where(r => MetaSession.IsMany(r.Property))
                                        .SelectMany(r => ((IEnumerable)r.Property.GetValue(obj)).Cast<object>()).ToList();

                foreach (var (property, relation) in MetaSession.Relations(type).Where(r => r.Relation.Usage.HasFlag(MetaUsage.Persistence)))
                {
                    var value = property.GetValue(obj);
                    var children = MetaSession.IsMany(property) ? ((IEnumerable)value).Cast<DataObject>()
                                 : value == null || listed.Contains(value) ? Enumerable.Empty<DataObject>() : new[] { (DataObject)value };
                    element.Add(new XElement(property.Name, children.Select(c => Write(c, true))));
                }
            }

            return element;
        }

        private DataObject Read(XElement element, Type declared, object parent)
        {
            var type = declared.Assembly.GetTypes().First(t => t.Name == element.Name.LocalName && declared.IsAssignableFrom(t));
            var obj = MetaSession.CreateInstance(type, parent);

            foreach (var (property, column) in MetaSession.Columns(type).Where(c => c.Property.CanWrite && c.Column.Usage.HasFlag(MetaUsage.Persistence)))
            {
                var attribute = element.Attribute(column.FieldName ?? property.Name);
                if (attribute != null)
                    property.SetValue(obj, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(attribute.Value));
            }

            foreach (var (property, relation) in MetaSession.Relations(type).Where(r => r.Relation.Usage.HasFlag(MetaUsage.Persistence)))
            {
                foreach (var child in element.Element(property.Name)?.Elements() ?? Enumerable.Empty<XElement>())
                {
                    var value = Read(child, MetaSession.ElementType(property), obj);
                    if (MetaSession.IsMany(property))
                        ((IList)property.GetValue(obj)).Add(value);
                    else
                        property.SetValue(obj, value);
                }
            }

            obj.Initialize();
            obj.Compute();
            return obj;
        }
    }
}

namespace AlveFen.Common.Persistence.Xml
{
    public static class XDocumentEx
    {
        private const string Target = "NORLAREL";

        // File format name and version of a document, kept as a processing instruction before the root.
        public struct NORLARELFormat
        {
            public NORLARELFormat(string fileFormat, Version version)
            {
                FileFormat = fileFormat;
                Version = version;
            }

            public string FileFormat { get; set; }

            public Version Version { get; set; }

            public bool Compare(NORLARELFormat other)
            {
                return string.Equals(FileFormat, other.FileFormat, StringComparison.OrdinalIgnoreCase) && Equals(Version, other.Version);
            }

            // This format, with the version of the other where the other has one (data keeps the version it came with).
            public NORLARELFormat TakeOver(NORLARELFormat other)
            {
                var format = this;
                if (other.Version != null)
                    format.Version = other.Version;
                return format;
            }
        }

        public static void WriteXmlDeclaration(XDocument xml)
        {
            xml.Declaration = new XDeclaration("1.0", "utf-8", null);
        }

        public static void WriteNORLARELFormat(XDocument xml, NORLARELFormat format)
        {
            xml.Add(new XProcessingInstruction(Target, $"format=\"{format.FileFormat}\" version=\"{format.Version}\""));
        }

        public static bool TryReadNORLARELFormat(XDocument xml, out NORLARELFormat format)
        {
            format = default(NORLARELFormat);
            var instruction = xml.Nodes().OfType<XProcessingInstruction>().FirstOrDefault(p => p.Target == Target);
            if (instruction == null)
                return false;

            var values = XElement.Parse($"<f {instruction.Data}/>");
            if (!Version.TryParse((string)values.Attribute("version"), out var version))
                return false;

            format = new NORLARELFormat((string)values.Attribute("format"), version);
            return true;
        }

        // False, with a message naming the file, where the document is of another format or of a newer version.
        public static bool Evaluate(XDocument xml, string filePath, NORLARELFormat expected)
        {
            if (TryReadNORLARELFormat(xml, out var format) && string.Equals(format.FileFormat, expected.FileFormat, StringComparison.OrdinalIgnoreCase)
                && format.Version <= expected.Version)
                return true;

            var app = AppController.GetInstance();
            app.UIMediator?.ShowMessage(app.AppName, $"Die Datei \"{filePath}\" ist keine {app.AppName}-Datei im Format \"{expected.FileFormat}\" (Version {expected.Version} oder älter).", MessageType.Error);
            return false;
        }
    }
}
