/*
 * Checks that FileInformation.GetScaledData turns a JPEG on disk into a smaller JPEG of the
 * expected size, using a blank picture written to a temporary file that is deleted afterwards.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Slidecaster.WPF.Business;
using Xunit;

namespace Slidecaster.Tests
{
    public class FileInformationTests
    {
        /// <summary>
        /// Both cases keep the ratio: 1334x500 halves to 667x250, and 400x1000 scales by 0.375 to
        /// 150x375.
        /// </summary>
        [Theory]
        [InlineData(1334, 500, 667, 250)]
        [InlineData(400, 1000, 150, 375)]
        public void ThumbnailFitsTheRemoteAndKeepsTheAspectRatio(int width, int height, int thumbWidth, int thumbHeight)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".jpg");
            try
            {
                using (Bitmap picture = new Bitmap(width, height))
                {
                    picture.Save(path, ImageFormat.Jpeg);
                }
                FileInformation info = new FileInformation { Path = path };
                // Decoding the returned bytes checks that they form an image, and RawFormat checks
                // that it is JPEG.
                using (Image thumbnail = Image.FromStream(new MemoryStream(info.GetScaledData())))
                {
                    Assert.Equal(ImageFormat.Jpeg.Guid, thumbnail.RawFormat.Guid);
                    Assert.Equal(new Size(thumbWidth, thumbHeight), thumbnail.Size);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
