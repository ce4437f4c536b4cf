using System.Web;

namespace Cydedex
{
    public static class Global
    {
        /// <summary>
        /// Separates a key from its child key or scope identity, e.g. "key_child".
        /// </summary>
        public static char KeyDelimiter
        {
            get { return LocalBase.KeyDelimiter; }
        }
    }
}
