// Stand-in for the RTF reading and writing of the Aspose.Words document library (paid, not served
// by NuGet): text, paragraphs, sections, fields and the page setup are kept, other formatting is
// dropped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Aspose.Words.Fields;

namespace Aspose.Words
{
    internal class RtfReader
    {
        /// <summary>Destinations whose text is not document text.</summary>
        private static readonly HashSet<string> skipped = new HashSet<string>
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "object", "header", "footer",
            "headerl", "headerr", "headerf", "footerl", "footerr", "footerf", "listtable",
            "listoverridetable", "rsidtbl", "generator", "xmlnstbl", "themedata", "colorschememapping",
            "latentstyles", "datastore", "pgdsctbl", "footnote", "annotation", "bkmkstart", "bkmkend"
        };

        private readonly Document document;
        private Section section;
        private Paragraph paragraph;
        private readonly StringBuilder text = new StringBuilder();
        private readonly Stack<FieldType> openFields = new Stack<FieldType>();

        /// <summary>Per group: skipped, collecting a field code, is a field.</summary>
        private class Group
        {
            public bool Skip, Code, Field;
            public StringBuilder CodeText;
        }

        internal RtfReader(Document document)
        {
            this.document = document;
        }

        internal void Read(string rtf)
        {
            section = document.Append(new Section());
            paragraph = section.Append(new Paragraph());
            var groups = new Stack<Group>();
            var group = new Group();
            int skipChars = 0;
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    groups.Push(group);
                    group = new Group { Skip = group.Skip, Code = group.Code, CodeText = group.CodeText };
                }
                else if (c == '}')
                {
                    EndGroup(group, groups.Count > 0 ? groups.Peek() : null);
                    if (groups.Count == 0) break;
                    group = groups.Pop();
                }
                else if (c == '\\')
                {
                    i = ControlWord(rtf, i + 1, group, ref skipChars);
                }
                else if (c != '\r' && c != '\n')
                {
                    if (skipChars > 0) skipChars--;
                    else AddText(group, c.ToString());
                }
            }
            Flush();
        }

        /// <summary>Reads the control word or symbol after a backslash; returns the index of its last character.</summary>
        private int ControlWord(string rtf, int i, Group group, ref int skipChars)
        {
            if (i >= rtf.Length) return i;
            char c = rtf[i];
            if (!char.IsLetter(c))
            {
                if (c == '\'' && i + 2 < rtf.Length)
                {
                    byte b = byte.Parse(rtf.Substring(i + 1, 2), NumberStyles.HexNumber);
                    if (skipChars > 0) skipChars--;
                    else AddText(group, Encoding.GetEncoding(1252).GetString(new[] { b }));
                    return i + 2;
                }
                if (c == '*') group.Skip = group.Skip || !IsFieldCode(rtf, i + 1);
                else if (c == '~') AddText(group, "\u00A0");
                else if (c == '\\' || c == '{' || c == '}') AddText(group, c.ToString());
                else if (c == '\n' || c == '\r') NewParagraph(group);
                return i;
            }
            int start = i;
            while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
            string word = rtf.Substring(start, i - start);
            int paramStart = i;
            if (i < rtf.Length && rtf[i] == '-') i++;
            while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
            int? param = i > paramStart ? int.Parse(rtf.Substring(paramStart, i - paramStart)) : (int?)null;
            if (i >= rtf.Length || rtf[i] != ' ') i--;

            switch (word)
            {
                case "par": NewParagraph(group); break;
                case "sect":
                    if (!group.Skip)
                    {
                        NewParagraph(group);
                        section = document.Append(new Section());
                        paragraph = section.Append(new Paragraph());
                    }
                    break;
                case "tab": AddText(group, "\t"); break;
                case "line": AddText(group, "\n"); break;
                case "u":
                    AddText(group, ((char)(param.Value < 0 ? param.Value + 65536 : param.Value)).ToString());
                    skipChars = 1;
                    break;
                case "field": group.Field = true; break;
                case "fldinst":
                    group.Code = true;
                    group.Skip = false;
                    group.CodeText = new StringBuilder();
                    break;
                case "fldrslt":
                    Flush();
                    if (openFields.Count > 0) paragraph.Append(new FieldSeparator(openFields.Peek()));
                    break;
                case "paperw": SetAll(p => p.PageWidth = param.Value / 20.0); break;
                case "paperh": SetAll(p => p.PageHeight = param.Value / 20.0); break;
                case "margl": SetAll(p => p.LeftMargin = param.Value / 20.0); break;
                case "margr": SetAll(p => p.RightMargin = param.Value / 20.0); break;
                case "margt": SetAll(p => p.TopMargin = param.Value / 20.0); break;
                case "margb": SetAll(p => p.BottomMargin = param.Value / 20.0); break;
                default:
                    if (skipped.Contains(word)) group.Skip = true;
                    break;
            }
            return i;
        }

        private static bool IsFieldCode(string rtf, int i)
        {
            return string.CompareOrdinal(rtf, i, "\\fldinst", 0, 8) == 0;
        }

        private void SetAll(Action<PageSetup> set)
        {
            foreach (Section s in document.Sections) set(s.PageSetup);
        }

        private void EndGroup(Group group, Group parent)
        {
            if (group.Code && (parent == null || !parent.Code))
            {
                // The code group ends: the field starts here, with its code as one run.
                string code = group.CodeText.ToString();
                Flush();
                openFields.Push(FieldStart.TypeOf(code));
                paragraph.Append(new FieldStart(openFields.Peek()));
                paragraph.Append(new Run(code));
            }
            else if (group.Field && openFields.Count > 0)
            {
                Flush();
                paragraph.Append(new FieldEnd(openFields.Pop()));
            }
        }

        private void AddText(Group group, string s)
        {
            if (group.Code) group.CodeText.Append(s);
            else if (!group.Skip) text.Append(s);
        }

        private void NewParagraph(Group group)
        {
            if (group.Skip || group.Code) return;
            Flush();
            paragraph = section.Append(new Paragraph());
        }

        private void Flush()
        {
            if (text.Length == 0) return;
            paragraph.Append(new Run(text.ToString()));
            text.Clear();
        }
    }

    internal static class RtfWriter
    {
        internal static string Write(Document document)
        {
            var rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Times New Roman;}}");
            bool first = true;
            foreach (Section section in document.Sections)
            {
                PageSetup p = section.PageSetup;
                if (!first) rtf.Append("\\sect\\sectd");
                rtf.AppendFormat(CultureInfo.InvariantCulture, "\\paperw{0}\\paperh{1}\\margl{2}\\margr{3}\\margt{4}\\margb{5}",
                    Twips(p.PageWidth), Twips(p.PageHeight), Twips(p.LeftMargin), Twips(p.RightMargin), Twips(p.TopMargin), Twips(p.BottomMargin));
                var paragraphs = section.GetChildNodes(NodeType.Paragraph, false);
                int n = 0;
                foreach (Paragraph paragraph in paragraphs)
                {
                    rtf.Append("\\pard ");
                    var openFields = new Stack<bool>(); // per open field: separator written
                    foreach (Node node in paragraph.Children)
                    {
                        switch (node.NodeType)
                        {
                            case NodeType.FieldStart:
                                rtf.Append("{\\field{\\*\\fldinst ");
                                openFields.Push(false);
                                break;
                            case NodeType.FieldSeparator:
                                rtf.Append("}{\\fldrslt ");
                                openFields.Pop();
                                openFields.Push(true);
                                break;
                            case NodeType.FieldEnd:
                                rtf.Append(openFields.Pop() ? "}}" : "}{\\fldrslt }}");
                                break;
                            default:
                                Escape(node.GetText(), rtf);
                                break;
                        }
                    }
                    if (++n < paragraphs.Count) rtf.Append("\\par\r\n");
                }
                first = false;
            }
            return rtf.Append("}").ToString();
        }

        private static int Twips(double points)
        {
            return (int)Math.Round(points * 20);
        }

        private static void Escape(string s, StringBuilder rtf)
        {
            foreach (char c in s)
            {
                if (c == '\\' || c == '{' || c == '}') rtf.Append('\\').Append(c);
                else if (c == '\t') rtf.Append("\\tab ");
                else if (c == '\n' || c == '\v') rtf.Append("\\line ");
                else if (c == '\r') continue;
                else if (c > 127) rtf.Append("\\u").Append((short)c).Append('?');
                else rtf.Append(c);
            }
        }
    }
}
