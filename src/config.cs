/*
 * Holds one static Version number shared by every caller in the process.
 */
namespace CRAPV3
{
    class config
    {
        public static double Version { get; set; }
    }
}
