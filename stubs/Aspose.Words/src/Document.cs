// Stand-in for the Aspose.Words document library (paid, not served by NuGet). A document is a tree
// of sections, paragraphs, text runs and field characters read from RTF or plain text and written
// back as RTF, which word processors also open under a .doc name. Formatting is not kept. Word's
// binary .doc, .docx and PDF output have no served equivalent here. Written from its callers
// (GalraNo.Engine.Mobile.MobileNoteDocumentGenerator, GalraNo.Engine.ImageProcessor): only the
// members they call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Words.Fields;

namespace Aspose.Words
{
    public enum NodeType
    {
        Document,
        Section,
        Paragraph,
        Run,
        FieldStart,
        FieldSeparator,
        FieldEnd
    }

    /// <summary>Auto and Doc both read RTF or plain text, told apart by the content.</summary>
    public enum LoadFormat
    {
        Auto,
        Doc
    }

    /// <summary>Doc is written as RTF; Pdf is not supported by the stand-in.</summary>
    public enum SaveFormat
    {
        Doc,
        Pdf
    }

    public class LoadOptions
    {
        public LoadFormat LoadFormat { get; set; }
    }

    /// <summary>
    /// The library's licence call. The stand-in is free code with no licence of its own, so it
    /// neither reads nor checks the file; no key is made or accepted here.
    /// </summary>
    public class License
    {
        public void SetLicense(string licenseName)
        {
        }
    }

    public abstract class Node
    {
        public abstract NodeType NodeType { get; }

        public CompositeNode ParentNode { get; internal set; }

        public Node NextSibling
        {
            get
            {
                if (ParentNode == null) return null;
                int i = ParentNode.Children.IndexOf(this) + 1;
                return i < ParentNode.Children.Count ? ParentNode.Children[i] : null;
            }
        }

        public void Remove()
        {
            if (ParentNode != null) ParentNode.Children.Remove(this);
            ParentNode = null;
        }

        public virtual string GetText()
        {
            return string.Empty;
        }
    }

    public abstract class CompositeNode : Node
    {
        internal List<Node> Children { get; } = new List<Node>();

        internal T Append<T>(T node) where T : Node
        {
            node.ParentNode = this;
            Children.Add(node);
            return node;
        }

        /// <summary>The child nodes of the type, or all descendants of it when deep; a snapshot.</summary>
        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
        {
            var found = new List<Node>();
            Collect(nodeType, isDeep, found);
            return new NodeCollection(found);
        }

        private void Collect(NodeType nodeType, bool isDeep, List<Node> found)
        {
            foreach (Node child in Children)
            {
                if (child.NodeType == nodeType) found.Add(child);
                var composite = child as CompositeNode;
                if (isDeep && composite != null) composite.Collect(nodeType, true, found);
            }
        }

        public override string GetText()
        {
            return string.Concat(Children.Select(c => c.GetText()));
        }
    }

    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> nodes;

        internal NodeCollection(List<Node> nodes)
        {
            this.nodes = nodes;
        }

        public int Count
        {
            get { return nodes.Count; }
        }

        public IEnumerator<Node> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Run : Node
    {
        public Run(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public override NodeType NodeType
        {
            get { return NodeType.Run; }
        }

        public override string GetText()
        {
            return Text ?? string.Empty;
        }
    }

    public class Paragraph : CompositeNode
    {
        public override NodeType NodeType
        {
            get { return NodeType.Paragraph; }
        }

        public override string GetText()
        {
            return base.GetText() + "\r";
        }
    }

    /// <summary>Page size and margins in points; new documents are US Letter with one-inch margins.</summary>
    public class PageSetup
    {
        public double TopMargin { get; set; } = 72;
        public double BottomMargin { get; set; } = 72;
        public double LeftMargin { get; set; } = 72;
        public double RightMargin { get; set; } = 72;
        public double PageWidth { get; set; } = 612;
        public double PageHeight { get; set; } = 792;
    }

    public class Section : CompositeNode
    {
        public PageSetup PageSetup { get; } = new PageSetup();

        public override NodeType NodeType
        {
            get { return NodeType.Section; }
        }
    }

    public class Document : CompositeNode
    {
        public Document(string fileName, LoadOptions loadOptions)
        {
            byte[] data = File.ReadAllBytes(fileName);
            if (data.Length >= 4 && data[0] == 0xD0 && data[1] == 0xCF && data[2] == 0x11 && data[3] == 0xE0)
                throw new NotSupportedException("Binary Word (.doc) files cannot be read; save the file as RTF.");
            if (data.Length >= 2 && data[0] == 0x50 && data[1] == 0x4B)
                throw new NotSupportedException("Word .docx files cannot be read; save the file as RTF.");
            string text = Encoding.GetEncoding(1252).GetString(data);
            if (text.StartsWith("{\\rtf", StringComparison.Ordinal))
                new RtfReader(this).Read(text);
            else
                ReadPlainText(Encoding.UTF8.GetString(data));
            MailMerge = new MailMerge(this);
        }

        public override NodeType NodeType
        {
            get { return NodeType.Document; }
        }

        public MailMerge MailMerge { get; }

        public NodeCollection Sections
        {
            get { return GetChildNodes(NodeType.Section, false); }
        }

        /// <summary>
        /// Pages as the stand-in lays text out: 12-point lines, 6 points a character, each
        /// section starting a new page.
        /// </summary>
        public int PageCount
        {
            get
            {
                int pages = 0;
                foreach (Section section in Sections)
                {
                    PageSetup p = section.PageSetup;
                    int perLine = Math.Max(1, (int)((p.PageWidth - p.LeftMargin - p.RightMargin) / 6));
                    int perPage = Math.Max(1, (int)((p.PageHeight - p.TopMargin - p.BottomMargin) / 12));
                    int lines = section.GetChildNodes(NodeType.Paragraph, false)
                        .Sum(para => Math.Max(1, (para.GetText().Length - 1 + perLine - 1) / perLine));
                    pages += Math.Max(1, (lines + perPage - 1) / perPage);
                }
                return pages;
            }
        }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            if (saveFormat != SaveFormat.Doc)
                throw new NotSupportedException("Saving as " + saveFormat + " is not supported.");
            byte[] rtf = Encoding.ASCII.GetBytes(RtfWriter.Write(this));
            stream.Write(rtf, 0, rtf.Length);
        }

        private void ReadPlainText(string text)
        {
            Section section = Append(new Section());
            foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
                section.Append(new Paragraph()).Append(new Run(line));
        }
    }

