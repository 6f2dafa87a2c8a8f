namespace DalriLor
{
    /// <summary>
    /// The size of an icon's image, in pixels.
    /// </summary>
    public struct IconDimensions
    {
        /// <summary>
        /// Height comes before width. Neither value is checked, and a default IconDimensions is 0
        /// by 0.
        /// </summary>
        public IconDimensions(int height, int width)
        {
            this.Height = height;
            this.Width = width;
        }

        public int Height { get; private set; }
        public int Width { get; private set; }
    }
}
