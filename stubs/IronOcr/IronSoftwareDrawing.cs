// Stands in for IronSoftware.Drawing (the IronOcr dependency): a rectangle in millimetres or pixels.
namespace IronSoftware.Drawing
{
    public enum MeasurementUnits
    {
        Pixels,
        Millimeters
    }

    public class Rectangle
    {
        private readonly MeasurementUnits _units;

        public Rectangle(int x, int y, int width, int height, MeasurementUnits units)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            _units = units;
        }

        internal int X { get; }

        internal int Y { get; }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Converts between millimetres and pixels at the given resolution; values are truncated.
        /// </summary>
        public Rectangle ConvertTo(MeasurementUnits units, int dpi)
        {
            if (units == _units)
                return new Rectangle(X, Y, Width, Height, units);

            double factor = units == MeasurementUnits.Pixels ? dpi / 25.4 : 25.4 / dpi;
            return new Rectangle((int)(X * factor), (int)(Y * factor), (int)(Width * factor), (int)(Height * factor), units);
        }
    }
}
