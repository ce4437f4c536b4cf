/*
 * Binds the generic store logic to a cache kept in files under FolderPath. The base class's Value
 * reads and writes reach the GetValue and SetValue overrides, which hand the scoped key, the value
 * and the encryption flag to Storage.InFileCache. PlainValue gives the base class raw, unencrypted
 * access to the same key for existence checks and clearing. The non-generic subclass fixes T to
 * dynamic and only forwards its constructors.
 */
using System;
using System.Web;
using Cydedex.Helpers;

namespace Cydedex
{
    public class InFileCacheStore<T> : StoreBase<T, InFileCacheStore<T>>
    {
        public string FolderPath { get; set; }

        /// <summary>
        /// Writes through Value pass this lifetime on; PlainValue writes pass null instead.
        /// </summary>
        public TimeSpan? LifeTime { get; set; }

        public bool IsEncrypted { get; set; }

        public bool IsCompressed { get; set; }



        public InFileCacheStore(string key)
            : base(key)
        {
        }

        public InFileCacheStore(string key, Scopes scope)
            : base(key, scope)
        {
        }

        /// <summary>
        /// Chains to the six-argument constructor with default(T) as the default value; no
        /// constructor sets FolderPath, so it has to be assigned separately.
        /// </summary>
        public InFileCacheStore(string key, Scopes scope, TimeSpan lifeTime, bool isCompressed, bool isEncrypted)
            : this(default(T), key, scope, lifeTime, isCompressed, isEncrypted)
        {

        }

        public InFileCacheStore(T defaultValue, string key, Scopes scope, TimeSpan lifeTime, bool isCompressed, bool isEncrypted)
            : base(defaultValue, key, scope)
        {
            this.LifeTime = lifeTime;
            this.IsCompressed = isCompressed;
            this.IsEncrypted = isEncrypted;
        }

        protected override T GetValue(string key)
        {
            // Reads look in the folder that writes use; IsCompressed and the lifetime play no part.
            return Storage.InFileCache.Get<T>(FolderPath, key, key, IsEncrypted);
        }

        protected override void SetValue(string key, T value)
        {
            Storage.InFileCache.Set<T>(FolderPath, key, value, LifeTime, IsEncrypted, ThrowExceptionOnDeserializationOrDecryptionError);
        }

        protected override object PlainValue
        {
            get
            {
                // KeyExists and Clear go through this raw entry at the scoped Key, read and
                // written without encryption.
                return Storage.InFileCache.Get(FolderPath, Key, false);
            }
            set
            {
                Storage.InFileCache.Set<object>(FolderPath, Key, value, null, false, false);
            }
        }
    }

    public class InFileCacheStore : InFileCacheStore<dynamic>
    {
        public InFileCacheStore(string key)
            : base(key)
        {
        }

        public InFileCacheStore(string key, Scopes scope)
            : base(key, scope)
        {
        }

        public InFileCacheStore(string key, Scopes scope, TimeSpan lifeTime, bool isCompressed, bool isEncrypted)
            : base(null, key, scope, lifeTime, isCompressed, isEncrypted)
        {
        }

        public InFileCacheStore(dynamic defaultValue, string key, Scopes scope, TimeSpan lifeTime, bool isCompressed, bool isEncrypted)
            : base((object)defaultValue, key, scope, lifeTime, isCompressed, isEncrypted)
        {
        }
    }
}
