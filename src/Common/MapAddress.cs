using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Common
{
    /// <summary>
    /// A titled address that Google Maps directions can go through.
    /// </summary>
    public class MapAddress
    {
        public string Title = "";
        public string Address = "";

        public struct Pair
        {
            public MapAddress Address1;
            public MapAddress Address2;
        }

        public static void OpenGoogle(MapAddress from, MapAddress to)
        {
            Process.Start(GoogleUrl(new List<MapAddress> { from, to }));
        }

        public static void OpenGooglePoly(List<MapAddress> list)
        {
            Process.Start(GoogleUrl(list));
        }

        /// <summary>
        /// The Google Maps directions through the addresses in order.
        /// </summary>
        public static string GoogleUrl(List<MapAddress> list)
        {
            return "https://www.google.com/maps/dir/" + string.Join("/", list.Select(a => Uri.EscapeDataString(a.Address)));
        }
    }
}
