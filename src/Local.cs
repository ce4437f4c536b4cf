/*
 * Typed wrappers around page-level storage keys, each reading from an ordered list of stores and
 * writing to a set of target bits through the Get and Set helpers of LocalBase. Var<T> holds the
 * key, the source list and the target flags. Its Value getter falls back to DefaultValue when no
 * source reports the key, and its setter writes to every target. Child entries live under the key
 * plus KeyDelimiter plus the child key. NullableVar<T> reports absence as null, CompositeVar<T>
 * mixes stores with objects that carry a Text property, and the other classes only fix the value
 * type or pin a single source.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Web.UI;

public class Local : LocalBase
{
    public class Var<T>
    {
        protected string _key;
        /// <summary>
        /// Lookup order for reads. After construction it is never empty, because a null or empty
        /// list becomes Session alone.
        /// </summary>
        protected Sources[] _sourceTypes;
        /// <summary>
        /// Bit set of the stores that writes go to. It is built once in the constructor and does
        /// not follow later changes to the sources.
        /// </summary>
        protected int _targetTypes;

        public T DefaultValue = default(T);
        /// <summary>
        /// Falls back to DefaultCookieLifeTime when the constructor gets null.
        /// </summary>
        public TimeSpan CookieLifeTime;
        /// <summary>
        /// Falls back to DefaultCacheLifeTime when the constructor gets null.
        /// </summary>
        public TimeSpan CacheLifeTime;

        /// <summary>
        /// The shorter overloads all pass through to the full constructor with null lifetimes.
        /// </summary>
        public Var(string key, params Sources[] sourceTypes)
            : this(default(T), key, null, null, null, sourceTypes)
        { }

        public Var(string key, int? targetTypes, params Sources[] sourceTypes)
            : this(default(T), key, null, null, targetTypes, sourceTypes)
        { }

        public Var(T defaultValue, string key, params Sources[] sourceTypes)
            : this(defaultValue, key, null, null, null, sourceTypes)
        { }

        public Var(T defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
            : this(defaultValue, key, null, null, targetTypes, sourceTypes)
        { }

        public Var(T defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes)
        {
            _key = key;
            DefaultValue = defaultValue;
            _sourceTypes = sourceTypes != null && sourceTypes.Length >= 1 ? sourceTypes : new Sources[] { Sources.Session };
            CookieLifeTime = cookieLifeTime.HasValue ? cookieLifeTime.Value : DefaultCookieLifeTime;
            CacheLifeTime = cacheLifeTime.HasValue ? cacheLifeTime.Value : DefaultCacheLifeTime;
            // Explicit flags are kept as given. Otherwise each source's value is added, so Session
            // and Cache give 1 + 8 = 9. Nothing is deduplicated, so Session listed twice gives 2,
            // which is the Cookie bit.
            if (targetTypes.HasValue) _targetTypes = targetTypes.Value;
            else
                foreach (Sources sourceType in _sourceTypes)
                    _targetTypes += (byte)sourceType;
        }

        /// <summary>
        /// Only the exists flag from Get is used and the value is discarded, so DefaultValue plays
        /// no part here.
        /// </summary>
        public bool Exists { get { bool exists; Get<object>(_key, out exists, _sourceTypes); return exists; } }
        public bool IsNull { get { return !Exists; } }

        public virtual T Value
        {
            // DefaultValue is returned only when no source reports the key. A stored default(T) is
            // still returned as stored.
            get { bool exists; T value = Get<T>(_key, out exists, _sourceTypes); return exists ? value : DefaultValue; }
            set { Set<T>(_key, value, _targetTypes, CookieLifeTime, CacheLifeTime); }
        }

        public T this[double childKey]
        {
            // The double is formatted with the current culture, so 1.5 can become the child key
            // "1,5".
            get { return this[childKey.ToString()]; }
            set { this[childKey.ToString()] = value; }
        }

        public T this[string childKey]
        {
            // The child getter returns Get's result directly, with no DefaultValue fallback.
            get { return Get<T>(_key + KeyDelimiter + childKey, _sourceTypes); }
            set { Set<T>(_key + KeyDelimiter + childKey, value, _targetTypes, CookieLifeTime, CacheLifeTime); }
        }

        public override string ToString()
        {
            // With serializePrimitives false, strings and numbers come out as invariant text
            // without JSON quotes. A null Value gives null.
            return Serialization.ToJson<T>(Value, Encoder.None, false);
        }

        public string ToString(Encoder encoder, bool serializePrimitives)
        {
            return Serialization.ToJson<T>(Value, encoder, serializePrimitives);
        }

        public void CopySourceToTargets()
        {
            // Copies Get's result through the Value setter to every target, with no DefaultValue
            // fallback applied.
            Value = Get<T>(_key, _sourceTypes);
        }

        /// <summary>
        /// Cookie and query receive the serialized text from ToString, while session receives the
        /// value object itself.
        /// </summary>
        public void CopyToCookie() { SetCookie(_key, ToString()); }
        public void CopyToSession() { SetSession<T>(_key, Value); }
        public void CopyToQuery() { SetQuery(_key, ToString(), false); }

        /// <summary>
        /// Clear is a write of DefaultValue to every target, not a separate removal.
        /// </summary>
        public void Clear() { Value = DefaultValue; }

        /// <summary>
        /// Copying must come before Clear. Reversed, the copy would carry DefaultValue.
        /// </summary>
        public void MoveToCookie() { CopyToCookie(); Clear(); }
        public void MoveToSession() { CopyToSession(); Clear(); }
        public void MoveToQuery() { CopyToQuery(); Clear(); }
    }

    public class NullableVar<T> : Var<T> where T : struct
    {
        public NullableVar(string key, params Sources[] sourceTypes) 
            : base(default(T), key, null, null, null, sourceTypes)
        { }

        public NullableVar(string key, int? targetTypes, params Sources[] sourceTypes)
            : base(default(T), key, null, null, targetTypes, sourceTypes)
        { }

        public NullableVar(T defaultValue, string key, params Sources[] sourceTypes)
            : base(defaultValue, key, null, null, null, sourceTypes)
        { }

        public NullableVar(T defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
            : base(defaultValue, key, null, null, targetTypes, sourceTypes)
        { }

        public NullableVar(T defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes)
            : base(defaultValue, key, cookieLifeTime, cacheLifeTime, targetTypes, sourceTypes)
        { }

        public T? NullableValue
        {
            // A missing key gives null here rather than DefaultValue.
            get { bool exists; T value = Get<T>(_key, out exists, _sourceTypes); return exists ? new T?(value) : new T?(); }
            // Null is passed to every target as Set<object> with a null value.
            set { if (value.HasValue) Set<T>(_key, (T)value, _targetTypes, CookieLifeTime, CacheLifeTime); else Set<object>(_key, null, _targetTypes, CookieLifeTime, CacheLifeTime); }
        }
    }

    /// <summary>
    /// The base gets null sources, so _sourceTypes becomes Session and _targetTypes becomes 1. Only
    /// inherited members use these, because Value is overridden.
    /// </summary>
    public class CompositeVar<T> : Var<T>
    {
         private List<object> _targetObjects;
         private object[] _souceObjects;
        
        public CompositeVar(string key, List<object> targetObjects, params object[] sourceObjects)
            : this(default(T), key, targetObjects, sourceObjects)
        { }

        public CompositeVar(T defaultValue, string key, List<object> targetObjects, params object[] sourceObjects)
            : base(defaultValue, key, null, null, null, null)
        {
            _targetObjects = targetObjects;
            _souceObjects = sourceObjects;
        }

        public override T Value
        {
            get {
                foreach (object souce in _souceObjects)
                {
                    // A boxed Sources value reads that store. Any other object must have a public
                    // Text property.
                    if (souce.GetType() == typeof(Sources))
                    {
                        bool exists; T value = Get<T>(_key, out exists, (Sources)souce);
                        if (exists)
                            return value;
                    }
                    else
                    {
                        // The first source or control with a non-null value ends the search. A
                        // Text that fails to parse makes FromJson return default(T), which still
                        // ends the search.
                        object value = GetPropertyValue<object>(souce, "Text");
                        if (value != null)
                            return Serialization.FromJson<T>(value.ToString(), Encoder.None, false);
                    }
                }
                // Reached only when no store reports the key and every Text is null.
                return DefaultValue;
            }
            // Only boxed byte items are treated as store flags and passed to Set. A Sources enum
            // value is not a byte and goes to the Text branch. Other objects receive JSON, with
            // primitives written as plain text.
            set { foreach (object target in _targetObjects) { if (target.GetType() == typeof(byte)) Set<T>(_key, value, (byte)target); else SetPropertyValue<string>(target, "Text", Serialization.ToJson(value, Encoder.None, false)); } }
        }

        private T1 GetPropertyValue<T1>(object obj, string propertykey)
        {
            // The named public property must exist. GetProperty returns null otherwise, and the
            // next line throws.
            PropertyInfo info = obj.GetType().GetProperty(propertykey);
            return (T1)info.GetValue(obj, null);
        }

        private void SetPropertyValue<T1>(object obj, string propertykey, T1 value)
        {
            PropertyInfo info = obj.GetType().GetProperty(propertykey);
            // The current value is read first, and the property is assigned only when it differs,
            // so an equal value is not reassigned.
            if (!Equals((T1)info.GetValue(obj, null), value)) info.SetValue(obj, value, null);
        }
    }

    /// <summary>
    /// These typed subclasses only fix T and forward to Var constructors.
    /// </summary>
    public class String : Var<string>
    {
        public String(string key, params Sources[] sourceTypes) : base(key, sourceTypes) { }
        public String(string key, int? targetTypes, params Sources[] sourceTypes) : base(null, key, null, null, targetTypes, sourceTypes) { }
        public String(string defaultValue, string key, params Sources[] sourceTypes) : base(defaultValue, key, sourceTypes) { }
        public String(string defaultValue, string key, int? targetTypes, params Sources[] sourceTypes) : base(defaultValue, key, null, null, targetTypes, sourceTypes) { }
        public String(string defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes) : base(defaultValue, key, cookieLifeTime, cacheLifeTime, targetTypes, sourceTypes) { }
    }

    public class Boolean : NullableVar<bool>
    {
        /// <summary>
        /// Without a default argument, the default is default(bool), which is false. Boolean
        /// inherits NullableValue through NullableVar.
        /// </summary>
        public Boolean(string key, params Sources[] sourceTypes) : base(key, sourceTypes) { }
        public Boolean(string key, int? targetTypes, params Sources[] sourceTypes) : base(key, targetTypes, sourceTypes) { }
        public Boolean(bool defaultValue, string key, params Sources[] sourceTypes) : base(defaultValue, key, null, null, null, sourceTypes) { }
        public Boolean(bool defaultValue, string key, int? targetTypes, params Sources[] sourceTypes) : base(defaultValue, key, null, null, targetTypes, sourceTypes) { }
        public Boolean(bool defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes) : base(defaultValue, key, cookieLifeTime, cacheLifeTime, targetTypes, sourceTypes) { }
    }

    public class Integer : Var<int>
    {
        public Integer(string key, params Sources[] sourceTypes) : base(key, sourceTypes) { }
        public Integer(string key, int? targetTypes, params Sources[] sourceTypes) : base(key, targetTypes, sourceTypes) { }
        public Integer(int defaultValue, string key, params Sources[] sourceTypes) : base(defaultValue, key, null, null, null, sourceTypes) { }
        public Integer(int defaultValue, string key, int? targetTypes, params Sources[] sourceTypes) : base(defaultValue, key, null, null, targetTypes, sourceTypes) { }
        public Integer(int defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes) : base(defaultValue, key, cookieLifeTime, cacheLifeTime, targetTypes, sourceTypes) { }
    }

    public class Double : Var<double> 
    {
        public Double(string key, params Sources[] sourceTypes) : base(key, sourceTypes) { }
        public Double(string key, int? targetTypes, params Sources[] sourceTypes) : base(key, targetTypes, sourceTypes) { }
        public Double(double defaultValue, string key, params Sources[] sourceTypes) : base(defaultValue, key, null, null, null, sourceTypes) { }
        public Double(double defaultValue, string key, int? targetTypes, params Sources[] sourceTypes) : base(defaultValue, key, null, null, targetTypes, sourceTypes) { }
        public Double(double defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes) : base(defaultValue, key, cookieLifeTime, cacheLifeTime, targetTypes, sourceTypes) { }
    }

    public class Cookie<T> : Var<T>
    {
        /// <summary>
        /// A single Cookie source, so the derived target bits are 2.
        /// </summary>
        public Cookie(string key) : base(default(T), key, null, null, null, new Sources[] { Sources.Cookie }) { }
        /// <summary>
        /// lifeTime sets only the cookie lifetime. The cache lifetime keeps its default.
        /// </summary>
        public Cookie(string key, TimeSpan lifeTime) : base(default(T), key, lifeTime, null, null, new Sources[] { Sources.Cookie }) { }
    }

    public class Session<T> : Var<T>
    {
        public Session(string key) : base(default(T), key, null, null, null, new Sources[] { Sources.Session }) { }
    }

    public class Query<T> : Var<T>
    {
        public Query(string key) : base(default(T), key, null, null, null, new Sources[] { Sources.Query }) { }
    }

    public class Cache<T> : Var<T>
    {
        public Cache(string key) : base(default(T), key, null, null, null, new Sources[] { Sources.Cache }) { }
        /// <summary>
        /// lifeTime sets CacheLifeTime, which Value's setter passes to Set.
        /// </summary>
        public Cache(string key, TimeSpan lifeTime) : base(default(T), key, null, lifeTime, null, new Sources[] { Sources.Cache }) { }
    }

    public class SharedCache<T> : Var<T>
    {
        public SharedCache(string key) : base(default(T), key, null, null, null, new Sources[] { Sources.SharedCache }) { }
        /// <summary>
        /// SharedCache uses the same CacheLifeTime property as Cache.
        /// </summary>
        public SharedCache(string key, TimeSpan lifeTime) : base(default(T), key, null, lifeTime, null, new Sources[] { Sources.SharedCache }) { }
    }
}

/// <summary>
/// The values are distinct powers of two, so a sum of distinct sources gives a unique bit set. The
/// Var constructor casts them to byte when building targets.
/// </summary>
public enum Sources : int
{
    None = 0,
    Session = 1,
    Cookie = 2,
    Query = 4,
    Cache = 8,
    SharedCache = 16,
}
