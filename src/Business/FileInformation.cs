/*
 * Describes one photo on disk by path, creation time and size. It loads the photo's bytes either
 * raw or as a JPEG thumbnail scaled to fit inside 667x375 with the aspect ratio kept.
 */
using System;
using System.Linq;
using System.IO;
using System.Drawing;

namespace Slidecaster.WPF.Business
{
    public class FileInformation
    {
        public string Path { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Size { get; set; }
        /// <summary>
        /// Reads the whole file on every access; nothing is cached, so each read goes back to the
        /// disk.
        /// </summary>
        public byte[] Data
        {
            get
            {
                FileStream fs = null;
                try
                {
                    fs = File.OpenRead(Path);
                    byte[] data = new byte[fs.Length];
                    fs.Read(data, 0, Convert.ToInt32(fs.Length));
                    return data;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                }
            }
        }
        public string FileName { get { return System.IO.Path.GetFileName(Path); } }
        public byte[] GetScaledData()
        {
            using (var img = Image.FromFile(Path))
            {
                // The thumbnail is re-encoded as JPEG whatever the source format.
                var newSize = ScaleImage(img, new Size(667, 375));
                using (var th = img.GetThumbnailImage(newSize.Width, newSize.Height, null, IntPtr.Zero))
                using (MemoryStream m = new MemoryStream())
                {
                    th.Save(m, System.Drawing.Imaging.ImageFormat.Jpeg);
                    return m.ToArray();
                }
            }
        }
        /// <summary>
        /// Uses the smaller of the width and height ratios so the result fits inside the target
        /// box. Example: 4000x3000 gives ratios 0.16675 and 0.125; the height ratio wins, giving
        /// 500x375. Sizes are truncated by the int cast, and images smaller than the target are
        /// scaled up.
        /// </summary>
        public Size ScaleImage(Image original, Size targetSize)
        {
            Size size = original.Size;
            decimal targetWidthRatio = decimal.Divide(targetSize.Width, size.Width);
            decimal targetHeightRatio = decimal.Divide(targetSize.Height, size.Height);
            if (targetWidthRatio > targetHeightRatio)
            {
                return new Size((int)(size.Width * targetHeightRatio), (int)(size.Height * targetHeightRatio));
            }
            return new Size((int)(size.Width * targetWidthRatio), (int)(size.Height * targetWidthRatio));
        }
    }
}
