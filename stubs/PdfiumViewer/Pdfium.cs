// Part of the PdfiumViewer and PDFiumSharp stand-ins: PDFium (Docnet.Core) page sizes and pages rendered on white paper.
using System.Collections.Generic;
using Docnet.Core;
using Docnet.Core.Models;

namespace PdfiumViewer
{
    internal static class Pdfium
    {
        /// <summary>Each page's width and height in points.</summary>
        internal static List<(double width, double height)> PageSizes(byte[] content)
        {
            var sizes = new List<(double, double)>();
            using (var reader = DocLib.Instance.GetDocReader(content, new PageDimensions(1.0)))
            {
                for (int i = 0; i < reader.GetPageCount(); i++)
                {
                    using (var page = reader.GetPageReader(i))
                    {
                        sizes.Add((page.GetPageWidth(), page.GetPageHeight()));
                    }
                }
            }
            return sizes;
        }

        /// <summary>The page fitted into width x height, as opaque BGRA pixels on white, and the size it took.</summary>
        internal static byte[] Render(byte[] content, int page, int width, int height, bool annotations, out int renderedWidth, out int renderedHeight)
        {
            using (var reader = DocLib.Instance.GetDocReader(content, new PageDimensions(width, height)))
            using (var pageReader = reader.GetPageReader(page))
            {
                var bgra = pageReader.GetImage(annotations ? RenderFlags.RenderAnnotations : (RenderFlags)0);
                renderedWidth = pageReader.GetPageWidth();
                renderedHeight = pageReader.GetPageHeight();
                for (int i = 0; i < bgra.Length; i += 4)
                {
                    // PDFium leaves the page transparent: lay it on white paper
                    int alpha = bgra[i + 3];
                    for (int c = 0; c < 3; c++)
                    {
                        bgra[i + c] = (byte)((bgra[i + c] * alpha + 255 * (255 - alpha)) / 255);
                    }
                    bgra[i + 3] = 255;
                }
                return bgra;
            }
        }
    }
}
