// Stand-in for the TX Text Control word-processing component (ServerTextControl; paid, not served
// by NuGet). It reads RTF and plain text (Word's .doc and .docx and the component's own format have
// no served reader here), keeps the text and its fields, takes text and fields added at the end of
// the document, lays the text out in pages and draws them with System.Drawing, and saves RTF (the
// loaded RTF with the additions) or plain text. Written from its callers
// (GalraNo.Engine.ImageProcessor, GalraNo.Engine.ElectronicContentLib): only the members they call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TXTextControl
{
    /// <summary>
    /// All members share one ServerTextControl's two buffers: the plain text, which sizes TextChars
    /// and feeds GetPages, and the RTF body, which is held without its closing brace so that
    /// insertions append to it and Save adds the brace back. Selection marks where the next
    /// insertion must land.
    /// </summary>
    public enum StreamType
    {
        AllFormats,
        RichTextFormat,
        MSWord,
        MSWordDocX,
        WordprocessingML,
        PlainAnsiText,
        UnformattedText,
        InternalFormat
    }

    public enum ApplicationFieldFormat
    {
        Mixed
    }

    [Flags]
    public enum DocumentAccessPermissions
    {
        AllowAuthoring = 1,
        AllowAuthoringFields = 2,
        AllowContentAccessibility = 4,
        AllowDocumentAssembly = 8,
        AllowExtractContents = 16,
        AllowGeneralEditing = 32,
        AllowHighLevelPrinting = 64,
        AllowLowLevelPrinting = 128
    }

    public class LoadSettings
    {
        public ApplicationFieldFormat ApplicationFieldFormat { get; set; }
    }

    /// <summary>Kept for the caller; RTF and plain text carry no access permissions.</summary>
    public class SaveSettings
    {
        public DocumentAccessPermissions DocumentAccessPermissions { get; set; }
    }

    /// <summary>Page size in hundredths of an inch; new ones are US Letter.</summary>
    public class PageSize
    {
        public float Width { get; set; } = 850;
        public float Height { get; set; } = 1100;
    }

    /// <summary>Page margins in hundredths of an inch; new ones are one inch.</summary>
    public class PageMargins
    {
        public float Top { get; set; } = 100;
        public float Bottom { get; set; } = 100;
        public float Left { get; set; } = 100;
        public float Right { get; set; } = 100;
    }

    public class TextField
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    /// <summary>A field written as {\field{\*\fldinst TypeName parameters}{\fldrslt Text}} in RTF.</summary>
    public class ApplicationField : TextField
    {
        /// <summary>
        /// Unlike the component, this stub ignores the format argument.
        /// </summary>
        public ApplicationField(ApplicationFieldFormat format, string typeName, string text, string[] parameters)
        {
            TypeName = typeName;
            Text = text;
            Parameters = parameters;
        }

        public string TypeName { get; }
        public string[] Parameters { get; }

        /// <summary>Reads a field code: the type name, then parameters split at spaces, quotes kept.</summary>
        internal static ApplicationField FromCode(string code, string text)
        {
            string[] words = Regex.Matches(code, "\"[^\"]*\"|\\S+").Cast<Match>().Select(m => m.Value).ToArray();
            return new ApplicationField(ApplicationFieldFormat.Mixed, words.FirstOrDefault() ?? string.Empty, text, words.Skip(1).ToArray());
        }
    }

    /// <summary>The document's fields; Add puts the field at the input position.</summary>
    public class ApplicationFieldCollection : IEnumerable
    {
        private readonly ServerTextControl control;

        internal ApplicationFieldCollection(ServerTextControl control)
        {
            this.control = control;
        }

        internal List<ApplicationField> Fields { get; } = new List<ApplicationField>();

        public bool Add(ApplicationField field)
        {
            // Unlike the component, which inserts at the current input position, this stub throws
            // NotSupportedException unless the selection is empty and at the end of the text, and
            // it returns true whenever it does not throw.
            control.InsertAtEnd(field.Text ?? string.Empty, "{\\field{\\*\\fldinst " + ServerTextControl.Escape(field.TypeName + " " + string.Join(" ", field.Parameters)) + "}{\\fldrslt " + ServerTextControl.Escape(field.Text ?? string.Empty) + "}}");
            Fields.Add(field);
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            return Fields.GetEnumerator();
        }
    }

    public class TextCharCollection
    {
        private readonly ServerTextControl control;

        internal TextCharCollection(ServerTextControl control)
        {
            this.control = control;
        }

        public int Count
        {
            get { return control.Text.Length; }
        }
    }

    public class Selection
    {
        private readonly ServerTextControl control;

        internal Selection(ServerTextControl control)
        {
            this.control = control;
        }

        internal int Start { get; set; }
        internal int Length { get; set; }

        /// <summary>Replaces the selection; "\r\n" and "\n" become paragraph breaks.</summary>
        public string Text
        {
            set
            {
                string text = (value ?? string.Empty).Replace("\r\n", "\n");
                // Unlike the component, which replaces the selected text wherever it is, this stub
                // only appends, and it throws unless the selection is empty and at the end of the
                // text.
                control.InsertAtEnd(text, ServerTextControl.Escape(text));
            }
        }
    }

    /// <summary>One laid-out page: the lines of text it shows.</summary>
    public class Page
    {
        public enum PageContent
        {
            All
        }

        private readonly ServerTextControl control;
        private readonly List<string> lines;

        internal Page(ServerTextControl control, List<string> lines)
        {
            this.control = control;
            this.lines = lines;
        }

        /// <summary>The page drawn at 96 dpi times zoom percent, on white.</summary>
        public Bitmap GetImage(int zoom, PageContent content)
        {
            // Unlike the component, this stub draws only the page's plain-text lines in one
            // 12-point sans-serif font, with no formatting or images, and ignores the content
            // argument.
            float scale = 96f / 100 * zoom / 100;
            var bitmap = new Bitmap((int)(control.PageSize.Width * scale), (int)(control.PageSize.Height * scale));
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = ServerTextControl.CreateFont())
            {
                g.Clear(Color.White);
                g.ScaleTransform(zoom / 100f, zoom / 100f);
                float x = control.PageMargins.Left * 0.96f, y = control.PageMargins.Top * 0.96f;
                foreach (string line in lines)
                {
                    g.DrawString(line, font, Brushes.Black, x, y);
                    y += font.GetHeight(96);
                }
            }
            return bitmap;
        }
    }

    /// <summary>The pages; the indexer is 1-based.</summary>
    public class PageCollection
    {
        private readonly List<Page> pages;

        internal PageCollection(List<Page> pages)
        {
            this.pages = pages;
        }

        public int Count
        {
            get { return pages.Count; }
        }

        public Page this[int pageNumber]
        {
            get { return pages[pageNumber - 1]; }
        }
    }

    public class ServerTextControl : IDisposable
    {
        private StringBuilder text = new StringBuilder();
        private StringBuilder rtf = new StringBuilder();

        public ServerTextControl()
        {
            ApplicationFields = new ApplicationFieldCollection(this);
            TextChars = new TextCharCollection(this);
            Selection = new Selection(this);
        }

        public PageSize PageSize { get; set; } = new PageSize();
        public PageMargins PageMargins { get; set; } = new PageMargins();
        public ApplicationFieldCollection ApplicationFields { get; private set; }
        public TextCharCollection TextChars { get; }
        public Selection Selection { get; }

        internal string Text
        {
            get { return text.ToString(); }
        }

        /// <summary>Readies the control for a document.</summary>
        public void Create()
        {
            Clear();
        }

        public void Load(Stream stream, StreamType streamType)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            Load(data.ToArray(), streamType);
        }

        public void Load(string path, StreamType streamType)
        {
            Load(File.ReadAllBytes(path), streamType);
        }

        /// <summary>
        /// Unlike the component, this stub ignores the load settings.
        /// </summary>
        public void Load(string path, StreamType streamType, LoadSettings loadSettings)
        {
            Load(path, streamType);
        }

        public void Select(int start, int length)
        {
            Selection.Start = start;
            Selection.Length = length;
        }

        public void Save(string path, StreamType streamType, SaveSettings saveSettings)
        {
            switch (streamType)
            {
                case StreamType.RichTextFormat:
                    File.WriteAllText(path, rtf + "}", Encoding.ASCII);
                    break;
                case StreamType.PlainAnsiText:
                case StreamType.UnformattedText:
                    File.WriteAllText(path, Text.Replace("\n", "\r\n"), Encoding.GetEncoding(1252));
                    break;
                default:
                    // The component can save Word, WordprocessingML and its internal format, but
                    // this stub throws for them.
                    throw new NotSupportedException("Saving as " + streamType + " is not supported.");
            }
        }

        /// <summary>Lays the text out in lines that fit between the margins and in pages of whole lines.</summary>
        public PageCollection GetPages()
        {
            var pages = new List<Page>();
            using (var measure = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(measure))
            using (Font font = CreateFont())
            {
                float width = (PageSize.Width - PageMargins.Left - PageMargins.Right) * 0.96f;
                int perPage = Math.Max(1, (int)((PageSize.Height - PageMargins.Top - PageMargins.Bottom) * 0.96f / font.GetHeight(96)));
                var lines = new List<string>();
                foreach (string paragraph in Text.Split('\n'))
                {
                    string line = string.Empty;
                    foreach (string word in paragraph.Split(' '))
                    {
                        string longer = line.Length == 0 ? word : line + " " + word;
                        if (line.Length > 0 && g.MeasureString(longer, font).Width > width)
                        {
                            lines.Add(line);
                            line = word;
                        }
                        else line = longer;
                    }
                    lines.Add(line);
                }
                for (int i = 0; i < lines.Count; i += perPage)
                    pages.Add(new Page(this, lines.Skip(i).Take(perPage).ToList()));
            }
            return new PageCollection(pages);
        }

        /// <summary>
        /// Empty in this stub, where the component releases its resources.
        /// </summary>
        public void Dispose()
        {
        }

        internal static Font CreateFont()
        {
            return new Font(FontFamily.GenericSansSerif, 12, GraphicsUnit.Point);
        }

        /// <summary>Adds text at the input position, which must be the end of the document.</summary>
        internal void InsertAtEnd(string plain, string rtfText)
        {
            if (Selection.Start != text.Length || Selection.Length != 0)
                throw new NotSupportedException("Text can only be added at the end of the document.");
            text.Append(plain);
            rtf.Append(rtfText);
            Selection.Start = text.Length;
        }

        internal static string Escape(string s)
        {
            var rtf = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '\\' || c == '{' || c == '}') rtf.Append('\\').Append(c);
                else if (c == '\n') rtf.Append("\\par ");
                else if (c == '\t') rtf.Append("\\tab ");
                else if (c > 127) rtf.Append("\\u").Append((short)c).Append('?');
                else if (c != '\r') rtf.Append(c);
            }
            return rtf.ToString();
        }

        private void Clear()
        {
            text = new StringBuilder();
            rtf = new StringBuilder();
            ApplicationFields = new ApplicationFieldCollection(this);
            Selection.Start = Selection.Length = 0;
        }

        private void Load(byte[] data, StreamType streamType)
        {
            string ansi = Encoding.GetEncoding(1252).GetString(data);
            bool isRtf = ansi.StartsWith("{\\rtf", StringComparison.Ordinal);
            Clear();
            switch (streamType)
            {
                case StreamType.RichTextFormat:
                case StreamType.AllFormats when isRtf:
                    if (!isRtf) throw new FormatException("The data is not RTF.");
                    string body = ansi.TrimEnd();
                    if (!body.EndsWith("}", StringComparison.Ordinal)) throw new FormatException("The RTF data is incomplete.");
                    rtf.Append(body, 0, body.Length - 1);
                    RtfText.Read(body, text, ApplicationFields.Fields);
                    break;
                case StreamType.PlainAnsiText:
                case StreamType.UnformattedText:
                // With AllFormats, any data that does not start with an RTF header is read as
                // plain text, while the component would also detect Word formats.
                case StreamType.AllFormats:
                    text.Append(ansi.Replace("\r\n", "\n"));
                    rtf.Append("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}").Append(Escape(text.ToString()));
                    break;
                default:
                    // The component can load Word, WordprocessingML and its internal format, but
                    // this stub throws for them.
                    throw new NotSupportedException("Loading " + streamType + " documents is not supported.");
            }
            Selection.Start = text.Length;
        }
    }

    /// <summary>Takes the text and the fields out of RTF; other destinations are skipped.</summary>
    internal static class RtfText
    {
        private static readonly HashSet<string> skipped = new HashSet<string>
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "object", "header", "footer", "headerl",
            "headerr", "headerf", "footerl", "footerr", "footerf", "listtable", "listoverridetable"
        };

        private class Group
        {
            public bool Skip, Field;
            public StringBuilder Code, Result;
        }

        internal static void Read(string rtf, StringBuilder text, List<ApplicationField> fields)
        {
            var groups = new Stack<Group>();
            var g = new Group();
            int skipChars = 0;
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    groups.Push(g);
                    g = new Group { Skip = g.Skip, Code = g.Code, Result = g.Result };
                }
                else if (c == '}')
                {
                    if (groups.Count == 0) break;
                    Group parent = groups.Pop();
                    if (g.Field && parent.Code == null && g.Code != null)
                        fields.Add(ApplicationField.FromCode(g.Code.ToString().Trim(), g.Result == null ? string.Empty : g.Result.ToString()));
                    else if (g.Code != null && parent.Field && parent.Code == null) parent.Code = g.Code;
                    else if (g.Result != null && parent.Field && parent.Result == null) parent.Result = g.Result;
                    g = parent;
                }
                else if (c == '\\' && i + 1 < rtf.Length)
                {
                    c = rtf[++i];
                    if (c == '\'' && i + 2 < rtf.Length)
                    {
                        string hex = rtf.Substring(i + 1, 2);
                        i += 2;
                        if (skipChars > 0) skipChars--;
                        else Add(g, text, Encoding.GetEncoding(1252).GetString(new[] { Convert.ToByte(hex, 16) }));
                    }
                    else if (!char.IsLetter(c))
                    {
                        if (c == '*') g.Skip = !string.Equals(rtf.Substring(i + 1, Math.Min(8, rtf.Length - i - 1)), "\\fldinst", StringComparison.Ordinal);
                        else if (c == '\\' || c == '{' || c == '}') Add(g, text, c.ToString());
                    }
                    else
                    {
                        Match m = Regex.Match(rtf.Substring(i, Math.Min(40, rtf.Length - i)), @"^([a-z]+)(-?\d+)? ?");
                        i += m.Length - 1;
                        string word = m.Groups[1].Value;
                        if (word == "par") Add(g, text, "\n");
                        else if (word == "tab") Add(g, text, "\t");
                        else if (word == "u" && m.Groups[2].Success)
                        {
                            Add(g, text, ((char)(ushort)short.Parse(m.Groups[2].Value)).ToString());
                            skipChars = 1;
                        }
                        else if (word == "field") g.Field = true;
                        else if (word == "fldinst") { g.Skip = false; g.Code = new StringBuilder(); }
                        else if (word == "fldrslt") g.Result = new StringBuilder();
                        else if (skipped.Contains(word)) g.Skip = true;
                    }
                }
                else if (c != '\r' && c != '\n')
                {
                    if (skipChars > 0) skipChars--;
                    else Add(g, text, c.ToString());
                }
            }
        }

        /// <summary>Field codes are not document text; field results are, and are kept with the field too.</summary>
        private static void Add(Group g, StringBuilder text, string s)
        {
            if (g.Skip) return;
            if (g.Code != null && g.Result == null) { g.Code.Append(s); return; }
            if (g.Result != null) g.Result.Append(s);
            text.Append(s);
        }
    }
}
