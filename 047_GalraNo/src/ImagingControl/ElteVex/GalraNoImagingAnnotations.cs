/*
 * Parses a byte blob of annotation records into a collection. If the blob starts with the 7-byte
 * "GALRANO" marker, 43 bytes are skipped. A length-prefixed header is read next, and then a loop
 * reads 4-byte mode codes and dispatches on them. Mode 2 adds a named block to GlobalSettings.
 * Mode 5 starts an Annotation with its own length-prefixed header, and mode 6 attaches a named
 * block to the latest annotation. Records keep their blob offsets and back-references, so
 * SetMarkAttributes can write an edited header back into the shared blob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GalraNo.ImagingControl.ElteVex
{
    /// <summary>
    /// One annotation record: its header bytes copied from the blob, the blocks that follow it, and
    /// the blob position where that header starts.
    /// </summary>
    public class Annotation
    {
        public AnnotationCollection ParentCollection { get; set; }
        public int Offset { get; set; }
        public byte[] Header { get; set; }
        public List<AnnotationBlock> Blocks { get; private set; }

        public Annotation()
        {
            this.ParentCollection = null;
            this.Offset = 0;
            this.Blocks = new List<AnnotationBlock>();
        }

        /// <summary>
        /// Reads the mark attributes out of the Header bytes through the shared helper. Those bytes
        /// are the ones copied at parse time, or the ones last written by SetMarkAttributes.
        /// </summary>
        internal LegacyIGArt.ART_MARK_ATTRIBUTES GetMarkAttributes()
        {
            LegacyIGArt.ART_MARK_ATTRIBUTES attributes = null;

            LegacyImageGearHelper.LoadStructureFromBuffer<LegacyIGArt.ART_MARK_ATTRIBUTES>(ref attributes, this.Header);

            return attributes;
        }

        internal void SetMarkAttributes(LegacyIGArt.ART_MARK_ATTRIBUTES attributes)
        {
            LegacyImageGearHelper.LoadBufferFromStructure<LegacyIGArt.ART_MARK_ATTRIBUTES>(this.Header, attributes);
            // Copies the whole Header back over the blob at Offset, so the change shows in
            // ParentCollection.Blob. This needs ParentCollection set and Offset at the header
            // start, as Processing_StartNewAnnotation leaves them.
            System.Buffer.BlockCopy(this.Header, 0, this.ParentCollection.Blob, this.Offset, this.Header.Length);
        }

    }

    public class AnnotationBlock
    {
        public Annotation ParentAnnotation { get; set; }
        /// <summary>
        /// Blob position of the block's name-length field, not of its payload.
        /// </summary>
        public int Offset { get; set; }
        public string Name { get; set; }
        public byte[] Data { get; set; }

        public AnnotationBlock()
        {
            this.ParentAnnotation = null;
            this.Offset = 0;
            this.Name = string.Empty;
            this.Data = new byte[0];
        }

        public string ConvertDataToString()
        {
            // Data can be set to null through its public setter, and that case yields an empty
            // string instead of failing.
            if (Data == null)
                return string.Empty;

            return AnnotationCollection.ConvertDataToString(Data, 0, Data.Length);
        }

    }

    public class AnnotationCollection
    {
        /// <summary>
        /// The raw bytes as passed in. Parsed records keep offsets into this same array, and
        /// SetMarkAttributes writes into it.
        /// </summary>
        public byte[] Blob { get; private set; }

        public int HeaderSize { get; set; }
        public byte[] Header { get; set; }
        public int AnnotationSize { get; set; }

        public List<AnnotationBlock> GlobalSettings { get; private set; }
        public List<Annotation> Annotations { get; private set; }

        public AnnotationCollection(byte[] blob)
        {
            this.Blob = blob;

            this.Header = null;
            this.AnnotationSize = 0;
            this.GlobalSettings = new List<AnnotationBlock>();
            this.Annotations = new List<Annotation>();

            // Parsing runs at construction, so malformed data makes the constructor throw. A null
            // blob leaves Header null, HeaderSize 0 and both lists empty.
            ParseAnnotationData();
        }

        private void ParseAnnotationData()
        {
            if (this.Blob == null)
            {
                return;
            }

            int offset = 0;

            //Some annotations are preceded by a "GALRANO" stream of data...
            string firstString = ConvertDataToString(this.Blob, 0, 7);

            if (firstString == "GALRANO")
            {
                // With the marker present, the header-size field is read at byte 43 instead of
                // byte 0.
                offset = 43;
            }

            // Integer fields are read with BitConverter in the platform byte order, and it throws
            // if fewer than 4 bytes remain. EnsureDataAvailable guards only the payload copies.
            this.HeaderSize = BitConverter.ToInt32(this.Blob, offset);
            offset += 4;

            EnsureDataAvailable(offset, this.HeaderSize);
            this.Header = new byte[this.HeaderSize];
            Buffer.BlockCopy(this.Blob, offset, this.Header, 0, this.HeaderSize);
            offset += this.HeaderSize;

            UInt32 parseMode = 0;

            //Start processing all the annotation data..
            while (offset < this.Blob.Length)
            {
                parseMode = BitConverter.ToUInt32(this.Blob, offset);
                offset += 4;

                // Each record starts with a 4-byte mode code. Mode 1 and any unrecognized code
                // consume only that code, so the next 4 bytes are read as another mode.
                switch (parseMode)
                {
                    case 1:
                        Processing_StartGlobalSettings(ref offset);
                        break;
                    case 2:
                        Processing_AddGlobalSettingsBlock(ref offset);
                        break;
                    case 5:
                        Processing_StartNewAnnotation(ref offset);
                        break;
                    case 6:
                        Processing_AddAnnotationBlock(ref offset);
                        break;
                }
            }
        }

        private void Processing_StartGlobalSettings(ref int offset)
        {

        }

        private void Processing_AddGlobalSettingsBlock(ref int offset)
        {
            AnnotationBlock block = ParseBlockData(ref offset);
            if (block != null)
            {
                this.GlobalSettings.Add(block);
            }
        }

        private void Processing_StartNewAnnotation(ref int offset)
        {
            Annotation ann = new Annotation();
            ann.ParentCollection = this;
            this.Annotations.Add(ann);

            // Points past the 4-byte size field, at the first header byte, which is where
            // SetMarkAttributes writes the header back.
            ann.Offset = offset + 4;

            int dbSize = BitConverter.ToInt32(this.Blob, offset);
            offset += 4;

            EnsureDataAvailable(offset, dbSize);
            ann.Header = new byte[dbSize];
            Buffer.BlockCopy(this.Blob, offset, ann.Header, 0, dbSize);
            offset += dbSize;
        }

        private void Processing_AddAnnotationBlock(ref int offset)
        {
            // Mode 6 blocks attach to the most recently started annotation, so a mode 5 record
            // must come before them.
            if (this.Annotations.Count < 1)
            {
                throw new ApplicationException("Encountered an annotation block before starting an annotation?");
            }

            Annotation ann = this.Annotations[this.Annotations.Count - 1];


            AnnotationBlock block = ParseBlockData(ref offset);
            if (block != null)
            {
                block.ParentAnnotation = ann;
                ann.Blocks.Add(block);
            }
        }

        private AnnotationBlock ParseBlockData(ref int offset)
        {
            AnnotationBlock block = new AnnotationBlock();
            block.Offset = offset;

            //Names - first 4 bytes is length of name then follows name payload...
            int nameLen = BitConverter.ToInt32(this.Blob, offset);
            // The stored name length counts its own 4-byte field, so a value of 10 means 6 name
            // bytes follow. A stored value below 4 gives a negative length, which
            // EnsureDataAvailable rejects.
            nameLen -= 4; //Take off the size of the name block...
            offset += 4;

            EnsureDataAvailable(offset, nameLen);
            block.Name = ConvertDataToString(this.Blob, offset, nameLen);
            offset += nameLen;

            //Values/Data - first 4 bytes is length of data then follows data payload...
            //Just save the payload bytes..
            int dataLen = BitConverter.ToInt32(this.Blob, offset);
            offset += 4;
            // Unlike the name length, the data length counts only the payload bytes.
            EnsureDataAvailable(offset, dataLen);
            block.Data = new byte[dataLen];
            Buffer.BlockCopy(this.Blob, offset, block.Data, 0, dataLen);
            offset += dataLen;

            return block;
        }

        private void EnsureDataAvailable(int offset, int length)
        {
            // Comparing length with Blob.Length - offset avoids overflowing offset + length. With
            // a 100-byte blob, offset 96 and length 8, the 8 exceeds the 4 remaining bytes and the
            // check throws.
            if (offset < 0 || length < 0 || offset > this.Blob.Length || length > this.Blob.Length - offset)
            {
                throw new ApplicationException("Annotation data length exceeds the available annotation data.");
            }
        }

        /// <summary>
        /// Decodes the bytes as ASCII and cuts the text at the first NUL, so a fixed-width field
        /// such as "ABC\0\0" yields "ABC". Bytes above 127 decode as '?'.
        /// </summary>
        public static string ConvertDataToString(byte[] data, int offset, int length)
        {
            string value = string.Empty;

            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            value = enc.GetString(data, offset, length);

            int nullPos = value.IndexOf('\0');
            if (nullPos >= 0)
            {
                value = value.Substring(0, nullPos);
            }

            return value;
        }

    }


}
