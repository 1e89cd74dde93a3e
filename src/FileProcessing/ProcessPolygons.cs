using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace BralaNex.FileProcessing
{
    /// <summary>
    /// Turns GeoJSON polygons into the raw bytes kept with a level plan's shapes.
    /// </summary>
    public static class ProcessPolygons
    {
        /// <summary>
        /// Reads one GeoJSON feature whose geometry is a Polygon or a MultiPolygon and writes its
        /// polygons little-endian: the polygon count (int), then per polygon its ring count (int),
        /// then per ring its vertex count (int) and each vertex as x and y (doubles). Null when the
        /// feature holds no polygon.
        /// </summary>
        public static Task<byte[]> ConvertSingleFeatureStringToRawBytesFormat(string featureJson)
        {
            return Task.Run(() =>
            {
                var geometry = JObject.Parse(featureJson)["geometry"] as JObject;
                var coordinates = geometry?["coordinates"] as JArray;
                var polygons = (string)geometry?["type"] switch
                {
                    "Polygon" when coordinates != null => new[] { coordinates },
                    "MultiPolygon" => coordinates?.Cast<JArray>().ToArray(),
                    _ => null
                };
                if (polygons == null || polygons.Length == 0)
                    return null;

                using var stream = new MemoryStream();
                using var writer = new BinaryWriter(stream);
                writer.Write(polygons.Length);
                foreach (var rings in polygons)
                {
                    writer.Write(rings.Count);
                    foreach (JArray ring in rings)
                    {
                        writer.Write(ring.Count);
                        foreach (JArray vertex in ring)
                        {
                            writer.Write((double)vertex[0]);
                            writer.Write((double)vertex[1]);
                        }
                    }
                }
                writer.Flush();
                return stream.ToArray();
            });
        }
    }
}
