// Stands in for the GLSharp library (on OpenTK): textures and display lists.
using System;
using FreeImageAPI;
using OpenTK.Graphics.OpenGL;
using DrawingFormat = System.Drawing.Imaging.PixelFormat;

namespace GLSharp
{
    public abstract class Texture : IDisposable
    {
        protected Texture(string name)
        {
            Name = name;
        }

        public string Name { get; }

        // The GL texture name; 0 when none.
        public int TextureId { get; protected set; }

        public bool TextureGened => TextureId != 0;

        public virtual void Dispose()
        {
            if (TextureId != 0) { GL.DeleteTexture(TextureId); TextureId = 0; }
        }

        // Maps a bitmap pixel format to the GL format and type of its bits (16-bit channels are R,G,B(,A) in FreeImage).
        public static void ToGlPixelFormat(DrawingFormat pf, out PixelFormat format, out PixelType type)
        {
            type = PixelType.UnsignedByte;
            switch (pf)
            {
                case DrawingFormat.Format32bppArgb:
                case DrawingFormat.Format32bppRgb:
                case DrawingFormat.Format32bppPArgb: format = PixelFormat.Bgra; break;
                case DrawingFormat.Format24bppRgb: format = PixelFormat.Bgr; break;
                case DrawingFormat.Format8bppIndexed: format = PixelFormat.ColorIndex; break;
                case DrawingFormat.Format16bppGrayScale: format = PixelFormat.ColorIndex; type = PixelType.UnsignedShort; break;
                case DrawingFormat.Format16bppRgb565: format = PixelFormat.Rgb; type = PixelType.UnsignedShort565; break;
                case DrawingFormat.Format48bppRgb: format = PixelFormat.Rgb; type = PixelType.UnsignedShort; break;
                case DrawingFormat.Format64bppArgb: format = PixelFormat.Rgba; type = PixelType.UnsignedShort; break;
                default: throw new NotSupportedException("Pixel format " + pf + " is not supported.");
            }
        }

        // The number of colour components an internal format holds.
        public static int GetNumCompornentsOfFormat(PixelInternalFormat f)
        {
            int v = (int)f;
            if (v >= 1 && v <= 4) { return v; }
            string n = f.ToString();
            return n.Contains("Rgba") || n.Contains("SrgbAlpha") || n.Contains("Srgb8Alpha") ? 4
                : n.Contains("LuminanceAlpha") ? 2 : n.Contains("Rgb") || n.Contains("Srgb") || n.StartsWith("R11f") ? 3 : n.Contains("Rg") ? 2 : 1;
        }
    }

    public class Texture2D : Texture
    {
        // When false, textures are allocated at the next power of two of each side.
        public static bool SizeNonPowerOfTwoEnabled = true;

        // Makes a texture from the bitmap's bits (rows bottom-up, 4-byte aligned rows, as GL expects).
        public Texture2D(string name, FreeImageBitmap bmp, PixelFormat format, PixelType type, PixelInternalFormat internalFormat, int level, bool mipmap)
            : base(name)
        {
            int w = bmp.Width, h = bmp.Height;
            Width = SizeNonPowerOfTwoEnabled ? w : MathUtil.NearestPow2(w, true);
            Height = SizeNonPowerOfTwoEnabled ? h : MathUtil.NearestPow2(h, true);
            bool whole = Width == w && Height == h;
            TextureId = GL.GenTexture();
            GL.BindTexture(TextureTarget.Texture2D, TextureId);
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
            GL.TexImage2D(TextureTarget.Texture2D, level, internalFormat, Width, Height, 0, format, type, whole ? bmp.Bits : IntPtr.Zero);
            if (!whole) { GL.TexSubImage2D(TextureTarget.Texture2D, level, 0, 0, w, h, format, type, bmp.Bits); }
            if (mipmap) { GL.GenerateMipmap(GenerateMipmapTarget.Texture2D); }
        }

        // Allocated size of the texture.
        public int Width { get; }
        public int Height { get; }

        // Fills the mipmap levels from level 0.
        public void BuildMipmap(FreeImageBitmap bmp, FREE_IMAGE_FILTER filter)
        {
            if (!TextureGened) { return; }
            Bind(true);
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
        }

        // Binds this texture (true) or unbinds 2D textures (false).
        public void Bind(bool bind)
        {
            GL.BindTexture(TextureTarget.Texture2D, bind ? TextureId : 0);
        }

        // Asks the driver through GL_PROXY_TEXTURE_2D; the width it accepts, 0 when it refuses.
        public static int ProxyTexture2D(PixelInternalFormat pif, int width, int height, int level, int border, PixelFormat format, PixelType type)
        {
            GL.TexImage2D(TextureTarget.ProxyTexture2D, level, pif, width, height, border, format, type, IntPtr.Zero);
            GL.GetTexLevelParameter(TextureTarget.ProxyTexture2D, level, GetTextureParameter.TextureWidth, out int result);
            return result;
        }
    }

    // A GL display list.
    public class DisplayList : IDisposable
    {
        int id;

        public DisplayList(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsDisposed { get; private set; }

        public void NewList(ListMode mode)
        {
            if (IsDisposed) { throw new ObjectDisposedException(Name); }
            if (id == 0) { id = GL.GenLists(1); }
            GL.NewList(id, mode);
        }

        public void EndList()
        {
            GL.EndList();
        }

        public void CallList()
        {
            if (id != 0) { GL.CallList(id); }
        }

        public void Dispose()
        {
            if (id != 0) { GL.DeleteLists(id, 1); id = 0; }
            IsDisposed = true;
        }
    }
}
