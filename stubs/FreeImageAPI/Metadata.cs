// Stand-in for the FreeImage .NET wrapper over libfreeimage3: the metadata models and tags.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using static FreeImageAPI.FreeImageBitmap;

namespace FreeImageAPI.Metadata
{
    public sealed class ImageMetadata : IEnumerable<MetadataModel>
    {
        private readonly FreeImageBitmap bitmap;

        internal ImageMetadata(FreeImageBitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        // Models that hold at least one tag.
        public int Count => this.Count(m => m.Exists);

        public MetadataModel this[FREE_IMAGE_MDMODEL model] => new MetadataModel(bitmap, model);

        public IEnumerator<MetadataModel> GetEnumerator()
        {
            for (var m = FREE_IMAGE_MDMODEL.FIMD_COMMENTS; m <= FREE_IMAGE_MDMODEL.FIMD_CUSTOM; m++)
            {
                yield return this[m];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class MetadataModel : IEnumerable<MetadataTag>
    {
        private readonly FreeImageBitmap bitmap;

        internal MetadataModel(FreeImageBitmap bitmap, FREE_IMAGE_MDMODEL model)
        {
            this.bitmap = bitmap;
            Model = model;
        }

        public FREE_IMAGE_MDMODEL Model { get; }

        public int Count => (int)FreeImage_GetMetadataCount(Model, bitmap.Dib);

        public bool Exists => Count > 0;

        public MetadataTag GetTag(string key)
        {
            return FreeImage_GetMetadata(Model, bitmap.Dib, key, out IntPtr tag) && tag != IntPtr.Zero
                ? new MetadataTag(tag) : null;
        }

        public IEnumerator<MetadataTag> GetEnumerator()
        {
            // The tags are copied out at once, so no native search handle is left open.
            var tags = new List<MetadataTag>();
            IntPtr handle = FreeImage_FindFirstMetadata(Model, bitmap.Dib, out IntPtr tag);
            if (handle != IntPtr.Zero)
            {
                do
                {
                    tags.Add(new MetadataTag(tag));
                }
                while (FreeImage_FindNextMetadata(handle, out tag));
                FreeImage_FindCloseMetadata(handle);
            }
            return tags.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class MetadataTag
    {
        // Element type of each FREE_IMAGE_MDTYPE; a rational is read as two of its element.
        private static readonly Type[] elementTypes =
        {
            null, typeof(byte), typeof(byte), typeof(ushort), typeof(uint), typeof(uint), typeof(sbyte),
            typeof(byte), typeof(short), typeof(int), typeof(int), typeof(float), typeof(double),
            typeof(uint), typeof(uint), null, typeof(ulong), typeof(long), typeof(ulong)
        };

        internal MetadataTag(IntPtr tag)
        {
            Key = Marshal.PtrToStringAnsi(FreeImage_GetTagKey(tag));
            Type = FreeImage_GetTagType(tag);
            Count = FreeImage_GetTagCount(tag);
            Value = ReadValue(FreeImage_GetTagValue(tag), (int)FreeImage_GetTagLength(tag));
        }

        /// <summary>
        /// In this stub, Key, Type, Count and Value are read-only and are filled once from the
        /// native tag. The wrapper's MetadataTag also lets them be set.
        /// </summary>
        public string Key { get; }

        public FREE_IMAGE_MDTYPE Type { get; }

        public uint Count { get; }

        // A string for ASCII; else one value, or an array when Count is over 1.
        public object Value { get; }

        private object ReadValue(IntPtr ptr, int length)
        {
            int t = (int)Type;
            if (ptr == IntPtr.Zero || t < 0 || t >= elementTypes.Length || elementTypes[t] == null) return null;
            bool rational = Type == FREE_IMAGE_MDTYPE.FIDT_RATIONAL || Type == FREE_IMAGE_MDTYPE.FIDT_SRATIONAL;
            int size = Marshal.SizeOf(elementTypes[t]);
            int n = Math.Min(length / size, (int)Count * (rational ? 2 : 1));
            var raw = new byte[n * size];
            Marshal.Copy(ptr, raw, 0, raw.Length);
            if (Type == FREE_IMAGE_MDTYPE.FIDT_ASCII) return Encoding.UTF8.GetString(raw).TrimEnd('\0');
            Array values = Array.CreateInstance(elementTypes[t], n);
            Buffer.BlockCopy(raw, 0, values, 0, raw.Length);
            if (rational)
            {
                // In this stub, rational values come out as its own Rational with long parts. The
                // wrapper gives FIURational or FIRational values instead.
                var pairs = new Rational[n / 2];
                for (int i = 0; i < pairs.Length; i++)
                {
                    pairs[i].Numerator = Convert.ToInt64(values.GetValue(2 * i));
                    pairs[i].Denominator = Convert.ToInt64(values.GetValue(2 * i + 1));
                }
                values = pairs;
            }
            return values.Length == 1 ? values.GetValue(0) : values;
        }
    }

    // A RATIONAL or SRATIONAL value.
    public struct Rational
    {
        public long Numerator;
        public long Denominator;

        public override string ToString() => Numerator + "/" + Denominator;
    }
}