    /// <summary>Merges values into the document's MERGEFIELD fields.</summary>
    public class MailMerge
    {
        private readonly Document document;

        internal MailMerge(Document document)
        {
            this.document = document;
        }

        /// <summary>Document field names mapped to other data field names; the stand-in maps none.</summary>
        public string[] MappedDataFields
        {
            get { return new string[0]; }
        }

        /// <summary>The names of the merge fields, in document order.</summary>
        public string[] GetFieldNames()
        {
            return MergeFields().Select(f => f.Value).ToArray();
        }

        /// <summary>
        /// Replaces each merge field named in fieldNames (ignoring case) by a run holding the value
        /// at the same position; null values give empty text. Other fields stay.
        /// </summary>
        public void Execute(string[] fieldNames, object[] values)
        {
            foreach (KeyValuePair<FieldStart, string> field in MergeFields())
            {
                int i = Array.FindIndex(fieldNames, n => string.Equals(n, field.Value, StringComparison.OrdinalIgnoreCase));
                if (i < 0) continue;
                Node end = field.Key.FindEnd();
                CompositeNode parent = field.Key.ParentNode;
                int at = parent.Children.IndexOf(field.Key);
                for (Node node = field.Key, next; node != null; node = next)
                {
                    next = node == end ? null : node.NextSibling;
                    node.Remove();
                }
                var run = new Run(Convert.ToString(values[i]) ?? string.Empty) { ParentNode = parent };
                parent.Children.Insert(at, run);
            }
        }

        private List<KeyValuePair<FieldStart, string>> MergeFields()
        {
            var fields = new List<KeyValuePair<FieldStart, string>>();
            foreach (FieldStart start in document.GetChildNodes(NodeType.FieldStart, true))
            {
                if (start.FieldType != FieldType.FieldMergeField) continue;
                string[] words = start.GetFieldCode().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 1) fields.Add(new KeyValuePair<FieldStart, string>(start, words[1].Trim('"')));
            }
            return fields;
        }
    }
}

namespace Aspose.Words.Fields
{
    public enum FieldType
    {
        FieldNone,
        FieldMergeField,
        FieldDate,
        FieldTime,
        FieldDocProperty
    }

    /// <summary>A field is FieldStart, code runs, an optional FieldSeparator, result runs and FieldEnd, as siblings.</summary>
    public abstract class FieldChar : Node
    {
        internal FieldChar(FieldType fieldType)
        {
            FieldType = fieldType;
        }

        public FieldType FieldType { get; }
    }

    public class FieldStart : FieldChar
    {
        internal FieldStart(FieldType fieldType) : base(fieldType)
        {
        }

        public override NodeType NodeType
        {
            get { return NodeType.FieldStart; }
        }

        /// <summary>The text of the code runs, before the separator or end.</summary>
        internal string GetFieldCode()
        {
            var code = new StringBuilder();
            for (Node n = NextSibling; n != null && n.NodeType == NodeType.Run; n = n.NextSibling)
                code.Append(n.GetText());
            return code.ToString();
        }

        /// <summary>The FieldEnd closing this field, past any nested fields.</summary>
        internal Node FindEnd()
        {
            int depth = 0;
            for (Node n = NextSibling; n != null; n = n.NextSibling)
            {
                if (n.NodeType == NodeType.FieldStart) depth++;
                else if (n.NodeType == NodeType.FieldEnd && depth-- == 0) return n;
            }
            return null;
        }

        internal static FieldType TypeOf(string code)
        {
            string word = code.TrimStart().Split(' ', '\t').FirstOrDefault() ?? string.Empty;
            switch (word.ToUpperInvariant())
            {
                case "MERGEFIELD": return FieldType.FieldMergeField;
                case "DATE": return FieldType.FieldDate;
                case "TIME": return FieldType.FieldTime;
                case "DOCPROPERTY": return FieldType.FieldDocProperty;
                default: return FieldType.FieldNone;
            }
        }
    }

    public class FieldSeparator : FieldChar
    {
        internal FieldSeparator(FieldType fieldType) : base(fieldType)
        {
        }

        public override NodeType NodeType
        {
            get { return NodeType.FieldSeparator; }
        }
    }

    public class FieldEnd : FieldChar
    {
        internal FieldEnd(FieldType fieldType) : base(fieldType)
        {
        }

        public override NodeType NodeType
        {
            get { return NodeType.FieldEnd; }
        }
    }
}
