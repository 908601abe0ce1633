// Stand-in for ZXing.Net.Mobile.Forms: an Image showing its value encoded by ZXing.Net as a black and white bitmap.
using System;
using System.IO;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty =
            BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE, propertyChanged: Regenerate);

        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), string.Empty, propertyChanged: Regenerate);

        public static readonly BindableProperty BarcodeOptionsProperty =
            BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), new EncodingOptions(), propertyChanged: Regenerate);

        public BarcodeFormat BarcodeFormat
        {
            get { return (BarcodeFormat)GetValue(BarcodeFormatProperty); }
            set { SetValue(BarcodeFormatProperty, value); }
        }

        public string BarcodeValue
        {
            get { return (string)GetValue(BarcodeValueProperty); }
            set { SetValue(BarcodeValueProperty, value); }
        }

        public EncodingOptions BarcodeOptions
        {
            get { return (EncodingOptions)GetValue(BarcodeOptionsProperty); }
            set { SetValue(BarcodeOptionsProperty, value); }
        }

        /// <summary>The encoded barcode, or null when the value can't be encoded.</summary>
        public BitMatrix Matrix { get; private set; }

        static void Regenerate(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ZXingBarcodeImageView)bindable;
            try
            {
                var options = view.BarcodeOptions ?? new EncodingOptions();
                // The barcode is encoded here on every property change and shown as a bitmap
                // source, unlike ZXing.Net.Mobile, whose platform renderer draws it. A value that
                // fails to encode clears the image.
                var matrix = new MultiFormatWriter().encode(view.BarcodeValue, view.BarcodeFormat, options.Width, options.Height, options.Hints);
                view.Matrix = matrix;
                view.Source = ImageSource.FromStream(() => new MemoryStream(ToBitmap(matrix)));
            }
            catch (Exception)
            {
                view.Matrix = null;
                view.Source = null;
            }
        }

        // A 1-bit BMP: file and info headers, a black/white palette, rows bottom-up padded to 4 bytes.
        static byte[] ToBitmap(BitMatrix matrix)
        {
            int stride = (matrix.Width + 31) / 32 * 4;
            var bytes = new byte[62 + stride * matrix.Height];
            var writer = new BinaryWriter(new MemoryStream(bytes));
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(bytes.Length);
            writer.Write(0);
            writer.Write(62);
            writer.Write(40);
            writer.Write(matrix.Width);
            writer.Write(matrix.Height);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(0);
            writer.Write(stride * matrix.Height);
            writer.Write(2835);
            writer.Write(2835);
            writer.Write(2);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0x00FFFFFF);
            for (int y = 0; y < matrix.Height; y++)
            {
                int row = 62 + (matrix.Height - 1 - y) * stride;
                for (int x = 0; x < matrix.Width; x++)
                    if (!matrix[x, y])
                        bytes[row + x / 8] |= (byte)(0x80 >> (x % 8));
            }
            return bytes;
        }
    }
}
