/*
 * Wraps kernel32 calls that report the user's nation-level geo ID, the default LCID and a friendly
 * location name built from both.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace BrariVo.Util
{
    static public class RegionHelper
    {
        #region Private
        [DllImport( "kernel32.dll", ExactSpelling = true, SetLastError = true )]
        private static extern int GetUserGeoID( GeoClass geoClass );
        /// <summary>
        /// Geo type passed to GetGeoInfo to ask for the friendly name text.
        /// </summary>
        private const int GEO_FRIENDLYNAME = 8;

        [DllImport( "kernel32.dll" )]
        private static extern int GetUserDefaultLCID( );


        enum GeoClass
        {
            Region = 14,
            Nation = 16
        }


        [DllImport( "kernel32.dll" )]
        private static extern int GetGeoInfo( int geoid, int geoType, System.Text.StringBuilder lpGeoData, int cchData, int langid );
        #endregion

        static public string GetMachineLocation()
        {
            int geoId = GetUserGeoID( GeoClass.Nation );
            int lcid = GetUserDefaultLCID( );
            System.Text.StringBuilder sb = new System.Text.StringBuilder( 100 );
            // The return value is ignored; the name is capped by the 100-character buffer and
            // trimmed before returning.
            GetGeoInfo( geoId, GEO_FRIENDLYNAME, sb, sb.Capacity, lcid );
            return sb.ToString( ).Trim( );
        }

        static public int GetDefaultLCID()
        {
            return GetUserDefaultLCID();
        }

        static public int GetUserGeoId()
        {
            // The Nation class gives a country-level ID, which App compares to choose its region
            // dictionary.
            return GetUserGeoID(GeoClass.Nation);
        }
    }
}
