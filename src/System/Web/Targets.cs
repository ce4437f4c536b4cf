/*
 * Names byte flags for storage targets; each is a distinct power of two, so they combine with OR,
 * as Session | Cache gives 9.
 */
namespace System.Web
{
    public struct Targets
    {
        public readonly static byte None = 0;
        public readonly static byte Session = 1;
        public readonly static byte Cookie = 2;
        public readonly static byte QueryString = 4;
        public readonly static byte Cache = 8;
        public readonly static byte SharedCache = 16;
        public readonly static byte Anchor = 32;
    }
}
