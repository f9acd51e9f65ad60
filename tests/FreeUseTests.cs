using System.IO;
using PDFConverter.LimitToast;
using PDFConverter.Tool;
using Xunit;

namespace Tests
{
    public class FreeUseTests
    {
        private readonly string folder = Pdfs.NewFolder();

        [Fact]
        public void NonVipPreviewCopyKeepsTheFirstFivePages()
        {
            var nine = Pdfs.Make(folder, "nine.pdf", 9);
            var three = Pdfs.Make(folder, "three.pdf", 3);

            // With isCopy true a nine-page file gives a new file holding pages 1–5 (widths
            // 201–205), and the source keeps all nine pages.
            var copy = LimitToastHelp.PDFSplitAndMerge(nine, 5, true, true);

            Assert.NotEqual(nine, copy);
            Assert.Equal(new double[] { 201, 202, 203, 204, 205 }, Pdfs.PageWidths(copy));
            Assert.Equal(9, Pdfs.PageCount(nine));
            // A file of five pages or fewer comes back under its own path, untouched.
            Assert.Equal(three, LimitToastHelp.PDFSplitAndMerge(three, 5, true, true));
            Assert.Equal(3, Pdfs.PageCount(three));

            // isCopy false, as ToPDFTaskViewModel cuts each non-VIP output: the output itself keeps five pages, no temp file stays beside it
            var output = Pdfs.Make(Pdfs.NewFolder(), "output.pdf", 9);
            Assert.Equal(output, LimitToastHelp.PDFSplitAndMerge(output, 5, false, false));
            Assert.Equal(new[] { output }, Directory.GetFiles(Path.GetDirectoryName(output)));
            Assert.Equal(5, Pdfs.PageCount(output));
        }

        [Fact]
        public void FeedbackReachesTheServerAndFailsWhenItIsDown()
        {
            // The server is stopped at the end of the using block. FeedbackURL is static and still
            // points at it, so the last post must return false and not throw.
            using (var server = StandIn.Start())
            {
                HttpCline.FeedbackURL = server.Address + "feedback";

                Assert.True(HttpCline.UserFeedBackPostMsg("The merge button is hard to find", "user@example.com"));

                // Single also fails if the message was posted twice.
                var message = Assert.Single(server.Feedback.Messages);
                Assert.Equal("The merge button is hard to find", (string)message["content"]);
                Assert.Equal("user@example.com", (string)message["email"]);
            }
            Assert.False(HttpCline.UserFeedBackPostMsg("again", "user@example.com"));
        }
    }
}
