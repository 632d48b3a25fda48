// Plain stand-in for the H3 hexagonal-grid library (pocketken.H3), written for this
// project because NuGet does not serve that package here. This is NOT the real H3 grid
// and contains no code from that library; it is an independent, simple grid that only
// offers the members the NORRIDOR code calls.
//
// Grid scheme (own design):
//   * Cells are rectangles of a latitude/longitude grid. Resolution r is 0..15.
//     At resolution r a cell number has b = 7 + 3r bits, split into
//     rowBits = b / 2 (integer division) and colBits = b - rowBits, so there are
//     2^rowBits rows (row 0 starts at latitude -90, rows go north) and
//     2^colBits columns (column 0 starts at longitude -180, columns go east).
//     Resolution 0 is 8 x 16 cells of 22.5 degrees; each step makes cells 8 times smaller
//     in area; resolution 15 is 2^26 x 2^26 cells (about 0.3 m tall).
//   * The index is a 60-bit number written as exactly 15 lower-case hex digits:
//       bits 56..59  "mode" nibble, always 0x8 (first hex digit '8')
//       bits 52..55  resolution r (second hex digit)
//       next b bits  cell number = (row << colBits) | col
//       low 45 - 3r bits  unused, all set to 1
//     This mirrors the shape of real H3 cell ids ('8', resolution digit, trailing 'f's),
//     so a real id such as "85283473fffffff" is accepted as a valid cell of THIS grid
//     (resolution 5) - but it denotes a different place than in the real H3 grid.
//   * IsValidCell: first digit '8', resolution 0..15 (always true for one nibble), all
//     unused low bits set. Row and column are within range by construction, because every
//     bit pattern of the cell number is a valid (row, col) pair.
//   * A string that is not exactly 15 hex digits gives the invalid index 0
//     ("000000000000000"), for which IsValidCell is false. A null string throws.
//   * FromLatLng clamps latitude to [-90, 90] degrees (a pole falls in the last row
//     on its side) and wraps longitude into [-180, 180). Non-finite coordinates give the
//     invalid index 0. FromLatLng(c.ToLatLng(), c.Resolution) gives c again for every valid c.
using System;
using System.Globalization;
using H3.Model;

namespace H3
{
    /// <summary>
    /// Cell of the stand-in latitude/longitude grid, encoded in 15 hex digits
    /// (see the file header for the scheme).
    /// </summary>
    public readonly struct H3Index
    {
        internal const int MaxResolution = 15;
        private const ulong Mode = 0x8UL;

        private readonly ulong _value;

        private H3Index(ulong value)
        {
            _value = value;
        }

        /// <summary>
        /// Reads an index from exactly 15 hex digits (either case). Any other text gives the
        /// invalid index 0, whose <see cref="IsValidCell"/> is false.
        /// </summary>
        public H3Index(string hex)
        {
            if (hex == null) throw new ArgumentNullException(nameof(hex));
            _value = hex.Length == 15 && IsAllHex(hex)
                && ulong.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var v)
                ? v
                : 0UL;
        }

        /// <summary>Resolution 0..15 (second hex digit).</summary>
        public int Resolution => (int)((_value >> 52) & 0xF);

        /// <summary>True when the index names a cell of the grid.</summary>
        public bool IsValidCell
        {
            get
            {
                if ((_value >> 56) != Mode) return false; // also rules out more than 60 bits
                var res = Resolution;
                if (res < 0 || res > MaxResolution) return false;
                var unused = UnusedBits(res);
                var mask = unused == 0 ? 0UL : (1UL << unused) - 1;
                return (_value & mask) == mask;
            }
        }

        /// <summary>Centre of the cell, in radians.</summary>
        public LatLng ToLatLng()
        {
            GetBounds(out var south, out var north, out var west, out var east);
            return new LatLng((south + north) / 2, (west + east) / 2);
        }

        /// <summary>The cell at <paramref name="resolution"/> that contains the point (radians).</summary>
        public static H3Index FromLatLng(LatLng point, int resolution)
        {
            if (resolution < 0 || resolution > MaxResolution) throw new ArgumentOutOfRangeException(nameof(resolution));
            var lat = point.Latitude;
            var lon = point.Longitude;
            if (double.IsNaN(lat) || double.IsInfinity(lat) || double.IsNaN(lon) || double.IsInfinity(lon)) return new H3Index(0UL);

            Split(resolution, out var rowBits, out var colBits);
            var rows = 1L << rowBits;
            var cols = 1L << colBits;

            // Latitude: clamp to the poles; the north pole belongs to the top row.
            var latFraction = (lat + Math.PI / 2) / Math.PI;
            var row = (long)Math.Floor(latFraction * rows);
            if (row < 0) row = 0;
            if (row >= rows) row = rows - 1;

            // Longitude: wrap into [-180, 180).
            var lonFraction = (lon + Math.PI) / (2 * Math.PI);
            lonFraction -= Math.Floor(lonFraction);
            var col = (long)Math.Floor(lonFraction * cols);
            if (col < 0) col = 0;
            if (col >= cols) col = 0; // fraction rounded up to 1.0 means longitude -180

            var cell = ((ulong)row << colBits) | (ulong)col;
            var unused = UnusedBits(resolution);
            var value = (Mode << 56)
                | ((ulong)resolution << 52)
                | (cell << unused)
                | (unused == 0 ? 0UL : (1UL << unused) - 1);
            return new H3Index(value);
        }

        /// <summary>Exactly 15 lower-case hex digits.</summary>
        public override string ToString() => _value.ToString("x15", CultureInfo.InvariantCulture);

        /// <summary>Cell edges in radians: south &lt; north, west &lt; east, all within [-pi, pi].</summary>
        internal void GetBounds(out double south, out double north, out double west, out double east)
        {
            if (!IsValidCell) throw new InvalidOperationException("Not a valid cell: " + ToString());
            var res = Resolution;
            Split(res, out var rowBits, out var colBits);
            var cell = _value & ((1UL << 52) - 1);
            cell >>= UnusedBits(res);
            var row = (long)(cell >> colBits);
            var col = (long)(cell & ((1UL << colBits) - 1));
            var rows = 1L << rowBits;
            var cols = 1L << colBits;

            south = -Math.PI / 2 + Math.PI * row / rows;
            north = row + 1 == rows ? Math.PI / 2 : -Math.PI / 2 + Math.PI * (row + 1) / rows;
            west = -Math.PI + 2 * Math.PI * col / cols;
            east = col + 1 == cols ? Math.PI : -Math.PI + 2 * Math.PI * (col + 1) / cols;
        }

        private static void Split(int resolution, out int rowBits, out int colBits)
        {
            var bits = 7 + 3 * resolution;
            rowBits = bits / 2;
            colBits = bits - rowBits;
        }

        private static int UnusedBits(int resolution) => 45 - 3 * resolution;

        private static bool IsAllHex(string s)
        {
            foreach (var c in s)
            {
                var ok = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
                if (!ok) return false;
            }
            return true;
        }
    }
}
