using System.IO;
using Android.Graphics;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace driver.v2.Droid.Activities.Base
{
    public static class BitmapHelpers
    {
        /// <summary>
        /// The first decode returns no bitmap. It only fills OutWidth and OutHeight.
        /// </summary>
        public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
        {
            // First we get the the dimensions of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(fileName, options);

            // Next we calculate the ratio that we need to resize the image by
            // in order to fit the requested dimensions.
            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;

            if (outHeight > height || outWidth > width)
            {
                // The shorter side sets the ratio. Example: 4000x3000 into 800x600 gives 3000/600
                // = 5. The decoder rounds this down to a power of two (4), so the result is
                // 1000x750. Integer division can give 0 here, and the decoder treats values of 1
                // or less as no scaling.
                inSampleSize = outWidth > outHeight
                    ? outHeight / height
                    : outWidth / width;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;
            Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

            return resizedBitmap;
        }

        public static void SaveBitmapAsPng(Bitmap bitmap, string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                // PNG is lossless, so the quality argument is ignored.
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
            }
        }

        public static void SaveBitmapAsJpeg(Bitmap bitmap, string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
            }
        }

        public static byte[] ImageViewImageToByteArray(ImageView imageView)
        {
            if (imageView.Drawable == null)
                return null;

            // The drawing cache is rebuilt so the captured bitmap reflects the current drawable,
            // not an older cached frame.
            imageView.DestroyDrawingCache();
            imageView.BuildDrawingCache();

            var ms = new MemoryStream();


            var bitmap = imageView.GetDrawingCache(false);
            bitmap.Compress(Bitmap.CompressFormat.Png, 0, ms);
            return ms.ToArray();
        }

        /// <summary>Opens the photo picker; the picked photo comes back to OnActivityResult under requestCode.</summary>
        public static void PickPicture(this Activity activity, int requestCode)
        {
            var intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            activity.StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), requestCode);
        }

        /// <summary>Shows the picked photo in imageView and returns it as JPEG (quality 80).</summary>
        public static byte[] ShowPickedPicture(this Activity activity, Intent data, ImageView imageView)
        {
            using (Bitmap picture = Android.Provider.MediaStore.Images.Media.GetBitmap(activity.ContentResolver, data.Data))
            using (var stream = new MemoryStream())
            {
                picture.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);
                imageView.SetImageBitmap(picture);
                return stream.ToArray();
            }
        }
    }
}
