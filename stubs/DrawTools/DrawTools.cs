// Stand-in for DrawTools: the drawing-visual types the document preview reads when it stamps drawings and notes.
using System.Windows;
using System.Windows.Media;

namespace DrawTools
{
    public enum DrawToolType
    {
        Pointer,
        Pen,
        Text,
        Annotation,
    }

    public abstract class DrawGeometryBase : DrawingVisual
    {
        protected DrawGeometryBase(DrawToolType drawingToolType)
        {
            DrawingToolType = drawingToolType;
        }

        public DrawToolType DrawingToolType { get; }
    }

    /// <summary>A note at a point of the page.</summary>
    public class AnnotationDrawTool : DrawGeometryBase
    {
        public AnnotationDrawTool() : base(DrawToolType.Annotation)
        {
        }

        public string annText;

        public Point startPoint;
    }
}
