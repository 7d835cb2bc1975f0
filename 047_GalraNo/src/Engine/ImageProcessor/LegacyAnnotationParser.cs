/*
 * Declares an internal class that has only an empty parameterless constructor.
 */
namespace GalraNo.Engine.ImageProcessor
{
    class LegacyAnnotationParser
    {
        public LegacyAnnotationParser()
        {

        }
    }
}
