/*
 * Binds the generic store logic to session state: typed reads and writes pass the scoped key and
 * the store's HttpContext to Storage.Session, while PlainValue works on the key alone.
 */
using System.Web;

namespace Cydedex
{
    public class SessionStore<T> : StoreBase<T, SessionStore<T>>
    {
        public SessionStore(string key)
            : base(key)
        {
        }

        public SessionStore(string key, SessionIdentitySource scope)
            : base(key, (Scopes)scope)
        {
        }

        protected override T GetValue(string key)
        {
            return Storage.Session.Get<T>(key, HttpContext);
        }

        protected override void SetValue(string key, T value)
        {
            Storage.Session.Set<T>(key, value, HttpContext);
        }

        protected override object PlainValue
        {
            get
            {
                return Storage.Session.Get<object>(Key);
            }
            set
            {
                Storage.Session.Set(Key, value);
            }
        }
    }

    public class SessionStore : SessionStore<dynamic>
    {
        public SessionStore(string key)
            : base(key)
        {
        }

        public SessionStore(string key, SessionIdentitySource scope)
            : base(key, scope)
        {
        }
    }
}
