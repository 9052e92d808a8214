using LordaNia.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;

namespace LordaNia.IO
{
    /// <summary>
    /// Class to write new *.lang files.
    /// </summary>
    public static class LanguageFileWriter
    {
        /// <summary>
        /// Saves a new *.lang file to the file path of the language.
        /// </summary>
        /// <param name="language">Meta Information of Language</param>
        /// <param name="languageDic">The <see cref="Dictionary{TKey,TValue}"/> thet contains the language translations.</param>
        /// <returns>The path of the *.lang file that was written.</returns>
        public static string Save(LanguageMeta language, Dictionary<string, string> languageDic)
        {
            ResourceDictionary rd = new ResourceDictionary();

            // Stored under "<AssemblyName>.LanguageMeta"; the sorter finds it by the
            // "languagemeta" suffix and moves it to the top.
            rd.Add(language.AssemblyName + ".LanguageMeta", language);

            foreach (var entry in languageDic)
            {
                // Empty values are left out of the file; a null value throws at Replace.
                if (entry.Value != string.Empty)
                {
                    // A translation key equal to the meta key throws here, since that key is
                    // already added. Line breaks stay in the value; the sorter keeps them.
                    rd.Add(entry.Key, entry.Value.Replace(Environment.NewLine, "\n"));
                }
            }

            // Overwrites the file at FilePath, which must be set.
            using (var streamWriter = new StreamWriter(language.FilePath))
            {
                var xmlWriter = new XmlTextWriter(streamWriter) { Formatting = System.Xml.Formatting.Indented, Indentation = 4 };
                XamlWriter.Save(rd, xmlWriter);
                streamWriter.Close();
            }
            ResourceSorter(language.FilePath);

            return language.FilePath;
        }

        /// <summary>
        /// Sort Xaml File resources by resource key, with LanguageMeta at the top
        /// </summary>
        /// <param name="fileName"></param>
        private static void ResourceSorter(string fileName)
        {
            string fileContent = File.ReadAllText(fileName);
            // Entities are swapped for placeholders before parsing so they are not turned into
            // characters and re-escaped on save; they are restored after writing.
            string fileContentCleared = RemoveRestoreXmlEntities(fileContent, true);
            var sortedFileContent = XDocument.Parse(fileContentCleared);
            // Parsed twice: one copy supplies the elements to sort, the other the root with its
            // attributes and namespaces. Adding elements that already have a parent clones them.
            var originalFileContent = XDocument.Parse(fileContentCleared);
            var elements = sortedFileContent.Root.Elements()
                .OrderBy(elem => elem.Attributes().FirstOrDefault(atr => atr.Name.LocalName.ToLower() == "key")?.Value ?? string.Empty);
            XElement meta = (from node in elements
                                where node.Attributes().FirstOrDefault(atr => atr.Name.LocalName.ToLower() == "key")?.Value.ToLower().EndsWith("languagemeta") ?? false
                                select node).FirstOrDefault();
            XElement root = originalFileContent.Root;
            root.RemoveNodes();
            if (meta != null)
            {
                root.Add(meta);
            }
            foreach (var element in elements)
            {
                if (element != meta)
                {
                    // XAML reads a line break in element text as a space unless told to keep it.
                    if (element.Value.Contains("\n"))
                        element.SetAttributeValue(XNamespace.Xml + "space", "preserve");
                    root.Add(element);
                }
            }
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "    ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace,
                OmitXmlDeclaration = true
            };
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                originalFileContent.Save(writer);
            }
            string writtenFileContent = File.ReadAllText(fileName);
            string restoredFileContent = RemoveRestoreXmlEntities(writtenFileContent, false);
            File.WriteAllText(fileName, restoredFileContent);
        }

        private static string RemoveRestoreXmlEntities(string content, bool replace)
        {
            // These markers must not occur in translations, or they would be turned into entities
            // when restored.
            string markerStart = "|tttttt";
            string markerEnd = "tttttt|";
            var placeholders = new Dictionary<string, string>
            {
                { markerStart + "NEWLINE" + markerEnd, "&#x0a;" }, // &#x0a; is using Newline 0x0a is replaces with &#x0a;
                { markerStart + "AND" + markerEnd, "&amp;" }, // "&" is not allowed by Xml writer without &amp;
                { markerStart + "DELETE" + markerEnd, "&#x7f;" },// &#x7f; is using delete 0x7f is replaces with &#x7f;
            };

            foreach (var key in placeholders.Keys)
            {
                content = replace ? content.Replace(placeholders[key], key) : content.Replace(key, placeholders[key]);
            }
            return content;
        }

        private static string FixSavedXaml(string xaml)
        {
            bool isFixed = false;
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(xaml);
            FixSavedXmlElement(doc.DocumentElement, ref isFixed);
            // Reserializes only when an element changed; otherwise the input string is returned as
            // is.
            if (isFixed)
            {
                StringBuilder builder = new StringBuilder();
                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                settings.Indent = false;
                settings.OmitXmlDeclaration = true;
                using (XmlWriter writer = System.Xml.XmlWriter.Create(builder, settings)) doc.Save(writer);
                return builder.ToString();
            }
            return xaml;
        }

        private static void FixSavedXmlElement(XmlElement xmlElement, ref bool isFixed)
        {
            // WPF XamlWriter/XamlReader ends up creating StringDataType tags in the generated
            // XAML code. We cannot read that code using XamlReader later so it ruins the code.
            // Here we fix that issue by removing IsEmpty="True" attribute (cheating).
            if (xmlElement.LocalName == "String" && xmlElement.NamespaceURI == "clr-namespace:System;assembly=mscorlib")
            {
                xmlElement.IsEmpty = false; // Remove "/" from empty xaml elements
                isFixed = true;
            }
            foreach (var childElement in xmlElement.ChildNodes.OfType<XmlElement>())
            {
                FixSavedXmlElement(childElement, ref isFixed);
            }
        }
    }
}
