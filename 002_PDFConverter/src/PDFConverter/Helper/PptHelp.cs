using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace PDFConverter.Helper
{
    public class PptHelp
    {
        /// <summary>
        /// Returns the slide count, or 0 when PowerPoint cannot be started or the file cannot be
        /// opened.
        /// </summary>
        public static int GetPPtPageCount(string sourcePath)
        {
            Microsoft.Office.Interop.PowerPoint.Application pptApplication = null;
            Presentation pptPresentation = null;

            try
            {
                pptApplication = (Microsoft.Office.Interop.PowerPoint.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("91493441-5A91-11CF-8700-00AA0060263B")));
                // Opened read-only, not untitled, and without a window.
                pptPresentation = pptApplication.Presentations.Open(sourcePath,MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);

                return pptPresentation.Slides.Count;
            }
            catch (Exception)
            {

                return 0;
            }
            finally
            {
                // The finally block runs after the return value is read. The presentation is
                // closed before its application is quit.
                pptPresentation?.Close();
                pptApplication?.Quit();

                GC.Collect();
            }
        }
    }
}
