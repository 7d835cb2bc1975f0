/*
 * Parses a legacy annotation byte stream into an AnnotationCollection and turns three kinds of
 * legacy marks into new objects. Freehand lines with exactly two points become ART point marks.
 * Marks whose OiGroup block says "AIRBRUSH" become AirbrushMark, and marks whose OiGroup says
 * "NIC_ICON" become NicMark. Each converted annotation gets its type rewritten to 800.
 * ConvertMarks resets the result lists before parsing, so they hold only the latest conversion.
 * NicMark is a custom mark holding a bitmap, angle, ratio and transparency flags, and bounds, and
 * it round-trips them through string user-data attributes.
 */
namespace GalraNo.ImagingControl.ElteVex 
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using ImageGear.ART;
    using ImageGear.Core;
    using ImageGear.Formats;

    internal class LegacyMarkConversion
    {
        /// <summary>
        /// Replaced on each ConvertMarks. It still holds every parsed annotation, including the
        /// converted ones, whose type is now 800.
        /// </summary>
        public AnnotationCollection Collection { get; set; }
        public List<AirbrushMark> AirbrushMarks { get; private set; }
        public List<NicMark> NicMarks { get; private set; }
        public List<ImGearARTPoint> PointMarks { get; private set; }
        /// <summary>
        /// Holds the NG_PNG bytes of the most recent airbrush mark, or null if that mark had none.
        /// Each airbrush mark overwrites it.
        /// </summary>
        public byte[] PNGData { get; set; }

        public LegacyMarkConversion()
        {
            Clear();
        }

        /// <summary>
        /// Assigns new lists instead of clearing the old ones, so lists a caller read earlier keep
        /// their contents.
        /// </summary>
        private void Clear()
        {
            AirbrushMarks = new List<AirbrushMark>();
            NicMarks = new List<NicMark>();
            PointMarks = new  List<ImGearARTPoint>();
        }

        /// <summary>
        /// The reset must come before parsing, or marks from an earlier call would mix with the new
        /// ones.
        /// </summary>
        public void ConvertMarks(byte[] legacyData)
        {
            Clear();
            Collection = new AnnotationCollection(legacyData);
            CreateNewMarks();
        }

        private void CreateNewMarks()
        {
            string sgroup = string.Empty;
            LegacyIGArt.ART_POINTS hdr;

            foreach (Annotation annotation in Collection.Annotations)
            {
                // Freehand lines are judged only by their OiAnoDat block. The continue keeps them
                // from ever reaching the group check below.
                if (annotation.GetMarkAttributes().dwType == LegacyIGArt.enumART_MARK.ART_MARK_FREEHAND_LINE)
                {
                    foreach (AnnotationBlock block in annotation.Blocks)
                    {
                        if (block.Name == "OiAnoDat")
                        {
                            hdr = new LegacyIGArt.ART_POINTS();
                            // The first 8 bytes hold the ART_POINTS header: maximum point count,
                            // then the actual point count.
                            LegacyImageGearHelper.LoadStructureFromBuffer(ref hdr, block.Data, 0, 8);

                            // Only freehand lines with exactly two points are converted. All
                            // others keep their original type and produce no mark.
                            if (hdr.lPoints != 2)
                                break;

                            AddNewPointMark(annotation, block, hdr);
                            break;
                        }
                    }
                    continue;                    
                }
                
                // For other marks, only the first OiGroup block decides. Group names other than
                // the two below produce nothing, and later OiGroup blocks are ignored.
                foreach (AnnotationBlock block in annotation.Blocks)
                {
                    if (block.Name == "OiGroup")
                    {
                        sgroup = block.ConvertDataToString();

                        if (sgroup == "AIRBRUSH")
                        {
                            AddNewAirbrushMark(annotation);
                        }

                        if (sgroup == "NIC_ICON")
                        {
                            AddNewNicMark(annotation);
                        }

                        break;
                    }
                }                
            }
        }

        /// <summary>
        /// Bounds are rebuilt from edges: left 100 and right 160 give width 60. The type is
        /// rewritten to 800 on the annotation before the mark is built.
        /// </summary>
        private void AddNewAirbrushMark(Annotation annotation)
        {
            LegacyIGArt.ART_MARK_ATTRIBUTES attributes = annotation.GetMarkAttributes();
            attributes.dwType = (LegacyIGArt.enumART_MARK)800;
            annotation.SetMarkAttributes(attributes);
            Byte[] bitmapData = null;

            // Takes the first NG_PNG block. If there is none, bitmapData stays null and is passed
            // to AirbrushMark as null.
            foreach (AnnotationBlock block in annotation.Blocks)
            {
                if (block.Name == "NG_PNG")
                {
                    bitmapData = block.Data;
                    break;
                }
            }

            PNGData = bitmapData;

            ImGearRectangle bounds = new ImGearRectangle((int)attributes.rcBounds.left,
                (int)attributes.rcBounds.top, (int)(attributes.rcBounds.right - attributes.rcBounds.left),
                (int)(attributes.rcBounds.bottom - attributes.rcBounds.top));

            AirbrushMark mark = new AirbrushMark(bounds, bitmapData);
            AirbrushMarks.Add(mark);
        }

        /// <summary>
        /// Scans every block without stopping, so when a name repeats, the last block with that
        /// name wins. The NG_VER value later chooses which bitmap source and settings are used.
        /// </summary>
        private void AddNewNicMark(Annotation annotation)
        {
            LegacyIGArt.ART_MARK_ATTRIBUTES attributes = annotation.GetMarkAttributes();
            attributes.dwType = (LegacyIGArt.enumART_MARK)800;
            annotation.SetMarkAttributes(attributes);
            byte[] tempBitmapData = null;
            byte[] bitmapData = null;
            bool isRatio = false;
            double angle = 0.0;
            double version = 0.0d;

            foreach (AnnotationBlock block in annotation.Blocks)
            {
                if (block.Name == "NG_VER")
                {
                    // NG_VER and NG_ANGLE each store an 8-byte double at the start of the block's
                    // data.
                    version = BitConverter.ToDouble(block.Data, 0);
                }

                if (block.Name == "NG_PNG")
                {
                    tempBitmapData = block.Data;
                }

                if (block.Name == "NG_ANGLE")
                {
                    angle = BitConverter.ToDouble(block.Data, 0);
                }

                if (block.Name == "NG_RATIO")
                {
                    // Only a first byte of exactly 1 means a variable ratio; any other value means
                    // false.
                    isRatio = (block.Data[0] == 1);
                }

                // The OiDIB image is loaded through ImageGear and re-encoded as BMP bytes. These
                // bytes are used only in the version-zero branch.
                if (block.Name == "OiDIB")
                {
                    using (MemoryStream memoryStream = new MemoryStream(block.Data))
                    {
                        ImGearPage page = ImGearFileFormats.LoadPage(memoryStream, 0);
                        Bitmap bitmap = ImGearFileFormats.ExportPageToBitmap(page);

                        using (MemoryStream stream = new MemoryStream())
                        {
                            bitmap.Save(stream, ImageFormat.Bmp);
                            bitmapData = stream.ToArray();
                        }
                    }
                }
            }

            // Version 0.0, from a zero value or no NG_VER block, uses the BMP from OiDIB with a
            // fixed ratio, angle 0 and no white transparency. Without an OiDIB block, bitmapData
            // is null and the NicMark constructor throws when it reads its Length.
            if (version == 0.0d)
            {
                ImGearRectangle bounds = new ImGearRectangle((int)attributes.rcBounds.left,
                (int)attributes.rcBounds.top, (int)(attributes.rcBounds.right - attributes.rcBounds.left),
                (int)(attributes.rcBounds.bottom - attributes.rcBounds.top));

                NicMark mark = new NicMark(bounds, bitmapData, false, 0,
                false, attributes.bHighlighting);

                NicMarks.Add(mark);
            }
            else
            {
                // Any nonzero version uses the NG_PNG bytes and the stored ratio, angle and
                // transparency values.
                ImGearRectangle bounds = new ImGearRectangle((int)attributes.rcBounds.left,
                (int)attributes.rcBounds.top, (int)(attributes.rcBounds.right - attributes.rcBounds.left),
                (int)(attributes.rcBounds.bottom - attributes.rcBounds.top));

                NicMark mark = new NicMark(bounds, tempBitmapData, isRatio, angle,
                attributes.bTransparent, attributes.bHighlighting);

                NicMarks.Add(mark);
            }
        }

        private void AddNewPointMark(Annotation annotation, AnnotationBlock dataBlock, LegacyIGArt.ART_POINTS header)
        {
            LegacyIGArt.ART_MARK_ATTRIBUTES attributes = annotation.GetMarkAttributes();
            attributes.dwType = (LegacyIGArt.enumART_MARK)800;
            annotation.SetMarkAttributes(attributes);
            Point[] points = new Point[header.lPoints];                                    
            // The header marshals to 8 bytes, so for two points the reads are x at byte 8, y at
            // 12, x at 16 and y at 20.
            Int32 offset = Marshal.SizeOf(header);
            Int32 x = 0;
            Int32 y = 0;
                                                    
            for (Int32 i = 0; i < header.lPoints; i++)
            {                
                x = Marshal.ReadInt32(dataBlock.Data, offset);
                offset += sizeof(Int32);

                y = Marshal.ReadInt32(dataBlock.Data, offset);
                offset += sizeof(Int32);

                points[i] = new Point(x, y);                
            }

            // Point coordinates are offsets from the bounds' top-left corner, and only the first
            // point is used. For example, left 200 and x 5 give start X 205.
            ImGearPoint startPoint = new ImGearPoint((int)attributes.rcBounds.left + points[0].X, 
                (int)attributes.rcBounds.top + points[0].Y);
            ImGearRGBQuad color1 = new ImGearRGBQuad(attributes.rgbColor1.rgbRed, attributes.rgbColor1.rgbGreen,
                attributes.rgbColor1.rgbBlue);

            ImGearARTPoint artPoint = new ImGearARTPoint(startPoint, color1);
            // Integer division: a line size of 10 gives width 3, and sizes 0 to 2 give width 0.
            artPoint.Width = (int)attributes.dwLineSize / 3;

            if (color1.Red != 0 || color1.Green != 0 || color1.Blue != 0)
            {
                //this is some crazy magic from the legacy ART image/control.
                //basically this legacy control supported transparency on regular marks,
                //but the marks we are legacy converting were created outside of this control
                //and there is no setting we had to tell if a mark was semi-transparent or not,
                //since most other types of markes there was no such option to be semi-transparent
                //anyway. So basically we have to hardcode to implement this - if the color of the
                //mark is not black and the transparent setting is on, the point will be semi-transparent.
                //this magic number of 125 is what the legacy annotations control internally does for
                //point markes when they have semi-transparency.
                if (attributes.bTransparent)
                {
                    artPoint.Opacity = 125;
                }
            }

            PointMarks.Add(artPoint);
        }
    }
    
    /// <summary>
    /// A custom ART mark that shows a bitmap inside stored bounds. Selection uses the
    /// rectangle-border points from the helper, and statistics come from NicMarkStatistics.
    /// </summary>
    internal class NicMark : ImGearARTCustomMark
    {
        private double m_Angle;
        private ImGearARTMarkStatistics m_Statistics;

        public bool IsWhiteTransparent { get; private set; }
        public bool Highlighting { get; private set; }
        public bool VariableRatio { get; private set; }
        public double Angle
        {
            get { return m_Angle; }
            // Normalizes into the range 0 to 360: -90 becomes 270 and 450 becomes 90. Exactly 360
            // stays 360, because the loop only subtracts while the angle is greater than 360.
            set 
            { 
                double tempAngle = value;
                for (;tempAngle < 0; tempAngle += 360);
                while(tempAngle>360)
                {
                    tempAngle -= 360;
                }
                m_Angle = tempAngle; 
            }
        }
        public System.Drawing.Bitmap Bitmap { get; private set; }
        private byte[] BitmapData { get; set; }
        
        /// <summary>
        /// Kept as a property because GDI+ needs the source stream of a stream-built Bitmap to stay
        /// open for the bitmap's lifetime.
        /// </summary>
        private MemoryStream BitmapStream { get; set; }
        
        public override ImGearARTMarkStatistics Statistics
        {
            get
            {
                // Created on first access and then reused, so there is one statistics object per
                // mark.
                if (m_Statistics == null)
                {
                    m_Statistics = new NicMarkStatistics(this);
                }
                return m_Statistics;
            }
        }

        public override string UserType
        {
            get { return "NicMark"; }
        }

        private ImGearRectangle InternalBounds { get; set; }

        public override ImGearRectangle Bounds
        {
            get
            {
                return InternalBounds;
            }
        }

        public override ImGearARTSelectionType SelectionType
        {
            get { return ImGearARTSelectionType.SelectionTypeArbitrary; }
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<ImGearPoint> SelectionPoints
        {
            get
            {
                List<ImGearPoint> points = ImageGearHelper.RectangularMarkBorderPoints(this);

                return new System.Collections.ObjectModel.ReadOnlyCollection<ImGearPoint>(points);
            }
        }

        /// <summary>
        /// Used when a saved mark is rebuilt; LoadUserData restores the state that
        /// SavePropertiesToUserData wrote.
        /// </summary>
        public NicMark(IDictionary<string, string> userDataAttributes)
            : base(userDataAttributes)
        {
            LoadUserData();            
        }

        /// <summary>
        /// Copies the caller's bytes so the array backing BitmapStream is not shared. The Bitmap is
        /// then decoded from that copy.
        /// </summary>
        public NicMark(ImGearRectangle bounds, byte[] bitmapData, bool variableRatio, double angle, bool isWhiteTransparent, bool highlighting) 
            : base(null)
        {
            this.InternalBounds = bounds;
            this.BitmapData = new byte[bitmapData.Length];
            this.VariableRatio = variableRatio;
            this.Angle = angle;
            this.IsWhiteTransparent = isWhiteTransparent;
            this.Highlighting = highlighting;

            Buffer.BlockCopy(bitmapData, 0, this.BitmapData, 0, bitmapData.Length);

            this.BitmapStream = new MemoryStream(this.BitmapData);
            this.Bitmap = new System.Drawing.Bitmap(BitmapStream);
        }

        /// <summary>
        /// Keeps the given Bitmap instance as is. BitmapData and BitmapStream stay unset on this
        /// path.
        /// </summary>
        public NicMark(ImGearRectangle bounds, System.Drawing.Bitmap bitmap, bool variableRatio, double angle, bool isWhiteTransparent, bool highlighting)
            : base(null)
        {
            this.InternalBounds = bounds;
            this.Bitmap = bitmap;
            this.VariableRatio = variableRatio;
            this.Angle = angle;
            this.IsWhiteTransparent = isWhiteTransparent;
            this.Highlighting = highlighting;
        }

        public override void Move(int offsetX, int offsetY)
        {
            // Shifts the origin and keeps the size.
            InternalBounds = new ImGearRectangle(InternalBounds.Left + offsetX, InternalBounds.Top + offsetY,
                InternalBounds.Width, InternalBounds.Height);
        }

        /// <summary>
        /// The bitmap is turned into bytes by its TypeConverter and stored as base64. The other
        /// values are stored with ToString, which uses the current culture, so LoadUserData must
        /// parse them under the same culture. These keys are exactly the ones LoadUserData reads.
        /// </summary>
        protected override void SavePropertiesToUserData()
        {
            System.ComponentModel.TypeConverter bitmapConvert = System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Bitmap));
            byte[] data = (byte[])bitmapConvert.ConvertTo(this.Bitmap, typeof(byte[]));

            string bitmapString = Convert.ToBase64String(data);
            this.UserDataAttributes["NG_PNG"] = bitmapString;
            this.UserDataAttributes["NG_RATIO"] = this.VariableRatio.ToString();
            this.UserDataAttributes["NG_ANGLE"] = this.Angle.ToString();
            this.UserDataAttributes["NG_TRANSPARENT"] = this.IsWhiteTransparent.ToString();
            this.UserDataAttributes["HIGHLIGHTING"] = this.Highlighting.ToString();

            this.UserDataAttributes["BOUNDS_LEFT"] = this.InternalBounds.Left.ToString();
            this.UserDataAttributes["BOUNDS_TOP"] = this.InternalBounds.Top.ToString();
            this.UserDataAttributes["BOUNDS_WIDTH"] = this.InternalBounds.Width.ToString();
            this.UserDataAttributes["BOUNDS_HEIGHT"] = this.InternalBounds.Height.ToString();
        }

        /// <summary>
        /// A null or empty dictionary leaves every property at its default. Otherwise every key
        /// must be present, or the dictionary indexer throws for the missing key.
        /// </summary>
        private void LoadUserData()
        {
            if (this.UserDataAttributes == null)
            {
                return;
            }

            if (this.UserDataAttributes.Count < 1)
            {
                return;
            }

            string value = this.UserDataAttributes["NG_PNG"];
            this.BitmapData = Convert.FromBase64String(value);

            this.BitmapStream = new MemoryStream(this.BitmapData);
            
            this.Bitmap = new System.Drawing.Bitmap(BitmapStream);

            value = this.UserDataAttributes["NG_RATIO"];
            this.VariableRatio = Convert.ToBoolean(value);

            value = this.UserDataAttributes["NG_ANGLE"];
            this.Angle = Convert.ToDouble(value);

            value = this.UserDataAttributes["NG_TRANSPARENT"];
            this.IsWhiteTransparent = Convert.ToBoolean(value);

            value = this.UserDataAttributes["HIGHLIGHTING"];
            this.Highlighting = Convert.ToBoolean(value);

            int left = int.Parse(this.UserDataAttributes["BOUNDS_LEFT"]);
            int top = int.Parse(this.UserDataAttributes["BOUNDS_TOP"]);
            int width = int.Parse(this.UserDataAttributes["BOUNDS_WIDTH"]);
            int height = int.Parse(this.UserDataAttributes["BOUNDS_HEIGHT"]);

            this.InternalBounds = new ImGearRectangle(left, top, width, height);
        }

        /// <summary>
        /// Replaces the bounds outright, unlike Move, which keeps the size.
        /// </summary>
        public void UpdateBoundary(ImGearRectangle bounds)
        {
            this.InternalBounds = bounds;
        }
    }
}
