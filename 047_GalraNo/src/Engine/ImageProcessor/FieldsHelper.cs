namespace GalraNo.Engine.ImageProcessor
{
    using Aspose.Words;
    using Aspose.Words.Fields;

    /// <summary>
    /// Turns fields of one type into plain text: the field start, its code, separator and end are
    /// removed and the result text stays where it was.
    /// </summary>
    internal static class FieldsHelper
    {
        public static void ConvertFieldsToStaticText(CompositeNode compositeNode, FieldType targetFieldType)
        {
            foreach (FieldStart start in compositeNode.GetChildNodes(NodeType.FieldStart, true))
            {
                if (start.FieldType != targetFieldType || start.ParentNode == null)
                    continue;

                // depth counts nested fields, so only this field's own separator and end are taken.
                bool inResult = false;
                int depth = 0;
                for (Node node = start, next; node != null; node = next)
                {
                    next = node.NextSibling;
                    if (node != start && node.NodeType == NodeType.FieldStart)
                        depth++;
                    if (node.NodeType == NodeType.FieldEnd && depth-- == 0)
                    {
                        node.Remove();
                        break;
                    }
                    if (!inResult)
                    {
                        inResult = depth == 0 && node.NodeType == NodeType.FieldSeparator;
                        node.Remove();
                    }
                }
            }
        }
    }
}
