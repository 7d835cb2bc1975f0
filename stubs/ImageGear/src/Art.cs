// Stand-in for the annotation layer (ART) of the ImageGear imaging toolkit (ImageGear.ART; paid,
// not served by NuGet). Marks are kept in memory, saved and loaded as the stand-in's own XML, and
// burnt into a page by drawing them with System.Drawing. Data in any other annotation format loads
// as a page without marks. Written from its callers (GalraNo.Engine.ImageProcessor and its
// ImagingControl marks): only the members they call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ImageGear.Core;

namespace ImageGear.ART
{
    public enum ImGearARTCoordinatesType
    {
        ImGearARTCoordinatesTypeFlippedImageRelative
    }

    public enum ImGearARTBurnInOptions
    {
        ImGearARTBurnInOptionsFitToWindow
    }

    public enum ImGearARTSelectionType
    {
        Border,
        SelectionTypeArbitrary
    }

    public enum ImGearARTMarkHitTest
    {
        None,
        BorderFillInterior
    }

    /// <summary>A mark on an annotation page, in image pixels.</summary>
    public abstract class ImGearARTMark
    {
        public abstract ImGearRectangle Bounds { get; }

        public bool Selected { get; set; }

        internal string Group { get; set; }

        public abstract void Move(int offsetX, int offsetY);

        internal abstract void Draw(Graphics graphics);
    }

    /// <summary>A dot of the given width, centred on its point; Opacity runs from 0 to 255.</summary>
    public class ImGearARTPoint : ImGearARTMark
    {
        public ImGearARTPoint(ImGearPoint point, ImGearRGBQuad color)
        {
            Point = point;
            Color = color;
            Width = 1;
            Opacity = 255;
        }

        internal ImGearPoint Point { get; private set; }
        internal ImGearRGBQuad Color { get; }
        public int Width { get; set; }
        public int Opacity { get; set; }

        public override ImGearRectangle Bounds
        {
            get { return new ImGearRectangle(Point.X - Width / 2, Point.Y - Width / 2, Width, Width); }
        }

        public override void Move(int offsetX, int offsetY)
        {
            Point = new ImGearPoint(Point.X + offsetX, Point.Y + offsetY);
        }

        internal override void Draw(Graphics graphics)
        {
            ImGearRectangle b = Bounds;
            using (var brush = new SolidBrush(System.Drawing.Color.FromArgb(Opacity, Color.Red, Color.Green, Color.Blue)))
                graphics.FillEllipse(brush, b.Left, b.Top, Math.Max(b.Width, 1), Math.Max(b.Width, 1));
        }
    }

    /// <summary>Text written inside its rectangle, in a font a third of the rectangle's height.</summary>
    public class ImGearARTTextStamp : ImGearARTMark
    {
        private ImGearRectangle bounds;

        public ImGearARTTextStamp(ImGearRectangle bounds, string text, ImGearRGBQuad textColor)
        {
            this.bounds = bounds;
            Text = text;
            TextColor = textColor;
        }

        internal string Text { get; }
        internal ImGearRGBQuad TextColor { get; }

        public override ImGearRectangle Bounds
        {
            get { return bounds; }
        }

        public override void Move(int offsetX, int offsetY)
        {
            bounds = new ImGearRectangle(bounds.Left + offsetX, bounds.Top + offsetY, bounds.Width, bounds.Height);
        }

