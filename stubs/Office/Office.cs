// Plain stand-in for the Microsoft Office interop (PowerPoint): the interfaces the page-count helper calls.
// No Office COM server implements them, so the helper's COM start fails and it answers 0 through its own catch.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    using Microsoft.Office.Core;

    public interface Application
    {
        Presentations Presentations { get; }

        void Quit();
    }

    public interface Presentations
    {
        Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow);
    }

    public interface Presentation
    {
        Slides Slides { get; }

        void Close();
    }

    public interface Slides
    {
        int Count { get; }
    }
}
