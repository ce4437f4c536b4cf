/*
 * Holds the logic shared by typed stores and leaves the backing storage to subclasses through
 * GetValue, SetValue and PlainValue. Each access builds the storage key from the raw key, scope,
 * HttpContext and cookie lifetime through StorageUser. A connected store sends Value straight to
 * storage. A disconnected one works on a buffer that Disconnect fills and SaveChanges writes back.
 * Indexers return shallow clones with a child segment appended to the key.
 */
using System;
using System.Web;
using Cydedex.Helpers;

namespace Cydedex
{
    public abstract class StoreBase<T,TStore> : ICloneable
    {
        /// <summary>
        /// The key as given, without scope; Key's getter scopes it on every access, and Key's
        /// setter stores its value here unchanged.
        /// </summary>
        protected string _key;

        private HttpContext _httpContext;

        public TimeSpan CookieBasedUserIDLifetime { get; set; }

        public Scopes Scope { get; set; }

        public T DefaultValue { get; set; }

        public bool IsClearedOnceRetrieved { get; set; }

        public bool ThrowExceptionOnDeserializationOrDecryptionError { get; set; }

        public bool _isConnected { get; set; }
        public object _valueBuffer { get; set; }

        public StoreBase()
            : this(default(T), null, Scopes.Default)
        {
        }

        public StoreBase(string key)
            :this(default(T), key, Scopes.Default)
        {
        }

        public StoreBase(string key, Scopes scope)
            : this(default(T), key, scope)
        {
        }
        

        public StoreBase(T defaultValue, string key)
            : this(defaultValue, key, Scopes.Default)
        {
        }

        public StoreBase(T defaultValue, string key, Scopes scope)
        {
            _key = key;
            _isConnected = true;
            DefaultValue = defaultValue;
            Scope = scope;
            // Errors throw unless a caller turns this off; InFileCacheStore passes it to its
            // writes, and the serializing methods below pass it too.
            ThrowExceptionOnDeserializationOrDecryptionError = true;
        }

        public string Key
        {
            get
            {
                return StorageUser.GetUserKeyByScope(_key, Scope, _httpContext, CookieBasedUserIDLifetime);
            }
            set
            {
                _key = value;
            }
        }

        public HttpContext HttpContext
        {
            get
            {
                return _httpContext;
            }
            set
            {
                _httpContext = value;
            }
        }

        public T Value
        {
            get 
            {
                var value = _isConnected ? this.GetValue(Key) : (T)_valueBuffer;
                // The clear runs after the read, so the caller still gets the value; while
                // disconnected only the buffer is cleared.
                if (IsClearedOnceRetrieved)
                    this.Clear();
                return value;
            }
            set
            {
                if (_isConnected)
                    this.SetValue(Key, value);
                else
                    _valueBuffer = value;
            }
        }

        protected virtual T GetValue(string key)
        {
            return default(T);
        }

        protected virtual void SetValue(string key, T value)
        {

        }

        protected virtual object PlainValue { get; set; }

        public bool KeyExists
        {
            get
            {
                return PlainValue != null;
            }
        }

        public virtual void Clear()
        {
            if (_isConnected)
                PlainValue = null;
            else
                _valueBuffer = null;
        }

        

        public TStore this[Enum index]
        {
            get
            {
                return this[index.ToString()];
            }
        }

        /// <summary>
        /// double.ToString follows the current culture, so 1.5 may become "1,5" and address a
        /// different child on another culture.
        /// </summary>
        public TStore this[double index]
        {
            get
            {
                return this[index.ToString()];
            }
        }

        public virtual TStore this[string index]
        {
            get
            {
                // convert the value to a dynamic, to allow late binding when needed
                dynamic clone = ShallowClone();

                // then append the child key to the clone's key, the entry GetChildValue addresses;
                // that key holds the scope's identity already, so the clone adds none again
                clone.Key += Global.KeyDelimiter + index;
                clone.Scope = Scopes.Default;

                // return the converted value (dynamic)
                return clone;
            }
        }

        public T GetChildValue(Enum childKey)
        {
            return this.GetChildValue(childKey.ToString());
        }

        public void SetChildValue(T value, Enum childKey)
        {
            this.SetChildValue(childKey.ToString(), value);
        }

        public T GetChildValue(double childKey)
        {
            return this.GetChildValue(childKey.ToString());
        }

        public void SetChildValue(double childKey, T value)
        {
            this.SetChildValue(childKey.ToString(), value);
        }

        public T GetChildValue(string childKey)
        {
            // The child key is the scoped Key, the delimiter and the child key, so Key "cart" with
            // child 3 addresses "cart" + delimiter + "3".
            return GetValue(Key + Global.KeyDelimiter + childKey);
        }

        public void SetChildValue(string childKey, T value)
        {
            SetValue(Key + Global.KeyDelimiter + childKey, value);
        }

        public void RestoreConnectionAndSaveChanges()
        {
            this.SaveChanges(true);
        }

        public void SaveChanges()
        {
            this.SaveChanges(false);
        }

        public void SaveChanges(bool restoreConnection)
        {
            // Read before restoreConnection reconnects the store.
            bool wasDisconnected = !_isConnected;
            if (restoreConnection)
                _isConnected = true;
            // When connected, the current stored value is rewritten through SetValue. When
            // disconnected with a buffer, the buffer is written. When disconnected with a null
            // buffer, as after Clear, the stored entry is cleared through PlainValue. Without
            // restoreConnection the store stays disconnected after the write.
            if (!wasDisconnected || _valueBuffer != null)
                SetValue(Key, wasDisconnected ? (T)_valueBuffer : GetValue(Key));
            else
                PlainValue = null;
        }

        public void Disconnect()
        {
            // Snapshots the stored value; from here on, Value reads and writes touch only this
            // buffer until SaveChanges writes it back.
            _valueBuffer = this.GetValue(Key);
            _isConnected = false;
        }

        public bool IsConnected { get { return _isConnected; } }

        object ICloneable.Clone()
        {
            return this.MemberwiseClone();
        }

        public virtual TStore ShallowClone()
        {
            // MemberwiseClone copies fields, so the clone shares the HttpContext, DefaultValue and
            // _valueBuffer references while its own key and scope can change independently.
            return (TStore)this.MemberwiseClone();
        }

        public int GetCompressionLevel()
        {
            string serValue = Serializer.Serialize(this.Value, JsonEncoding.None, ThrowExceptionOnDeserializationOrDecryptionError);
            string compValue = Compressor.CompressToBase64(serValue);
            // Integer percent of compressed to serialized length: 200 serialized characters
            // compressing to 50 Base64 characters give 100 * 50 / 200 = 25.
            return 100 * compValue.Length / serValue.Length;
        }

        public long GetSize()
        {
            var value = this.Value;
            // Counts the characters of ToString, not bytes; for a type that doesn't override
            // ToString this is the length of its full type name.
            return value == null ? 0 : value.ToString().Length;
        }

        public override string ToString()
        {
            return Serializer.Serialize(Value, ThrowExceptionOnDeserializationOrDecryptionError);
        }
        
        public virtual string ToString(JsonEncoding encoder)
        {
            return Serializer.Serialize(Value, encoder, ThrowExceptionOnDeserializationOrDecryptionError);
        }
    }
}
