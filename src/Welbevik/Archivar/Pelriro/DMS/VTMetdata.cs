/*
 * Turns the host's metadata array into typed fields by position: 0 is the mandant path, 1 the
 * password, 2 the Beleg number and 3 the booking index. The full array is kept in Raw for
 * positions read elsewhere.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welbevik.Archivar.Pelriro.DMS
{
    public class VTMetdata
    {
        public string MandantPath { get; set; }
        public int BelegNr { get; set; }
        public string BelegNrRaw { get; set; }
        public short BelegIndex { get; set; }
        public string Password { get; set; }

        public object[] Raw { get; set; }

        public static VTMetdata Extract(object vtMetaData)
        {
            // vtMetaData must be enumerable as objects with a non-null first item; otherwise the
            // cast or raw[0] throws.
            var raw = ((IEnumerable<object>)vtMetaData).ToArray();

            var mdata = new VTMetdata
                            {
                                MandantPath = raw[0].ToString()
                            };

            if (raw.Length > 1)
            {
                mdata.Password = raw[1].ToString();
            }

            if (raw.Length > 2)
            {
                mdata.BelegNrRaw = raw[2].ToString();

                // A non-numeric number keeps BelegNrRaw but leaves BelegNr at 0: for example,
                // "A17" gives 0 while "42" gives 42.
                if (int.TryParse(mdata.BelegNrRaw, out int r))
                {
                    mdata.BelegNr = r;
                }
            }

            if (raw.Length > 3)
            {
                // Values outside the short range, such as "70000", leave BelegIndex at 0.
                if (short.TryParse(raw[3].ToString(), out short r))
                {
                    mdata.BelegIndex = r;
                }
            }
            mdata.Raw = raw;
            return mdata;
        }
    }
}
