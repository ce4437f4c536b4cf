/*
 * Names integer codes: 0 for none, 1 for query string, 2 for cookie.
 */
namespace System.Web
{
    public struct CompressibleTypes
    {
        public readonly static int None = 0;
        public readonly static int QueryString = 1;
        public readonly static int Cookie = 2;
    }
}
