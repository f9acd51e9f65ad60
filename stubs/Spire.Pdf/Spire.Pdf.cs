// Stand-in for Spire.Pdf: the watermark calls (load, tiled brush of rotated translucent text, draw on every page, save), over PDFsharp.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf.IO;
using Spire.Pdf.Graphics;

namespace Spire.Pdf
{
    public class PdfDocument
    {
        private PdfSharp.Pdf.PdfDocument document;
        private List<PdfPageBase> pages = new List<PdfPageBase>();

        public IEnumerable<PdfPageBase> Pages => pages;

        public void LoadFromFile(string fileName)
        {
            document = PdfReader.Open(fileName, PdfDocumentOpenMode.Modify);
            pages = document.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(p => new PdfPageBase(p)).ToList();
        }

        public void SaveToFile(string fileName)
        {
            foreach (var page in pages)
            {
                page.Canvas.Close();
            }
            document.Save(fileName);
        }
    }

    public class PdfPageBase
    {
        internal PdfPageBase(PdfSharp.Pdf.PdfPage page)
        {
            Canvas = new PdfCanvas(page);
        }

        public PdfCanvas Canvas { get; }
    }

    public class PdfCanvas
    {
        private readonly PdfSharp.Pdf.PdfPage page;
        private XGraphics graphics;

        internal PdfCanvas(PdfSharp.Pdf.PdfPage page)
        {
            this.page = page;
        }

        public SizeF ClientSize => new SizeF((float)page.Width.Point, (float)page.Height.Point);

        /// <summary>Fills the rectangle with the brush's tile, repeated from the rectangle's corner.</summary>
        public void DrawRectangle(PdfTilingBrush brush, RectangleF rectangle)
        {
            graphics = graphics ?? XGraphics.FromPdfPage(page);
            for (float y = rectangle.Top; y < rectangle.Bottom; y += brush.Size.Height)
            {
                for (float x = rectangle.Left; x < rectangle.Right; x += brush.Size.Width)
                {
                    var state = graphics.Save();
                    graphics.IntersectClip(new XRect(x, y, brush.Size.Width, brush.Size.Height));
                    graphics.TranslateTransform(x, y);
                    brush.Graphics.Replay(graphics);
                    graphics.Restore(state);
                }
            }
        }

        internal void Close()
        {
            graphics?.Dispose();
            graphics = null;
        }
    }
}

namespace Spire.Pdf.Graphics
{
    public enum PdfTextAlignment
    {
        Left,
        Right,
        Center,
        Justify,
    }

    public class PdfStringFormat
    {
        public PdfStringFormat(PdfTextAlignment alignment)
        {
            Alignment = alignment;
        }

        public PdfTextAlignment Alignment { get; }
    }

    public class PdfBrush
    {
        internal PdfBrush(Color color)
        {
            Color = color;
        }

        internal Color Color { get; }
    }

    public static class PdfBrushes
    {
        public static PdfBrush LightGray { get; } = new PdfBrush(Color.LightGray);
    }

    public class PdfTrueTypeFont
    {
        /// <summary>
        /// The unicode flag and italic are ignored here, and the family name does not pick the
        /// face: SystemFontResolver hands PDFsharp one font file of this machine for every family,
        /// with bold simulated, whereas Spire.Pdf draws with the given System.Drawing font.
        /// </summary>
        public PdfTrueTypeFont(Font font, bool unicode)
        {
            SystemFontResolver.Install();
            Font = new XFont(font.Name, font.Size, font.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
        }

        internal XFont Font { get; }
    }

    public class PdfTilingBrush : PdfBrush
    {
        public PdfTilingBrush(SizeF size) : base(Color.Transparent)
        {
            Size = size;
        }

        public SizeF Size { get; }

        public PdfTileGraphics Graphics { get; } = new PdfTileGraphics();
    }

    /// <summary>Records the drawing of one tile, replayed at each place the tile is laid.</summary>
    public class PdfTileGraphics
    {
        private readonly List<Action<XGraphics, Stack<XGraphicsState>>> operations = new List<Action<XGraphics, Stack<XGraphicsState>>>();
        private float transparency = 1;

        /// <summary>
        /// The alpha is clamped to 0 to 1 and only replaces the alpha of the text colour in
        /// DrawString calls recorded after it, while Spire.Pdf applies transparency to all later
        /// drawing on the graphics.
        /// </summary>
        public void SetTransparency(float alpha)
        {
            transparency = alpha;
        }

        public void Save()
        {
            operations.Add((g, states) => states.Push(g.Save()));
        }

        public void Restore()
        {
            operations.Add((g, states) => g.Restore(states.Pop()));
        }

        public void TranslateTransform(float dx, float dy)
        {
            operations.Add((g, states) => g.TranslateTransform(dx, dy));
        }

        public void RotateTransform(float angle)
        {
            operations.Add((g, states) => g.RotateTransform(angle));
        }

        public void DrawString(string text, PdfTrueTypeFont font, PdfBrush brush, float x, float y, PdfStringFormat format)
        {
            var color = XColor.FromArgb((int)(Math.Max(0, Math.Min(1, transparency)) * 255), brush.Color.R, brush.Color.G, brush.Color.B);
            var alignment = format.Alignment == PdfTextAlignment.Center ? XStringAlignment.Center : format.Alignment == PdfTextAlignment.Right ? XStringAlignment.Far : XStringAlignment.Near;
            var stringFormat = new XStringFormat { Alignment = alignment, LineAlignment = XLineAlignment.Near };
            operations.Add((g, states) => g.DrawString(text, font.Font, new XSolidBrush(color), x, y, stringFormat));
        }

        internal void Replay(XGraphics graphics)
        {
            var states = new Stack<XGraphicsState>();
            foreach (var operation in operations)
            {
                operation(graphics, states);
            }
        }
    }

    /// <summary>Gives PDFsharp a font file of this machine for any family: a CJK font where there is one.</summary>
    internal sealed class SystemFontResolver : IFontResolver
    {
        private static readonly string[] Candidates =
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "simhei.ttf"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf"),
            "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
        };

        private readonly string fontFile;

        private SystemFontResolver(string fontFile)
        {
            this.fontFile = fontFile;
        }

        internal static void Install()
        {
            if (GlobalFontSettings.FontResolver != null)
            {
                return;
            }
            var file = Candidates.FirstOrDefault(File.Exists)
                ?? (Directory.Exists("/usr/share/fonts") ? Directory.EnumerateFiles("/usr/share/fonts", "*.ttf", SearchOption.AllDirectories).FirstOrDefault() : null);
            if (file != null)
            {
                GlobalFontSettings.FontResolver = new SystemFontResolver(file);
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo("system-font", isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(fontFile);
        }
    }
}
