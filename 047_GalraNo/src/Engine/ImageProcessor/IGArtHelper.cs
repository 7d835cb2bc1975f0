namespace GalraNo.Engine.ImageProcessor
{
  using System;
  using System.Collections.Specialized;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Drawing;
  using System.Text;
  using System.Drawing.Imaging;


  /// <summary>
  /// An abstrction of helper methods used to deal with code-accessible annotations in the C# framework.
  /// </summary>
  public static class IGArtHelper
  {
    #region Methods

    /// <summary>
    /// Queries a determined ART block.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The name of the block to query.</param>
    /// <param name="index">The index of the mark to query (null for global blocks).</param>
    /// <param name="buffer">The returned buffer containing the block's data, or an empty buffer if the block does not exist.</param>
    public static void GetBlock(IntPtr imageGearHandle, string blockName, uint? index, ref byte[] buffer)
    {
      var length = (uint)0;
      buffer = new byte[0];
      if (index != null)
      {
        // UInt32.MaxValue is treated as no mark, so the buffer stays empty without querying.
        if (index.Value == UInt32.MaxValue)
        {
          return;
        }
        // The first query passes no buffer and only reports the block size. A size of zero means
        // the block does not exist.
        IGArt.ART_mark_block_query(imageGearHandle, index.Value, AsciiEncoding.GetBytes(blockName), IntPtr.Zero, ref length);
        if (length == 0)
        {
          return;
        }
        buffer = new byte[length];
        // The second query fills a buffer sized from the first one.
        IGArt.ART_mark_block_query(imageGearHandle, index.Value, AsciiEncoding.GetBytes(blockName), buffer);
      }
      else
      {
        IGArt.ART_global_block_query(imageGearHandle, AsciiEncoding.GetBytes(blockName), IntPtr.Zero, ref length);
        if (length == 0)
        {
          return;
        }
        buffer = new byte[length];
        IGArt.ART_global_block_query(imageGearHandle, AsciiEncoding.GetBytes(blockName), buffer);
      }
    }

    /// <summary>
    /// Queries a determined ART block containing string data.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The name of the block to query.</param>
    /// <param name="markIndex">The index of the mark to query (null for global blocks).</param>
    /// <param name="text">The returned string found in the block, or null if the block does not exist.</param>
    public static void GetBlock(IntPtr imageGearHandle, string blockName, uint? markIndex, ref string text)
    {
      // The output is reset first, so a missing block returns null instead of a stale value.
      text = null;
      var buffer = IntPtr.Zero;
      var size = (uint)0;
      GetBlock(imageGearHandle, blockName, markIndex, ref buffer, ref size);
      if (size == 0)
      {
        return;
      }
      text = Marshal.PtrToStringAnsi(buffer);
      Marshal.FreeCoTaskMem(buffer);
    }

    /// <summary>
    /// Queries a determined ART block containing image data.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The name of the block to query.</param>
    /// <param name="markIndex">The index of the mark to query (null for global blocks).</param>
    /// <param name="bitmap">The returned image found in the block, or null if the block does not exist.</param>
    public static void GetBlock(IntPtr imageGearHandle, string blockName, uint? markIndex, ref Bitmap bitmap)
    {
      bitmap = null;
      byte[] buffer = null;
      GetBlock(imageGearHandle, blockName, markIndex, ref buffer);
      // An empty buffer means the block is missing, and the bitmap is left null.
      if (buffer == null || buffer.Length == 0)
      {
        return;
      }
      using (var memoryStream = new MemoryStream(buffer))
      {
        var bufBitmap = new Bitmap(memoryStream);
        // The copy is taken while the stream is still open, so the returned bitmap does not depend
        // on the stream that is disposed below.
        bitmap = new Bitmap(bufBitmap);
      }
    }

    /// <summary>
    /// Queries a determined ART block containing double precision floating point data.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The name of the block to query.</param>
    /// <param name="markIndex">The index of the mark to query (null for global blocks).</param>
    /// <param name="value">The returned value found in the block, or 0 if the block does not exist.</param>
    public static void GetBlock(IntPtr imageGearHandle, string blockName, uint? markIndex, ref double value)
    {
      // The output is reset first, so a missing block returns 0.
      value = 0;
      var buffer = IntPtr.Zero;
      var size = (uint)0;
      GetBlock(imageGearHandle, blockName, markIndex, ref buffer, ref size);
      if (size == 0)
      {
        return;
      }
      var data = new Double[1];
      // The first 8 bytes are read as one double, the layout that SetBlock(double) writes.
      Marshal.Copy(buffer, data, 0, 1);
      Marshal.FreeCoTaskMem(buffer);
      value = data[0];
    }

    /// <summary>
    /// Queries a determined ART block containing boolean data.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The name of the block to query.</param>
    /// <param name="markIndex">The index of the mark to query (null for global blocks).</param>
    /// <param name="flag">The returned value found in the block, or false if the block does not exist.</param>
    public static void GetBlock(IntPtr imageGearHandle, string blockName, uint? markIndex, ref bool flag)
    {
      // The output is reset first, so a missing block returns false.
      flag = false;
      var buffer = IntPtr.Zero;
      var size = (uint)0;
      GetBlock(imageGearHandle, blockName, markIndex, ref buffer, ref size);
      if (size == 0)
      {
        return;
      }
      var data = new Byte[1];
      Marshal.Copy(buffer, data, 0, 1);
      Marshal.FreeCoTaskMem(buffer);
      // Only a stored byte of 1 reads as true. SetBlock(bool) writes 1 or 0.
      flag = data[0] == 1;
    }

    /// <summary>
    /// Queries a determined ART block.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The name of the block to query.</param>
    /// <param name="index">The index of the mark to query (null for global blocks).</param>
    /// <param name="buffer">The returned buffer containing the block's data, or <see cref="IntPtr.Zero"/> if the block does not exist.</param>
    /// <param name="size">The returned size of the buffer in bytes, or 0 if the block does not exist.</param>
    /// <remarks>
    /// After use, the buffer must be freed using <see cref="Marshal.FreeCoTaskMem"/>.
    /// </remarks>
    public static void GetBlock(IntPtr imageGearHandle, string blockName, uint? index, ref IntPtr buffer, ref uint size)
    {
      buffer = IntPtr.Zero;
      size = 0;
      if (index != null)
      {
        // UInt32.MaxValue is treated as no mark, so the pointer stays zero and the size stays 0
        // without querying.
        if (index.Value == UInt32.MaxValue)
        {
          return;
        }
        // The first query passes no buffer and only reports the size. When it is zero, nothing is
        // allocated and the caller has nothing to free.
        IGArt.ART_mark_block_query(imageGearHandle, index.Value, AsciiEncoding.GetBytes(blockName), IntPtr.Zero, ref size);
        if (size == 0)
        {
          return;
        }
        // The caller owns this memory and must release it with FreeCoTaskMem after reading.
        buffer = Marshal.AllocCoTaskMem((int)size);
        IGArt.ART_mark_block_query(imageGearHandle, index.Value, AsciiEncoding.GetBytes(blockName), buffer, ref size);
      }	
      else
      {
        IGArt.ART_global_block_query(imageGearHandle, AsciiEncoding.GetBytes(blockName), IntPtr.Zero, ref size);
        if (size == 0)
        {
          return;
        }
        buffer = Marshal.AllocCoTaskMem((int)size);
        IGArt.ART_global_block_query(imageGearHandle, AsciiEncoding.GetBytes(blockName), buffer, ref size);
      }
    }			

    /// <summary>
    /// Adds or modifies an ART block containing string data.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The path/name of the block to set.</param>
    /// <param name="markIndex">The index of the mark to which to add/modify the block (null for global blocks).</param>
    /// <param name="text">The string data to insert.</param>
    public static void SetBlock(IntPtr imageGearHandle, string blockName, uint? markIndex, string text)
    {
      var buffer = Marshal.StringToCoTaskMemAnsi(text);
      // The size is the character count plus one for the null terminator that
      // StringToCoTaskMemAnsi appends. For example, "abc" is stored as 4 bytes.
      SetBlock(imageGearHandle, blockName, markIndex, buffer, (uint)(text.Length + 1));
      Marshal.FreeCoTaskMem(buffer);
    }

    /// <summary>
    /// Adds or modifies an ART block containing image data.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The path/name of the block to set.</param>
    /// <param name="markIndex">The index of the mark to which to add/modify the block (null for global blocks).</param>
    /// <param name="bitmap">The image data to insert.</param>
    public static void SetBlock(IntPtr imageGearHandle, string blockName, uint? markIndex, Bitmap bitmap)
    {
      using (var memoryStream = new MemoryStream())
      {
        // Images are stored as PNG bytes, which GetBlock(Bitmap) decodes through the Bitmap stream
        // constructor.
        bitmap.Save(memoryStream, ImageFormat.Png);
        SetBlock(imageGearHandle, blockName, markIndex, memoryStream.ToArray());
      }
    }

    /// <summary>
    /// Adds or modifies an ART block containing double-precision floating point data.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The path/name of the block to set.</param>
    /// <param name="markIndex">The index of the mark to which to add/modify the block (null for global blocks).</param>
    /// <param name="value">The value to insert.</param>
    public static void SetBlock(IntPtr imageGearHandle, string blockName, uint? markIndex, double value)
    {
      var dataArray = new Double[1];
      dataArray[0] = value;
      var size = Marshal.SizeOf(typeof(Double));
      var pTest = Marshal.AllocCoTaskMem(size);
      Marshal.Copy(dataArray, 0, pTest, 1);
      SetBlock(imageGearHandle, blockName, markIndex, pTest, (uint)size);
      Marshal.FreeCoTaskMem(pTest);
    }

    /// <summary>
    /// Adds or modifies an ART block containing boolean data.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The path/name of the block to set.</param>
    /// <param name="markIndex">The index of the mark to which to add/modify the block (null for global blocks).</param>
    /// <param name="flag">The flag to insert.</param>
    public static void SetBlock(IntPtr imageGearHandle, string blockName, uint? markIndex, bool flag)
    {
      var dataArray = new Byte[1];
      dataArray[0] = flag ? (Byte)1 : (Byte)0;
      var size = Marshal.SizeOf(typeof(Byte));
      var pTest = Marshal.AllocCoTaskMem(size);
      Marshal.Copy(dataArray, 0, pTest, 1);
      SetBlock(imageGearHandle, blockName, markIndex, pTest, (uint)size);
      Marshal.FreeCoTaskMem(pTest);
    }

    /// <summary>
    /// Adds or modifies an ART block using a byte array.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The path/name of the block to set.</param>
    /// <param name="index">The index of the mark to which to add the block (null for global blocks).</param>
    /// <param name="buffer">The array data to insert.</param>
    public static void SetBlock(IntPtr imageGearHandle, string blockName, uint? index, byte[] buffer)
    {
      if (index != null)
      {
        IGArt.ART_mark_block_create(imageGearHandle, index.Value, AsciiEncoding.GetBytes(blockName), buffer);
      }
      else
      {
        IGArt.ART_global_block_create(imageGearHandle, AsciiEncoding.GetBytes(blockName), buffer);
      }			
    }

    /// <summary>
    /// Adds or modifies an ART block using an unmanaged pointer.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The path/name of the block to set.</param>
    /// <param name="index">The index of the mark to which to add/modify the block (null for global blocks).</param>
    /// <param name="buffer">The unmanaged pointer to the data to set in the block.</param>
    /// <param name="size">The size of the buffer, in bytes.</param>
    public static void SetBlock(IntPtr imageGearHandle, string blockName, uint? index, IntPtr buffer, uint size)
    {
      if (index != null)
      {
        IGArt.ART_mark_block_create(imageGearHandle, index.Value, AsciiEncoding.GetBytes(blockName), buffer, size);
      }
      else
      {
        IGArt.ART_global_block_create(imageGearHandle, AsciiEncoding.GetBytes(blockName), buffer, size);
      }			
    }

    /// <summary>
    /// Adds an ART block containing structured data.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The path/name of the block to set.</param>
    /// <param name="index">The index of the mark to which to add the block (null for global blocks).</param>
    /// <param name="blockData">The structure to set in the block.</param>
    public static void SetBlock(IntPtr imageGearHandle, string blockName, uint? index, object blockData)
    {
      // The size comes from the marshaled layout of blockData, so it must be a structure that
      // Marshal can lay out.
      var size = Marshal.SizeOf(blockData);
      var marshalField = Marshal.AllocCoTaskMem(size);
      Marshal.StructureToPtr(blockData, marshalField, false);
      SetBlock(imageGearHandle, blockName, index, marshalField, (uint)size);
      Marshal.FreeCoTaskMem(marshalField);
    }

    /// <summary>
    /// Sets a text/OiAnText/ART_TEXTPRIVDATA structure with a determined mark/header/text.
    /// </summary>
    /// <param name="imageGearHandle"></param>
    /// <param name="markIndex"></param>
    /// <param name="header"></param>
    /// <param name="text"></param>
    public static void SetBlock_ART_TEXTPRIVDATA(IntPtr imageGearHandle, uint? markIndex, IGArt.ART_TEXTPRIVDATA header, string text)
    {
      // A null text is stored as a single null character. A text that does not already end in a
      // null gets one appended, so the stored text is always null-terminated and at least one
      // character long.
      if (text == null)
      {
        text = "\0";
      }
      else if (text.Length == 0 || text.Substring(text.Length - 1) != "\0")
      {
        text += "\0";
      }
      // The stored length includes the terminating null. For example, "abc" becomes "abc\0" and
      // lAnoTextLength is 4.
      header.lAnoTextLength = text.Length;
      // The block is one allocation holding the header structure followed directly by the text
      // bytes. For a 4-character text, the size is the header size plus 4.
      var size = Marshal.SizeOf(header) + header.lAnoTextLength;
      var ptr = Marshal.AllocCoTaskMem(size);
      Marshal.StructureToPtr(header, ptr, false);
      // The text is copied just past the header, at the same offset GetBlock_ART_TEXTPRIVDATA
      // reads it from.
      Marshal.Copy(AsciiEncoding.GetBytes(text), 0, (IntPtr)(ptr.ToInt64() + Marshal.SizeOf(header)), text.Length);
      SetBlock(imageGearHandle, "OiAnText", markIndex, ptr, (uint)size);
      Marshal.FreeCoTaskMem(ptr);
    }

    /// <summary>
    /// Sets a text/OiGroup/ART_BLOCK_GROUP structure with a determined mark index and text string.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="markIndex">The mark index for which to set the block data.</param>
    /// <param name="text">The text string to set.</param>
    public static void SetBlock_ART_BLOCK_GROUP(IntPtr imageGearHandle, uint? markIndex, string text)
    {
      if (String.IsNullOrEmpty(text))
      {
        // An empty or null group name is replaced, so the block never holds an empty name.
        text = "[Untitled]";
      }

      // The block name passed here includes an explicit null character.
      IGArtHelper.SetBlock(imageGearHandle, "OiGroup\0", markIndex, text);
    }

    /// <summary>
    /// Sets a OiAnoDat ART_POINTS structure in a mark 
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="markIndex">The mark index for which to set the block data.</param>
    /// <param name="points">The points to insert in the buffer.</param>
    public static void SetBlock_ART_POINTS(IntPtr imageGearHandle, uint? markIndex, Point[] points)
    {
        IGArt.ART_POINTS pointsStruct = new IGArt.ART_POINTS();
        // Both the capacity and the used count are set to the array length, so the block holds
        // exactly these points.
        pointsStruct.lMaxPoints = points.Length;
        pointsStruct.lPoints = points.Length;

        // The block is the header plus two 4-byte integers per point. For example, 3 points add 24
        // bytes after the header.
        int allocSize = (Marshal.SizeOf(pointsStruct) + points.Length * 2 * sizeof(int));
        IntPtr pointsMemBlock = Marshal.AllocCoTaskMem(allocSize);

        Marshal.StructureToPtr(pointsStruct, pointsMemBlock, false);
        // Points are written right after the header as X then Y pairs.
        int offset = Marshal.SizeOf(pointsStruct);

        foreach (Point myPoint in points)
        {
            Marshal.WriteInt32(pointsMemBlock, offset, myPoint.X);
            offset += 4;
            Marshal.WriteInt32(pointsMemBlock, offset, myPoint.Y);
            offset += 4;
        }

        GalraNo.Engine.ImageProcessor.IGArtHelper.SetBlock(imageGearHandle, "OiAnoDat", markIndex, pointsMemBlock, (uint)allocSize);

        Marshal.FreeCoTaskMem(pointsMemBlock);
    }

   
    /// <summary>
    ///    Exports an image as a DIB and sets it as the data of an ART block.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="blockName">The path/name of the block to set.</param>
    /// <param name="index">The index of the mark to which to add the block (null for global blocks).</param>
    /// <param name="structImageGearHandle">Handle to the image to export.</param>
    public static void SetBlock_Dib(IntPtr imageGearHandle, string blockName, uint? index, IntPtr structImageGearHandle)
    {

        IGCore.AT_DIB_EXPORT_OPTIONS dibExportOptions = new IGCore.AT_DIB_EXPORT_OPTIONS
        {
            Format = IGCore.enumIGDIBExportFormats.IG_DIB_EXPORT_FORMAT_IG_LEGACY,
            UseAlpha = 0,
            imgRect = new IGCore.AT_RECTANGLE(0, 0, 0, 0),
        };

        int imageDataSize = 0;
        // The export size is calculated first, so the buffer allocated below fits the DIB exactly.
        IGCore.IG_image_DIB_export_size_calc(structImageGearHandle, ref imageDataSize, dibExportOptions);

        IntPtr buffer = Marshal.AllocCoTaskMem(imageDataSize);
        IGCore.IG_image_DIB_export(structImageGearHandle, buffer, imageDataSize, dibExportOptions);

        IGArtHelper.SetBlock(imageGearHandle, blockName, index, buffer, (uint)imageDataSize);
        

        Marshal.FreeCoTaskMem(buffer);
    }

    /// <summary>
    /// Deletes an array of marks.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="markIndexes">The indexes of the marks to delete.</param>
    public static void DeleteMultiple(IntPtr imageGearHandle, uint[] markIndexes)
    {
      // Undo recording is switched on before the deletions and off after them, so every deletion
      // falls inside one recorded span.
      IGArt.ART_edit_undo_record(imageGearHandle, true);
      foreach (var markIndex in markIndexes)
      {
        IGArt.ART_mark_delete(imageGearHandle, markIndex);
      }
      IGArt.ART_edit_undo_record(imageGearHandle, false);
    }

    /// <summary>
    /// Deletes an ART block from either a global-level block, or mark-level block.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="markIndex">The index of the mark to delete the block from (null for global blocks).</param>
    /// <param name="block">The name of the block to delete.</param>
    public static void DeleteBlock(IntPtr imageGearHandle, uint? markIndex, string block)
    {
      var buffer = AsciiEncoding.GetBytes(block);
      var size = (uint)0;
      if (markIndex != null)
      {
        // The block is deleted only when a query reports a nonzero size, so deleting a missing
        // block does nothing.
        IGArt.ART_mark_block_query(imageGearHandle, markIndex.Value, buffer, IntPtr.Zero, ref size);
        if (size > 0)
        {
          IGArt.ART_mark_block_delete(imageGearHandle, markIndex.Value, buffer);
        }
      }
      else
      {
        // The same size check applies to global blocks. A missing block is left untouched.
        IGArt.ART_global_block_query(imageGearHandle, buffer, IntPtr.Zero, ref size);
        if (size > 0)
        {
          IGArt.ART_global_block_delete(imageGearHandle, buffer);
        }
      }
    }

    /// <summary>
    /// Querys the ART for its marks.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <returns>An array of mark indexes.</returns>
    public static uint[] GetMarks(IntPtr imageGearHandle)
    {
      var markCount = (uint)0;
      IGArt.ART_mark_count(imageGearHandle, ref markCount);
      var markIndex = (UInt32)0;
      var markIndexes = new UInt32[markCount];
      if (markCount > 0)
      {
        var arrayIndex = 0;
        var mAttributes = new IGArt.ArtMarkAttributes();
        IGArt.ART_mark_first(imageGearHandle, ref markIndex, mAttributes);
        // UInt32.MaxValue ends the mark list. The array was sized from ART_mark_count, so the walk
        // relies on that count matching the number of marks enumerated.
        while (markIndex != UInt32.MaxValue)
        {
          markIndexes[arrayIndex++] = markIndex;
          IGArt.ART_mark_next(imageGearHandle, ref markIndex, mAttributes);
        }
      }
      return markIndexes;
    }

    /// <summary>
    /// Querys the ART for an array of names of blocks from a global- or mark-level block.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="index">The index to query, or null for global-level blocks.</param>
    /// <returns>An array of string values representing the names of the blocks.</returns>
    public static StringCollection GetBlockNames(IntPtr imageGearHandle, uint? index)
    {
      var ba = new StringCollection();
      // Block names are read into an 8-byte buffer. A name whose first byte is zero ends the walk.
      var blockName = new byte[8];
      // Only mark-level names are listed. With a null index, the collection is returned empty.
      if (index != null)
      {
        IGArt.ART_mark_block_first(imageGearHandle, index.Value, blockName);
        while (blockName[0] != 0)
        {
          // All 8 bytes are decoded, so a shorter name keeps its trailing null characters.
          ba.Add(AsciiEncoding.GetString(blockName));
          IGArt.ART_mark_block_next(imageGearHandle, index.Value, blockName);
        }
      }
      return ba;
    }

    /// <summary>
    /// Calculates the boundary of an ART mark for drawing purposes.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="hWnd">The handle of the window, or <see cref="IntPtr.Zero"/> to query by device-context only.</param>
    /// <param name="hDC">The device-context by which to query the boundary.</param>
    /// <param name="ma">The mark attributes to use as a basis for the query.</param>
    /// <param name="bounds">The resulting boundary for drawing calls by the mark.</param>
    public static void CalculateDrawBoundary(IntPtr imageGearHandle, IntPtr hWnd, IntPtr hDC, IGArt.ArtMarkAttributes ma, ref IGCore.AT_RECT bounds)
    {
      var rect = ma.rcBounds.GetRectangle();
      var pts = new IGCore.AT_POINT[2];
      pts[0] = new IGCore.AT_POINT(rect.Left, rect.Top);
      pts[1] = new IGCore.AT_POINT(rect.Right, rect.Bottom);
      if (hWnd == IntPtr.Zero)
      {
        IGCore.IG_dspl_image_to_device(imageGearHandle, 0xfffffffe, IntPtr.Zero, hDC, pts, 2);
      }
      else
      {
        IGCore.IG_dspl_image_to_device(imageGearHandle, 0, hWnd, hDC, pts, 2);
      }
      // The device conversion can swap the corners, so min and max normalize the rectangle to a
      // positive width and height. For example, (10,40) and (30,5) give x 10, y 5, width 20,
      // height 35.
      var p1 = new Point(Math.Min(pts[0].x, pts[1].x), Math.Min(pts[0].y, pts[1].y));
      var p2 = new Point(Math.Max(pts[0].x, pts[1].x), Math.Max(pts[0].y, pts[1].y));
      var resRect = new Rectangle(p1.X, p1.Y, p2.X - p1.X, p2.Y - p1.Y);
      bounds = new IGCore.AT_RECT(resRect);
    }

    /// <summary>
    /// Adjusts an ART text mark's boundary to fit the current mark state.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="hWnd">The handle of the window.</param>
    /// <param name="index">The mark index to check.</param>
    public static void AdjustTextBorder(IntPtr imageGearHandle, IntPtr hWnd, uint index)
    {
      var ma = new IGArt.ArtMarkAttributes();
      IGArt.ART_mark_query(imageGearHandle, index, ma);
      IGCore.AT_RECT newBounds = new IGCore.AT_RECT(0, 0, 0, 0);
      var overflows = (uint)0;
      // The overflow check fills newBounds. The mark is modified only when the check reports an
      // overflow.
      IGArt.ART_GUI_text_overflow_check(imageGearHandle, 0, hWnd, index, newBounds, ref overflows);
      if (overflows > 0)
      {
        ma.rcBounds = newBounds;
        IGArt.ART_mark_modify(imageGearHandle, index, ma);
      }
    }

    /// <summary>
    /// Adjusts an ART text mark's font to fit the current mark state.
    /// </summary>
    /// <param name="imageGearHandle">Handle to the ImageGear COM control.</param>
    /// <param name="hWnd">The handle of the window.</param>
    /// <param name="index">The mark index to check.</param>
    public static void AdjustTextFont(IntPtr imageGearHandle, IntPtr hWnd, uint index)
    {
      var ma = new IGArt.ArtMarkAttributes();
      IGArt.ART_mark_query(imageGearHandle, index, ma);
      var newBounds = new IGCore.AT_RECT(0, 0, 0, 0);
      var overflows = (uint)0;
      var originalHeight = ma.lfFont.lfHeight;
      var adjustment = (-1);
      // The step always moves the height toward zero. For example, -12 goes to -11 and then -10,
      // while 12 goes to 11.
      if (ma.lfFont.lfHeight < 0)
      {
        adjustment = 1;
      }
      IGArt.ART_GUI_text_overflow_check(imageGearHandle, 0, hWnd, index, newBounds, ref overflows);
      // The loop stops either when the text fits or when the height reaches zero, so it cannot
      // step past zero.
      while (overflows > 0 && ma.lfFont.lfHeight != 0)
      {
        ma.lfFont.lfHeight += adjustment;
        IGArt.ART_mark_modify(imageGearHandle, index, ma);
        IGArt.ART_GUI_text_overflow_check(imageGearHandle, 0, hWnd, index, newBounds, ref overflows);
      }
      // A height that reached zero is not written back, and neither is one that never changed.
      if (ma.lfFont.lfHeight != 0 && ma.lfFont.lfHeight != originalHeight)
      {
        IGArt.ART_mark_modify(imageGearHandle, index, ma);
      }
    }

    public static uint CalculateTextMarkHeight(IntPtr imageGearHandle, IntPtr hWnd, string text, Font font)
    {
      var result = (uint)0;

      uint pixelWidth = 0;
      uint pixelHeight = 0;
      uint bits = 0;
      IGCore.IG_image_dimensions_get(imageGearHandle, ref pixelWidth, ref pixelHeight, ref bits);
      float imageGearXDpi = 0, imageGearYDpi = 0;
      GalraNo.Engine.ImageProcessor.IGCoreHelper.GetDpi(imageGearHandle, ref imageGearXDpi, ref imageGearYDpi);
      // Native image width in Inches
      var imageWidthInInches = pixelWidth / (uint)imageGearXDpi;

      using (var screen = Graphics.FromHwnd(hwnd: IntPtr.Zero))
      {
          // Measuring in inches lets the height be scaled by the image DPI below.
          screen.PageUnit = GraphicsUnit.Inch;
          // The height in inches times the vertical DPI gives image pixels. For example, 0.5 inch
          // at 300 DPI gives 150.
          result = (uint)(screen.MeasureString(text, font, (int)imageWidthInInches).Height * imageGearYDpi/*dotsPerInch*/);
      }
      return result;
    }

    /// <summary>
    /// Retrieves the data associated with the <c>IGArt.ART_TEXTPRIVDATA</c> blocks for a given mark index.
    /// </summary>
    /// <param name="hIGear">The ImageGear COM control instance.</param>
    /// <param name="markIndex">The mark index for which to return text blocks.</param>
    /// <param name="header">The header representing the style of the text mark.</param>
    /// <param name="text">The text associated with the mark index.</param>
    public static void GetBlock_ART_TEXTPRIVDATA(IntPtr hIGear, uint? markIndex, ref IGArt.ART_TEXTPRIVDATA header, ref string text)
    {
      // The header and text are reset first, so a missing block returns left-aligned, unrotated
      // defaults and an empty string.
      header.lOrientation = IGArt.enumTEXT_ORIENTATION.Rotate0;
      header.lAlign = IGArt.enumART_TEXT_ALIGN.ART_TEXT_LEFT;
      header.lAnoTextLength = 0;
      text = "";

      IntPtr textDataPtr = IntPtr.Zero;
      uint dataSize = 0;

      IGArtHelper.GetBlock(hIGear, "OiAnText", markIndex, ref textDataPtr, ref dataSize);
      if (dataSize == 0)
      {
        return;
      }

      // The header is filled from the start of the block. The text bytes that follow it are copied
      // out separately below.
      Marshal.PtrToStructure(textDataPtr, header);

      //Read bytes in, and store as ascii
      var textData = new Byte[dataSize];
      Marshal.Copy(textDataPtr, textData, 0, (int)dataSize);
      Marshal.FreeCoTaskMem(textDataPtr);

      var textIndex = Marshal.SizeOf(typeof(IGArt.ART_TEXTPRIVDATA));
      // lAnoTextLength counts the trailing null that SetBlock_ART_TEXTPRIVDATA writes, so one is
      // subtracted to leave it out of the returned string. The text bytes start right after the
      // fixed-size header structure.
      text = AsciiEncoding.GetString(textData, textIndex, header.lAnoTextLength - 1);
    }

    public static void DeselectAllMarks(IntPtr imageGearHandle)
    {
        // The selection is captured before any mark is deselected, so the list does not change
        // while it is walked.
        var selectedMarks = GetSelectedMarks(imageGearHandle: imageGearHandle);
        foreach (var selectedMark in selectedMarks)
        {
            IGArt.ART_mark_select(imageGearHandle, selectedMark, false);
        }
    }

    /// <summary>
    /// Returns the selected marks in a given imageGear handle
    /// </summary>
    /// <param name="imageGearHandle"></param>
    /// <returns></returns>
    public static uint[] GetSelectedMarks(IntPtr imageGearHandle)
    {
        uint count = 0;
        IGArt.ART_mark_select_count(imageGearHandle, ref count);
        var indexes = new uint[count];

        if (count > 0)
        {
            // The array is sized from the selected count reported just before, and the first
            // selected index is written straight into slot 0. When nothing is selected, an empty
            // array is returned.
            IGArt.ART_mark_selected_first(imageGearHandle, ref indexes[0]);
            for (var i = 1; i < count; i++)
            {
                // Each lookup continues from the previous selected index, so the slot is seeded
                // with the prior value before ART_mark_selected_next advances it in place.
                indexes[i] = indexes[i - 1];
                IGArt.ART_mark_selected_next(imageGearHandle, ref indexes[i]);
            }
        }

        return indexes;
    }

    #endregion

    #region Member Fields

    /// <summary>
    /// ASCII encoding used to marshal string types to unmanaged code and vice-versa.
    /// </summary>
    private static readonly System.Text.ASCIIEncoding AsciiEncoding = new System.Text.ASCIIEncoding();

    #endregion
  }
}  
