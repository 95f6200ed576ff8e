// Stand-in for Android.Graphics.Bitmap and BitmapFactory: an image in memory, decoded, scaled and
// encoded by SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        /// <summary>
        /// Only Png is defined, unlike Android, whose enum also has Jpeg and Webp.
        /// </summary>
        public enum CompressFormat
        {
            Png
        }

        SKBitmap imagen;

        internal Bitmap(SKBitmap imagen)
        {
            this.imagen = imagen;
        }

        public int Width => Imagen.Width;

        public int Height => Imagen.Height;

        SKBitmap Imagen
        {
            get
            {
                if (imagen == null)
                {
                    throw new InvalidOperationException("El bitmap ya fue reciclado.");
                }
                return imagen;
            }
        }

        // filter true scales smoothly (bilinear), false takes the nearest pixel.
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }
            if (dstWidth <= 0 || dstHeight <= 0)
            {
                throw new ArgumentException("El ancho y el alto deben ser mayores que 0.");
            }
            var muestreo = new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest);
            var escalada = src.Imagen.Resize(new SKSizeI(dstWidth, dstHeight), muestreo);
            if (escalada == null)
            {
                throw new InvalidOperationException("No se pudo escalar el bitmap.");
            }
            return new Bitmap(escalada);
        }

        // PNG ignores quality, as on Android.
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            // The format argument is never read and every call writes PNG, unlike Android, which
            // encodes in the format asked.
            return Imagen.Encode(stream, SKEncodedImageFormat.Png, quality);
        }

        public void Recycle()
        {
            imagen?.Dispose();
            imagen = null;
        }
    }

    public static class BitmapFactory
    {
        // Null when the bytes are not an image SkiaSharp can read, as on Android.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            using (var flujo = new MemoryStream(data, offset, length))
            {
                var imagen = SKBitmap.Decode(flujo);
                return imagen == null ? null : new Bitmap(imagen);
            }
        }
    }
}
