namespace ObdaLin.Library.DP.Pdf.OM
{
    /// <summary>
    /// A web link drawn over an image page; the rectangle is in image pixels.
    /// </summary>
    public class Link
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public string Value { get; set; }
    }
}
