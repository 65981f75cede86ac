/*
 * Image helpers. changeQuality writes an image to a path as a JPEG at a quality from 0 to 100,
 * finding the JPEG codec through GetEncoderInfo. ScaleImage resizes an image to fit a bounding box
 * while keeping its aspect ratio. Errors are logged rather than thrown.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace Unity_Lite_Service
{
    public class IOUtils
    {
        /// <summary>
        /// Takes ownership of img, which is disposed after a successful save. A quality outside
        /// 0..100 throws inside the try, so it is only logged and nothing is written.
        /// </summary>
        public static void changeQuality(string path, Image img, int quality)
        {
            try
            {
                // Create an EncoderParameters object with the desired quality
                if (quality < 0 || quality > 100)
                    throw new ArgumentOutOfRangeException("quality", quality, "quality must be between 0 and 100.");


                System.Drawing.Imaging.EncoderParameter qualityParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);

                // Get the JPEG codec info
                System.Drawing.Imaging.ImageCodecInfo jpegEncoder = GetEncoderInfo("image/jpeg");

                // Create an EncoderParameters object with the JPEG codec and quality setting
                System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                encoderParams.Param[0] = qualityParam;

                // Save the image with the desired quality setting
                img.Save(path, jpegEncoder, encoderParams);
                img.Dispose();
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to Change Image Quality: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        /// <summary>
        /// Returns the first installed encoder whose MimeType equals mimeType exactly, or null when
        /// none matches or enumeration fails.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            try
            {
                System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                for (int i = 0; i < encoders.Length; i++)
                {
                    if (encoders[i].MimeType == mimeType)
                    {
                        return encoders[i];
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to get Encoder Info: " + ex.Message, Log.LogType.ERROR, true);
            }
            return null;
        }

        // decides the scale
        public static Image ScaleImage(Image image, int maxWidth, int maxHeight)
        {

            // If scaling fails, this full-size copy of the source is what gets returned.
            Bitmap MyImg = new Bitmap(image);

            try
            {
                var ratioX = (double)maxWidth / image.Width;
                var ratioY = (double)maxHeight / image.Height;
                // Taking the smaller ratio makes both sides fit. For example, 1920x1080 into
                // 800x600 gives ratioX 0.4167 and ratioY 0.5556, so 0.4167 is used and the result
                // is 800x450; the int casts truncate.
                var ratio = Math.Min(ratioX, ratioY);

                var newWidth = (int)(image.Width * ratio);
                var newHeight = (int)(image.Height * ratio);

                MyImg = new Bitmap(newWidth, newHeight);

                Graphics.FromImage(MyImg).DrawImage(image, 0, 0, newWidth, newHeight);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to Scale Image: " + ex.Message, Log.LogType.ERROR, true);
            }

            return MyImg;
        }

    }
}
