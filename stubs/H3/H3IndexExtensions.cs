// Plain stand-in for the H3 library's cell-boundary extension (pocketken.H3), written for
// this project because NuGet does not serve that package here. Not the real H3 grid; own
// code for the simple latitude/longitude grid described in H3Index.cs.
// The boundary of a cell is its rectangle of corners, listed counter-clockwise (west-east
// is x, south-north is y): south-west, south-east, north-east, north-west. A cell that
// touches a pole has its two polar corners merged into one vertex at the pole (the
// longitude of that vertex is the cell centre's), so it returns three vertices.
using System.Collections.Generic;
using H3.Model;

namespace H3.Extensions
{
    /// <summary>Extension members of <see cref="H3Index"/>.</summary>
    public static class H3IndexExtensions
    {
        /// <summary>Corners of the cell boundary in radians (see the file header).</summary>
        /// <exception cref="System.InvalidOperationException">The index is not a valid cell.</exception>
        public static IEnumerable<LatLng> GetCellBoundaryVertices(this H3Index index)
        {
            index.GetBounds(out var south, out var north, out var west, out var east);
            var middle = (west + east) / 2;
            var vertices = new List<LatLng>(4);

            if (south <= -System.Math.PI / 2) vertices.Add(new LatLng(south, middle));
            else
            {
                vertices.Add(new LatLng(south, west));
                vertices.Add(new LatLng(south, east));
            }

            if (north >= System.Math.PI / 2) vertices.Add(new LatLng(north, middle));
            else
            {
                vertices.Add(new LatLng(north, east));
                vertices.Add(new LatLng(north, west));
            }

            return vertices;
        }
    }
}
