using System;
using System.IO;
using DalriLor;

namespace IconExample
{
    /// <summary>
    /// Reads an icon of each embedded set at each size and prints what the PNG header says.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var icons = new[] { Tuple.Create("F3Silk", Icon.GetF3SilkIcon("placeholder.png")), Tuple.Create("Virtuallnk", Icon.GetVirtuallnkIcon("placeholder.png")) };
            foreach (var icon in icons)
            {
                foreach (var size in new[] { 16, 32 })
                {
                    using (var image = icon.Item2.OpenImage(new IconDimensions(size, size)))
                    using (var reader = new BinaryReader(image))
                    {
                        byte[] bytes = reader.ReadBytes((int)image.Length);
                        Console.WriteLine("{0} placeholder.png at {1}x{1}: {2} bytes, {3} image {4}x{5}",
                            icon.Item1, size, bytes.Length, System.Text.Encoding.ASCII.GetString(bytes, 1, 3), bytes[19], bytes[23]);
                    }
                }
            }
        }
    }
}
