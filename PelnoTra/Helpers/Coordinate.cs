/*
 * Converts between signed decimal degrees and a degrees, minutes and seconds value with a
 * hemisphere letter, and back again. The sign is carried only by Position, never by the stored
 * numbers.
 */
using System;
namespace PelnoTra.Helpers
{
    public class Coordinate
    {
        public Coordinate()
        {
        }
        /// <summary>
        /// The sign of value picks the hemisphere: a negative value turns N into S and E into W,
        /// and a positive one turns S into N and W into E. Zero keeps the given position.
        /// </summary>
        public Coordinate(double value, CoordinatesPosition position)
        {
            if (value < 0 && position == CoordinatesPosition.N)
            {
                position = CoordinatesPosition.S;
            }

            if (value < 0 && position == CoordinatesPosition.E)
            {
                position = CoordinatesPosition.W;
            }

            if (value > 0 && position == CoordinatesPosition.S)
            {
                position = CoordinatesPosition.N;
            }

            if (value > 0 && position == CoordinatesPosition.W)
            {
                position = CoordinatesPosition.E;
            }

            // Decimal arithmetic splits the absolute value. For example, 12.3456 gives 12 degrees,
            // then minutes 0.3456*60 = 20.736 truncated to 20, then seconds 0.736*60 = 44.16. NaN
            // or infinite input makes Convert.ToDecimal throw.
            decimal val = Math.Abs(Convert.ToDecimal(value));

            decimal degreesDecimal = decimal.Truncate(val);
            decimal minutesFull = (val - degreesDecimal) * 60;
            decimal minutesDecimal = decimal.Truncate(minutesFull);
            decimal secondsFull = (minutesFull - minutesDecimal) * 60;

            Degrees = Convert.ToDouble(degreesDecimal);
            Minutes = Convert.ToDouble(minutesDecimal);
            Seconds = Convert.ToDouble(secondsFull);
            Position = position;
        }
        public Coordinate(double degrees, double minutes, double seconds, CoordinatesPosition position)
        {
            Degrees = degrees;
            Minutes = minutes;
            Seconds = seconds;
            Position = position;
        }

        public double Degrees { get; set; }
        public double Minutes { get; set; }
        public double Seconds { get; set; }
        public CoordinatesPosition Position { get; set; }

        public double ToDouble()
        {
            // Reverses the split, so 73º 30' 0'' S yields -(73 + 30/60) = -73.5.
            var value = Degrees + (Minutes / 60) + (Seconds / 3600);

            if (Position == CoordinatesPosition.S || Position == CoordinatesPosition.W)
            {
                return -value;
            }

            return value;
        }

        public override string ToString()
        {
            return Degrees.ToString() + "º " + Minutes.ToString() + "' " + Seconds.ToString() + "'' "+Position.ToString();
        }
    }
}
