// Stand-in for the FreeImage .NET wrapper over libfreeimage3: a loaded image (FIBITMAP).
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using FreeImageAPI.Metadata;

namespace FreeImageAPI
{
    public sealed class FreeImageBitmap : IDisposable
    {
        private const string Lib = "libfreeimage.so.3";

        private IntPtr dib;

        public FreeImageBitmap(string filename, FREE_IMAGE_LOAD_FLAGS flags)
        {
            // Native code gets no MONO_IOMAP help: "dir\x.png" becomes "dir/x.png" when that exists.
            string path = Path.GetFullPath(filename);
            string slashed = path.Replace('\\', '/');
            if (slashed != path && File.Exists(slashed))
            {
                path = slashed;
            }
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found: " + filename, filename);
            }
            ImageFormat = FreeImage_GetFileType(path, 0);
            if (ImageFormat == FREE_IMAGE_FORMAT.FIF_UNKNOWN)
            {
                ImageFormat = FreeImage_GetFIFFromFilename(path);
            }
            if (ImageFormat == FREE_IMAGE_FORMAT.FIF_UNKNOWN || !FreeImage_FIFSupportsReading(ImageFormat))
            {
                throw new Exception("Unknown or unsupported image format: " + filename);
            }
            dib = FreeImage_Load(ImageFormat, path, (int)flags);
            if (dib == IntPtr.Zero)
            {
                throw new Exception("Cannot read " + filename + " as " + ImageFormat + ".");
            }
            Metadata = new ImageMetadata(this);
        }

        ~FreeImageBitmap()
        {
            Free();
        }

        public FREE_IMAGE_FORMAT ImageFormat { get; }

        public ImageMetadata Metadata { get; }

        public int Width => (int)FreeImage_GetWidth(Dib);

        public int Height => (int)FreeImage_GetHeight(Dib);

        public int ColorDepth => (int)FreeImage_GetBPP(Dib);

        // Pixel rows, bottom-up and 4-byte aligned; 32 bpp pixels are B, G, R, A.
        public IntPtr Bits => FreeImage_GetBits(Dib);

        public bool HasPalette => FreeImage_GetColorsUsed(Dib) > 0;

        // The "Comment" tag, else the first comment-like one (PNG "comment", GIF "Comment0").
        public string Comment
        {
            get
            {
                // This stub falls back to the first key that starts with "Comment" when there is
                // no exact "Comment" tag, and it only reads. The FreeImage .NET wrapper's Comment
                // reads only the "Comment" key and also has a setter that writes it.
                MetadataModel comments = Metadata[FREE_IMAGE_MDMODEL.FIMD_COMMENTS];
                return (comments.GetTag("Comment") ?? comments.FirstOrDefault(
                    t => t.Key.StartsWith("Comment", StringComparison.OrdinalIgnoreCase)))?.Value as string;
            }
        }

        public PixelFormat PixelFormat
        {
            get
            {
                switch (ColorDepth)
                {
                    case 1: return PixelFormat.Format1bppIndexed;
                    case 4: return PixelFormat.Format4bppIndexed;
                    case 8: return PixelFormat.Format8bppIndexed;
                    case 16:
                        // Image type 1 is FIT_BITMAP; the other 16-bit type here is FIT_UINT16 (grey).
                        if (FreeImage_GetImageType(Dib) != 1) return PixelFormat.Format16bppGrayScale;
                        return FreeImage_GetGreenMask(Dib) == 0x07E0 ? PixelFormat.Format16bppRgb565 : PixelFormat.Format16bppRgb555;
                    case 24: return PixelFormat.Format24bppRgb;
                    case 32: return PixelFormat.Format32bppArgb;
                    case 48: return PixelFormat.Format48bppRgb;
                    case 64: return PixelFormat.Format64bppArgb;
                    default: return PixelFormat.Undefined;
                }
            }
        }

        internal IntPtr Dib => dib != IntPtr.Zero ? dib : throw new ObjectDisposedException(nameof(FreeImageBitmap));