        internal override void Draw(Graphics graphics)
        {
            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(bounds.Height / 3f, 6f), GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Color.FromArgb(TextColor.Red, TextColor.Green, TextColor.Blue)))
                graphics.DrawString(Text ?? string.Empty, font, brush, bounds.ToRectangle());
        }
    }

    /// <summary>
    /// A mark type written by the application. It keeps its data as string user-data attributes,
    /// filled by SavePropertiesToUserData before the page is saved and handed back to the
    /// IDictionary constructor of the type registered for its UserType when the page is loaded.
    /// </summary>
    public abstract class ImGearARTCustomMark : ImGearARTMark
    {
        protected ImGearARTCustomMark(IDictionary<string, string> userDataAttributes)
        {
            UserDataAttributes = userDataAttributes ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> UserDataAttributes { get; }
        public abstract string UserType { get; }
        public abstract ImGearARTMarkStatistics Statistics { get; }
        public abstract ImGearARTSelectionType SelectionType { get; }
        public abstract ReadOnlyCollection<ImGearPoint> SelectionPoints { get; }

        protected internal virtual void SavePropertiesToUserData()
        {
        }

        /// <summary>Drawn by the controller registered for its UserType; without one it is not drawn.</summary>
        internal override void Draw(Graphics graphics)
        {
            ImGearARTCustomDrawingController controller;
            if (ImGearARTCustomDrawingController.Controllers.TryGetValue(UserType, out controller))
                controller.Draw(this, new ImGearARTDrawingState(graphics));
        }
    }

    /// <summary>Statistics of one mark; the stand-in computes none.</summary>
    public class ImGearARTMarkStatistics
    {
        public ImGearARTMarkStatistics(ImGearARTMark mark)
        {
        }
    }

    /// <summary>What a custom drawing controller draws on; mark and device coordinates are the same here.</summary>
    public class ImGearARTDrawingState
    {
        internal ImGearARTDrawingState(Graphics graphics)
        {
            Graphics = graphics;
        }

        public Graphics Graphics { get; }

        public ImGearRectangle ConvertMarkToDeviceRectangle(ImGearRectangle rectangle)
        {
            return rectangle;
        }

        public ImGearPoint ConvertDeviceToMarkPoint(ImGearPoint point)
        {
            return point;
        }
    }

    public abstract class ImGearARTCustomDrawingController
    {
        internal static readonly Dictionary<string, ImGearARTCustomDrawingController> Controllers = new Dictionary<string, ImGearARTCustomDrawingController>();

        public static void RegisterCustomController(string userType, ImGearARTCustomDrawingController controller)
        {
            lock (Controllers) Controllers[userType] = controller;
        }

        public abstract void Draw(ImGearARTCustomMark mark, ImGearARTDrawingState state);

        public abstract ImGearARTMarkHitTest HitTest(ImGearARTCustomMark mark, ImGearARTDrawingState state, ImGearPoint devicePoint);
    }

    public static class ImGearARTCustomController
    {
        internal static readonly Dictionary<string, Type> MarkTypes = new Dictionary<string, Type>();

        public static void RegisterCustomMark(string userType, Type markType)
        {
            lock (MarkTypes) MarkTypes[userType] = markType;
        }
    }

    /// <summary>The marks of one page, in the order they were added.</summary>
    public class ImGearARTPage
    {
        internal List<ImGearARTMark> Marks { get; } = new List<ImGearARTMark>();

        public void AddMark(ImGearARTMark mark, ImGearARTCoordinatesType coordinatesType)
        {
            AddMark(mark, coordinatesType, null);
        }

        public void AddMark(ImGearARTMark mark, ImGearARTCoordinatesType coordinatesType, string groupName)
        {
            mark.Group = groupName;
            Marks.Add(mark);
        }
    }

    public static class ImGearART
    {
        /// <summary>
        /// Draws the marks onto a copy of the page and returns it; groupNames limits the marks
        /// drawn to those groups, null draws all.
        /// </summary>
        public static ImGearPage BurnIn(ImGearPage page, ImGearARTPage artPage, ImGearARTBurnInOptions options, IEnumerable<string> groupNames)
        {
            var bitmap = ImGearPage.WithResolutionOf(new Bitmap(page.Bitmap.Width, page.Bitmap.Height), page.Bitmap);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.DrawImage(page.Bitmap, 0, 0, page.Bitmap.Width, page.Bitmap.Height);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                foreach (ImGearARTMark mark in artPage.Marks)
                    if (groupNames == null || groupNames.Contains(mark.Group))
                        mark.Draw(g);
            }
            return new ImGearPage(bitmap);
        }

        /// <summary>Reads a page saved by SavePage; other data gives a page without marks.</summary>
        public static ImGearARTPage LoadPage(Stream stream, int pageNumber)
        {
            var page = new ImGearARTPage();
            XElement root;
            try
            {
                root = XElement.Load(stream);
            }
            catch (XmlException)
            {
                return page;
            }
            if (root.Name != "ArtPage")
                return page;
            foreach (XElement m in root.Elements("Mark"))
            {
                ImGearARTMark mark;
                switch ((string)m.Attribute("Type"))
                {
                    case "Point":
                        mark = new ImGearARTPoint(new ImGearPoint((int)m.Attribute("X"), (int)m.Attribute("Y")), ReadColor(m))
                        {
                            Width = (int)m.Attribute("Width"),
                            Opacity = (int)m.Attribute("Opacity")
                        };
                        break;
                    case "TextStamp":
                        mark = new ImGearARTTextStamp(ReadRectangle(m), (string)m.Attribute("Text"), ReadColor(m));
                        break;
                    default:
                        string userType = (string)m.Attribute("UserType");
                        Type type;
                        if (!ImGearARTCustomController.MarkTypes.TryGetValue(userType, out type))
                            throw new InvalidDataException("The custom mark type " + userType + " is not registered.");
                        var attributes = m.Elements("Data").ToDictionary(d => (string)d.Attribute("Name"), d => d.Value);
                        mark = (ImGearARTMark)Activator.CreateInstance(type, new object[] { attributes });
                        break;
                }
                page.AddMark(mark, ImGearARTCoordinatesType.ImGearARTCoordinatesTypeFlippedImageRelative, (string)m.Attribute("Group"));
            }
            return page;
        }

        /// <summary>Writes the page's marks as XML that LoadPage reads back.</summary>
        public static void SavePage(ImGearARTPage page, Stream stream)
        {
            var root = new XElement("ArtPage");
            foreach (ImGearARTMark mark in page.Marks)
            {
                var m = new XElement("Mark");
                if (mark.Group != null) m.SetAttributeValue("Group", mark.Group);
                var point = mark as ImGearARTPoint;
                var stamp = mark as ImGearARTTextStamp;
                var custom = mark as ImGearARTCustomMark;
                if (point != null)
                {
                    m.SetAttributeValue("Type", "Point");
                    m.Add(new XAttribute("X", point.Point.X), new XAttribute("Y", point.Point.Y),
                        new XAttribute("Width", point.Width), new XAttribute("Opacity", point.Opacity));
                    WriteColor(m, point.Color);
                }
                else if (stamp != null)
                {
                    m.SetAttributeValue("Type", "TextStamp");
                    m.SetAttributeValue("Text", stamp.Text);
                    WriteRectangle(m, stamp.Bounds);
                    WriteColor(m, stamp.TextColor);
                }
                else
                {
                    custom.SavePropertiesToUserData();
                    m.SetAttributeValue("Type", "Custom");
                    m.SetAttributeValue("UserType", custom.UserType);
                    foreach (KeyValuePair<string, string> pair in custom.UserDataAttributes)
                        m.Add(new XElement("Data", new XAttribute("Name", pair.Key), pair.Value));
                }
                root.Add(m);
            }
            root.Save(stream);
        }

        private static ImGearRGBQuad ReadColor(XElement m)
        {
            return new ImGearRGBQuad((int)m.Attribute("Red"), (int)m.Attribute("Green"), (int)m.Attribute("Blue"));
        }

        private static void WriteColor(XElement m, ImGearRGBQuad color)
        {
            m.Add(new XAttribute("Red", color.Red), new XAttribute("Green", color.Green), new XAttribute("Blue", color.Blue));
        }

        private static ImGearRectangle ReadRectangle(XElement m)
        {
            return new ImGearRectangle((int)m.Attribute("Left"), (int)m.Attribute("Top"), (int)m.Attribute("Width"), (int)m.Attribute("Height"));
        }

        private static void WriteRectangle(XElement m, ImGearRectangle r)
        {
            m.Add(new XAttribute("Left", r.Left), new XAttribute("Top", r.Top), new XAttribute("Width", r.Width), new XAttribute("Height", r.Height));
        }
    }
}