        /// <summary>
        /// In this stub, only FICD_32_BPP converts anything. Any other depth returns false and
        /// leaves the image as it was. The wrapper converts to each FREE_IMAGE_COLOR_DEPTH it
        /// defines.
        /// </summary>
        public bool ConvertColorDepth(FREE_IMAGE_COLOR_DEPTH depth)
        {
            return depth == FREE_IMAGE_COLOR_DEPTH.FICD_32_BPP && Replace(FreeImage_ConvertTo32Bits(Dib));
        }

        public void Rescale(int width, int height, FREE_IMAGE_FILTER filter)
        {
            if (!Replace(FreeImage_Rescale(Dib, width, height, filter)))
            {
                throw new Exception("Cannot rescale the image to " + width + "x" + height + ".");
            }
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        private bool Replace(IntPtr result)
        {
            if (result == IntPtr.Zero) return false;
            if (result != dib) FreeImage_Unload(dib);
            dib = result;
            return true;
        }

        private void Free()
        {
            if (dib != IntPtr.Zero)
            {
                FreeImage_Unload(dib);
                dib = IntPtr.Zero;
            }
        }

        [DllImport(Lib)] internal static extern FREE_IMAGE_FORMAT FreeImage_GetFileType(string path, int size);
        [DllImport(Lib)] internal static extern FREE_IMAGE_FORMAT FreeImage_GetFIFFromFilename(string path);
        [DllImport(Lib)] internal static extern bool FreeImage_FIFSupportsReading(FREE_IMAGE_FORMAT fif);
        [DllImport(Lib)] internal static extern IntPtr FreeImage_Load(FREE_IMAGE_FORMAT fif, string path, int flags);
        [DllImport(Lib)] internal static extern void FreeImage_Unload(IntPtr dib);
        [DllImport(Lib)] internal static extern uint FreeImage_GetWidth(IntPtr dib);
        [DllImport(Lib)] internal static extern uint FreeImage_GetHeight(IntPtr dib);
        [DllImport(Lib)] internal static extern uint FreeImage_GetBPP(IntPtr dib);
        [DllImport(Lib)] internal static extern IntPtr FreeImage_GetBits(IntPtr dib);
        [DllImport(Lib)] internal static extern uint FreeImage_GetColorsUsed(IntPtr dib);
        [DllImport(Lib)] internal static extern uint FreeImage_GetGreenMask(IntPtr dib);
        [DllImport(Lib)] internal static extern int FreeImage_GetImageType(IntPtr dib);
        [DllImport(Lib)] internal static extern IntPtr FreeImage_ConvertTo32Bits(IntPtr dib);
        [DllImport(Lib)] internal static extern IntPtr FreeImage_Rescale(IntPtr dib, int width, int height, FREE_IMAGE_FILTER filter);
        [DllImport(Lib)] internal static extern uint FreeImage_GetMetadataCount(FREE_IMAGE_MDMODEL model, IntPtr dib);
        [DllImport(Lib)] internal static extern bool FreeImage_GetMetadata(FREE_IMAGE_MDMODEL model, IntPtr dib, string key, out IntPtr tag);
        [DllImport(Lib)] internal static extern IntPtr FreeImage_FindFirstMetadata(FREE_IMAGE_MDMODEL model, IntPtr dib, out IntPtr tag);
        [DllImport(Lib)] internal static extern bool FreeImage_FindNextMetadata(IntPtr handle, out IntPtr tag);
        [DllImport(Lib)] internal static extern void FreeImage_FindCloseMetadata(IntPtr handle);
        [DllImport(Lib)] internal static extern IntPtr FreeImage_GetTagKey(IntPtr tag);
        [DllImport(Lib)] internal static extern FREE_IMAGE_MDTYPE FreeImage_GetTagType(IntPtr tag);
        [DllImport(Lib)] internal static extern uint FreeImage_GetTagCount(IntPtr tag);
        [DllImport(Lib)] internal static extern uint FreeImage_GetTagLength(IntPtr tag);
        [DllImport(Lib)] internal static extern IntPtr FreeImage_GetTagValue(IntPtr tag);
    }
}
