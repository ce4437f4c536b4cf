#region Using Directives
using System;
using System.Data.SqlTypes;
using System.Linq;
using System.Web.Caching;
#endregion

namespace System.Web
{
    /// <summary>
    /// Local implements properties for string, integer, double, and boolean types, and in addition a general property of any object type. 
    /// </summary>
    /// <remarks>
    /// <para>
    /// These properties allow you to get and set variables stored, at a time, in cookies, session, cache, or in the url query string.  Properties
    /// are to checked for null type-default values, and default values can not be set within the properties themselves.  This is so that Local
    /// properties can change their target and source types on the fly, without having to put defaults in more than one place.
    /// </para>
    /// <para>
    /// The general property is of type <see cref="Local.Var{T}"/>, and the simpler getters and setters allow you to bypass 
    /// the general property and store and retrieve variables from a key/value pair.
    /// </para>
    /// </remarks>
    public class Local : LocalBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Local"/> class.
        /// </summary>
        public Local() { }

        /// <summary>
        /// A helper class encapsulating local variables, manages default values, and move values from get stores to set stores.
        /// </summary>
        /// <typeparam name="T">The type the variable should be.</typeparam>
        public class Var<T>
        {
            /// <summary>
            /// The key with which the variable will be stored in the local stores.
            /// </summary>
            protected string _key;

            /// <summary>
            /// The sources from which this Local can be accessed, in order of source preference.
            /// </summary>
            public Sources[] _sourceTypes;
            /// <summary>
            /// Target locations for the value. This field is assigned with flags, example: int targets = Targets.QueryString | Targets.Session.
            /// </summary>
            public int? _targetTypes;

            /// <summary>
            /// The value to be used when no other value is discovered.
            /// </summary>
            private T _defaultValue;

            /// <summary>
            /// Compression enabled types.
            /// </summary>
            private int _compressedTypes;

            /// <summary>
            /// The cookie life time.
            /// </summary>
            private TimeSpan _cookieLifeTime;

            /// <summary>
            /// The cookie path.
            /// </summary>
            private string _cookiePath;

            /// <summary>
            /// The cookie domain.
            /// </summary>
            private string _cookieDomain;

            /// <summary>
            /// Whether cookies will be http only if they are set by the Local class.
            /// </summary>
            private bool _cookieIsHttpOnly;

            /// <summary>
            /// Whether the cookie communication will be secure if they are set the local class.
            /// </summary>
            private bool _cookieIsSecure;

            /// <summary>
            /// The life of the webcache stored value.
            /// </summary>
            private TimeSpan _cacheLifeTime;

            /// <summary>
            /// The callback to fire when the webcache item is removed.
            /// </summary>
            private CacheItemRemovedCallback _cacheItemRemovedCallback;

            /// <summary>
            /// The priority of the webcache callback.
            /// </summary>
            private CacheItemPriority _cacheItemPriority;

            /// <summary>
            /// Acts as a trigger for the invalidation of webcache object.
            /// </summary>
            private CacheDependency _cacheDependencies;

            /// <summary>
            /// Gets or sets the default value to be used if no value is found in any of the sources.
            /// </summary>
            /// <value>The default value.</value>
            public T DefaultValue
            {
                get
                {
                    // Only Value, ToString and the routines built on Value fall back to this; Get
                    // and the indexer return default(T) instead.
                    return this._defaultValue;
                }

                set
                {
                    this._defaultValue = value;
                }
            }

            /// <summary>
            /// Gets or sets the enabled compressible types.
            /// </summary>
            /// <value>The compressed types.</value>
            public int CompressedTypes
            {
                // A bit mask tested against CompressibleTypes.Cookie and
                // CompressibleTypes.QueryString; other bits have no effect on the reads and writes
                // here.
                get { return this._compressedTypes; }
                set { this._compressedTypes = value; }
            }

            /// <summary>
            /// Gets or sets the life time of a persistent cookie.
            /// </summary>
            /// <value>The cookie life time.</value>
            public TimeSpan CookieLifeTime
            {
                get { return this._cookieLifeTime; }
                set { this._cookieLifeTime = value; }
            }

            /// <summary>
            /// Gets or sets the cookie path.
            /// </summary>
            /// <value>The cookie path.</value>
            public string CookiePath
            {
                get { return this._cookiePath; }
                set { this._cookiePath = value; }
            }

            /// <summary>
            /// Gets or sets the cookie domain.
            /// </summary>
            /// <value>The cookie domain.</value>
            public string CookieDomain
            {
                get { return this._cookieDomain; }
                set { this._cookieDomain = value; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether  cookies will be http only if they are set by the Local class
            /// </summary>
            /// <value><c>true</c> if cookie HTTP only; otherwise, <c>false</c>.</value>
            public bool CookieIsHttpOnly
            {
                get { return this._cookieIsHttpOnly; }
                set { this._cookieIsHttpOnly = value; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether cookie communications will be secure if they are set the local class.
            /// </summary>
            /// <value><c>true</c> if cookie is secure; otherwise, <c>false</c>.</value>
            public bool CookieIsSecure
            {
                get { return this._cookieIsSecure; }
                set { this._cookieIsSecure = value; }
            }

            /// <summary>
            /// Gets or sets the life time of the object in webcache.
            /// </summary>
            /// <value>The cache life time.</value>
            public TimeSpan CacheLifeTime
            {
                get { return this._cacheLifeTime; }
                set { this._cacheLifeTime = value; }
            }

            /// <summary>
            /// Gets or sets the cache item removed callback, resbonsible for the re-retreival of the data if webcache is to be used and the set action is used.
            /// </summary>
            /// <value>The cache item removed callback.</value>
            public CacheItemRemovedCallback CacheItemRemovedCallback
            {
                // Applied only by the Value setter; the indexer, NullableValue and the shorter Set
                // overloads add cache items without it.
                get { return this._cacheItemRemovedCallback; }
                set { this._cacheItemRemovedCallback = value; }
            }

            /// <summary>
            /// Gets or sets the priority for the webcache removal callback.
            /// </summary>
            /// <value>The cache item priority.</value>
            public CacheItemPriority CacheItemPriority
            {
                get { return this._cacheItemPriority; }
                set { this._cacheItemPriority = value; }
            }

            /// <summary>
            /// Gets or sets webcache dependencies.
            /// </summary>
            /// <value>The cache dependencies.</value>
            public CacheDependency CacheDependencies
            {
                // Read by every Set for the cache targets, including the overloads that take no
                // dependency.
                get { return this._cacheDependencies; }
                set { this._cacheDependencies = value; }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Var{T}"/> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Var(string key, params Sources[] sourceTypes)
                : this(default(T), key, null, null, null, null, sourceTypes)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Var{T}"/> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Var(string key, int? targetTypes, params Sources[] sourceTypes)
                : this(default(T), key, null, null, null, targetTypes, sourceTypes)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Var{T}"/> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Var(T defaultValue, string key, params Sources[] sourceTypes)
                : this(defaultValue, key, null, null, null, null, sourceTypes)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Var{T}"/> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Var(T defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : this(defaultValue, key, null, null, null, targetTypes, sourceTypes)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Var{T}"/> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="cookieLifeTime">The cookie life time.</param>
            /// <param name="cacheDependency">The cache dependency.</param>
            /// <param name="cacheLifeTime">The cache life time.</param>
            /// <param name="targetTypeFlags">The target type flags.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Var(T defaultValue, string key, TimeSpan? cookieLifeTime, CacheDependency cacheDependency, TimeSpan? cacheLifeTime, int? targetTypeFlags, params Sources[] sourceTypes)
            {
                this._key = key;
                // SourceTypes must be assigned before TargetTypes. When targetTypeFlags is null,
                // the TargetTypes setter derives the flags from this.SourceTypes, so swapping
                // these lines would read the source list before it exists.
                this.SourceTypes = sourceTypes;
                this.TargetTypes = targetTypeFlags;
                this.DefaultValue = defaultValue;
                // A null lifetime takes the shared default. CacheItemRemovedCallback stays null
                // until it is set.
                this.CookieLifeTime = cookieLifeTime != null ? cookieLifeTime.Value : DefaultCookieLifeTime;
                this.CacheLifeTime = cacheLifeTime != null ? cacheLifeTime.Value : DefaultCacheLifeTime;
                this.CacheItemPriority = CacheItemPriority.Normal;
                this.CacheDependencies = cacheDependency;
            }

            /// <summary>
            /// Gets or sets the target locations for the value. This field is assigned with flags, example: int targets = Targets.QueryString | Targets.Session.
            /// </summary>
            /// <value>The target types.</value>
            public int? TargetTypes
            {
                get
                {
                    return this._targetTypes;
                }

                set
                {
                    // Setting null re-derives the targets from the current sources instead of
                    // leaving them empty.
                    this.SetTargetTypes(value, this.SourceTypes);
                }
            }

            /// <summary>
            /// Gets or sets the sources from which this Local can be accessed, in order of source preference.
            /// </summary>
            /// <value>The source types.</value>
            public Sources[] SourceTypes
            {
                get
                {
                    return _sourceTypes;
                }

                set
                {
                    // A null or empty list falls back to Session alone, so the stored list is
                    // never empty.
                    if (value == null || value.Length < 1)
                        this._sourceTypes = new Sources[] { Sources.Session };
                    else
                        this._sourceTypes = value;

                    // Targets follow the new sources only while _targetTypes is still null.
                    // Targets derived in the constructor are stored just like explicit flags. A
                    // later change to SourceTypes therefore leaves them as they were, unless
                    // TargetTypes is first set back to null.
                    this.SetTargetTypes(this._targetTypes, this._sourceTypes);
                }
            }

            /// <summary>
            /// If <paramref name="targetTypeFlags"/> hasValue, sets <see cref="_targetTypes"/> to it, otherwise add together all the <see cref="Sources"/> to create 
            /// a sensible target Chacheing flags.
            /// </summary>
            /// <param name="targetTypeFlags">The target type flags.</param>
            /// <param name="SourcesToUseWhenTargetFlagsIsNull">The sources to use when target flags is null.</param>
            private void SetTargetTypes(int? targetTypeFlags, Sources[] SourcesToUseWhenTargetFlagsIsNull)
            {
                if (targetTypeFlags.HasValue)
                    this._targetTypes = targetTypeFlags;
                else
                {
                    // Cleared first so the sum starts from nothing rather than from earlier flags;
                    // the ?? 0 below turns the first addition into 0 plus that source.
                    this._targetTypes = null;
                    // The byte value of each source is added up as if it were that store's target
                    // flag, and None is skipped. Sources are added, not ORed, so each should
                    // appear once: a repeated source adds its value twice, and the total no longer
                    // reads as one flag per store. With no sources, or only None, the result stays
                    // null and Set then writes nowhere.
                    foreach (Sources s in SourcesToUseWhenTargetFlagsIsNull)
                        if (s != Sources.None)
                            this._targetTypes = (this._targetTypes ?? 0) + (byte)s;
                }
            }

            /// <summary>
            /// Gets the key by which the value on the set and get struct representing this variable will operate.
            /// </summary>
            /// <value>The key.</value>
            public string Key
            {
                get
                {
                    return this._key;
                }
            }

            /// <summary>
            /// Gets the type of the value.
            /// </summary>
            /// <value>The type of the value.</value>
            public Type ValueType { get { return typeof(T); } }

            /// <summary>
            /// Gets the source this value was actually retreived from.
            /// </summary>
            /// <value>The source.</value>
            public Sources ActualSource { get { Sources source; Local.Var<T>.Get<object>(this._key, out source, this.CompressedTypes, SourceTypes); return source; } }

            /// <summary>
            /// Gets a value indicating whether the key exists in one or more of the sources.
            /// </summary>
            /// <value><c>true</c> if exists; otherwise, <c>false</c>.</value>
            public bool KeyExists { get { return ActualSource != Sources.None; } }

            /// <summary>
            /// Gets a value indicating whether this instance is null.
            /// </summary>
            /// <value><c>true</c> if this instance is null; otherwise, <c>false</c>.</value>
            public bool IsNull { get { Sources source; return Get(this._key, out source, this.CompressedTypes, SourceTypes) == null; } }

            /// <summary>
            /// Gets the specified key.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            /// <returns></returns>
            public T Get(string key, params Sources[] sourceTypes)
            {
                // A mask of 0 leaves every store uncompressed, so cookie or query string text is
                // read as it stands.
                return Get(key, 0, sourceTypes);
            }

            /// <summary>
            /// Gets the specified key.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="compressedTypes">The compressed types.</param>
            /// <param name="sourceTypes">The source types.</param>
            /// <returns></returns>
            public T Get(string key, int compressedTypes, params Sources[] sourceTypes)
            {
                Sources source;
                return Get(key, out source, compressedTypes, sourceTypes);
            }

            /// <summary>
            /// Gets the specified key.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="source">The source.</param>
            /// <param name="sourceTypes">The source types.</param>
            /// <returns></returns>
            public T Get(string key, out Sources source, params Sources[] sourceTypes)
            {
                return Get(key, out source, 0, sourceTypes);
            }

            /// <summary>
            /// Gets the specified key.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="source">The source.</param>
            /// <param name="compressionEnableTypes">The compression enable types.</param>
            /// <param name="sourceTypes">The source types.</param>
            /// <returns></returns>
            public T Get(string key, out Sources source, int compressionEnableTypes, params Sources[] sourceTypes)
            {
                // Cookie and query string hold JSON text, which is parsed into T. Session and
                // cache hold the object itself, which is cast directly, so a value stored there
                // under another type throws InvalidCastException here. A miss gives default(T), so
                // for value types a 0 or false can only be told from a missing key through source.
                object value = Get<object>(key, out source, compressionEnableTypes, sourceTypes);
                if (value != null)
                    if (source == Sources.Cookie || source == Sources.QueryString)
                        return Serialization.FromJson<T>(value.ToString());
                    else
                        return (T)value;
                else
                    return default(T);
            }

            /// <summary>
            /// Gets the value stored under the specified key from the first source that holds it. The returned value can be cast to the propper type.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="source">The source.</param>
            /// <param name="compressionEnableTypes">The compression enable types.</param>
            /// <param name="sourceTypes">The source types.</param>
            /// <returns></returns>
            public static object Get<U>(string key, out Sources source, int compressionEnableTypes, params Sources[] sourceTypes)
            {
                object value = null;
                source = Sources.None;

                foreach (Sources s in sourceTypes)
                {
                    switch (s)
                    {
                        case Sources.Cookie:
                            // Cookie and query string decompress only when their bit is set in
                            // compressionEnableTypes; session and both caches ignore the mask.
                            value = GetCookie(key, ((compressionEnableTypes & CompressibleTypes.Cookie) != 0));
                            break;
                        case Sources.Session:
                            // Session and cache lookups are typed by the Var's T, not by U.
                            value = GetSession<T>(key);
                            break;
                        case Sources.QueryString:
                            value = GetQueryString(key, ((compressionEnableTypes & CompressibleTypes.QueryString) != 0));
                            break;
                        case Sources.Cache:
                            value = GetCache<T>(key);
                            break;
                        case Sources.SharedCache:
                            value = GetSharedCache<T>(key);
                            break;
                        case Sources.None:
                        default:
                            break;
                    }
                    // The first store returning non-null wins, so the order of sourceTypes is the
                    // order of preference. A store holding null is treated as empty and the loop
                    // moves on.
                    if (value != null)
                    {
                        source = s;
                        // With U as object, as in every call shown, this cast cannot fail.
                        return (U)value;
                    }
                }

                // source stays None, which callers use to tell a miss from a stored value.
                return null;
            }

            /// <summary>
            /// Sets the specified key with the specified value. Specify null to remove the cookie, Session, or query string key from the HTTP context.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="value">The value.</param>
            /// <param name="targetFlags">The target flags.</param>
            public void Set(string key, T value, int? targetFlags)
            {
                // Uses the shared default lifetimes and no compression, not this instance's
                // CookieLifeTime, CacheLifeTime or CompressedTypes.
                Set(key, value, targetFlags, 0, DefaultCookieLifeTime, DefaultCacheLifeTime, CacheItemPriority.Normal, null);
            }

            /// <summary>
            /// Sets the specified key with the specified value. Specify null to remove the cookie, Session, or query string key from the HTTP context.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="value">The value.</param>
            /// <param name="targetFlags">The target flags.</param>
            /// <param name="compressionEnabledTypes">The compression enabled types.</param>
            /// <param name="cookieLifeTime">The cookie life time.</param>
            /// <param name="cacheLifeTime">The cache life time.</param>
            public void Set(string key, T value, int? targetFlags, int compressionEnabledTypes, TimeSpan cookieLifeTime, TimeSpan cacheLifeTime)
            {
                Set(key, value, targetFlags, compressionEnabledTypes, cookieLifeTime, cacheLifeTime, CacheItemPriority.Normal, null);
            }

            /// <summary>
            /// Sets the specified key with the specified value. Specify null to remove the cookie, Session, or query string key from the HTTP context.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="value">The value.</param>
            /// <param name="targetFlags">The target flags.</param>
            /// <param name="compressionEnabledTypes">The compression enabled types.</param>
            /// <param name="cookieLifeTime">The cookie life time.</param>
            /// <param name="cacheLifeTime">The cache life time.</param>
            /// <param name="cacheItemPriority">The cache item priority.</param>
            /// <param name="cacheItemRemovedCallback">The cache item removed callback.</param>
            public void Set(string key, T value, int? targetFlags, int compressionEnabledTypes, TimeSpan cookieLifeTime, TimeSpan cacheLifeTime, CacheItemPriority cacheItemPriority, CacheItemRemovedCallback cacheItemRemovedCallback)
            {
                // Null flags mean no target at all, so nothing is written.
                int targets = targetFlags.HasValue ? targetFlags.Value : 0;

                // Each flag is tested on its own, so one call can write several stores, always in
                // this order.
                if ((targets & Targets.Cookie) != 0)
                    SetCookie(key, value, cookieLifeTime, ((compressionEnabledTypes & CompressibleTypes.Cookie) != 0));

                if ((targets & Targets.Session) != 0)
                    SetSession(key, value);

                if ((targets & Targets.QueryString) != 0)
                    SetQueryString(key, value, ((compressionEnabledTypes & CompressibleTypes.QueryString) != 0));

                if ((targets & Targets.Cache) != 0)
                    SetCache(key, value, cacheLifeTime, CacheDependencies, cacheItemPriority, cacheItemRemovedCallback);

                if ((targets & Targets.SharedCache) != 0)
                    SetSharedCache(key, value, cacheLifeTime, CacheDependencies, cacheItemPriority, cacheItemRemovedCallback);

                if ((targets & Targets.Anchor) != 0)
                    SetAnchor(ToQueryText(true, key, value).ToString());
            }

            /// <summary>
            /// Gets or sets the value, using the first source found from the source types provided.
            /// </summary>
            /// <value>The value.</value>
            public T Value
            {
                get
                {
                    Sources source;
                    T value = Get(this._key, out source, this.CompressedTypes, this.SourceTypes);
                    // Tests the source rather than the value, so a stored value equal to
                    // default(T), such as 0 or false, is still returned instead of DefaultValue.
                    // DefaultValue is used only when no source holds the key.
                    if (source != Sources.None)
                        return value;
                    else
                        return this.DefaultValue;
                }
                set
                {
                    Set(this._key, value, this._targetTypes, this.CompressedTypes, this.CookieLifeTime, this.CacheLifeTime, this.CacheItemPriority, this.CacheItemRemovedCallback);
                }
            }

            /// <summary>
            /// Gets or sets the T with the specified childKey.
            /// </summary>
            /// <value></value>
            public T this[double childKey]
            {
                // double.ToString uses the current culture, so the same number can give a
                // different child key under another culture, for example 1.5 as "1,5".
                get { return this[childKey.ToString()]; }
                set { this[childKey.ToString()] = value; }
            }

            /// <summary>
            /// Gets or sets the T with the specified childKey.
            /// </summary>
            /// <value></value>
            public T this[string childKey]
            {
                // A child is stored under Key + KeyDelimiter + childKey. The getter has no
                // DefaultValue fallback, so a missing child returns default(T).
                get { return Get(this._key + KeyDelimiter + childKey, this.CompressedTypes, this.SourceTypes); }
                // The indexer setter goes through the six-argument Set, so this instance's
                // CacheItemPriority and CacheItemRemovedCallback are not applied: cache items are
                // added with Normal priority and no callback.
                set { Set(this._key + KeyDelimiter + childKey, value, this._targetTypes, this.CompressedTypes, this.CookieLifeTime, this.CacheLifeTime); }
            }

            /// <summary>
            /// Gets a string containg the json text of the value.
            /// </summary>
            /// <returns>
            /// <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
            /// </returns>
            public override string ToString()
            {
                // Serializes Value, so with nothing stored the JSON is that of DefaultValue.
                return Serialization.ToJson(Value);
            }

            /// <summary>
            /// Gets the json text, specifying the encoder for encapsulating the json text and another property on whether to serialize 
            /// primitives.
            /// </summary>
            /// <param name="encoder">The encoder.</param>
            /// <param name="serializePrimitives">if set to <c>true</c> [serialize primitives].</param>
            /// <returns></returns>
            public string ToString(Encoder encoder, bool serializePrimitives)
            {
                return Serialization.ToJson(this.Value, encoder, serializePrimitives);
            }

            /// <summary>
            /// Gets from string.
            /// </summary>
            /// <param name="serializedText">The serialized text.</param>
            /// <param name="deserializePrimitives">Whether to deserialize primitives.</param>
            public void GetFromString(string serializedText, bool deserializePrimitives)
            {
                // The parsed value is written to the targets through Value, with no encoder around
                // the JSON text.
                Value = Serialization.FromJson<T>(serializedText, Encoder.None, deserializePrimitives);
            }

            /// <summary>
            /// Using the source provided, sets all the targets to be the value from the source.
            /// </summary>
            public void CopySourceToAllTargets()
            {
                // Reads with Get, not Value. When no source has the key, default(T) rather than
                // DefaultValue is written to every target.
                Value = Get(this._key, this.CompressedTypes, this.SourceTypes);
            }

            /// <summary>
            /// Copies one source to many targets.
            /// </summary>
            /// <param name="targetTypes">The target types.</param>
            public void CopyTo(int targetTypes)
            {
                // Targets are replaced for good on this instance, not only for this copy. They
                // must be set before the copy so that the write reaches them.
                TargetTypes = targetTypes;
                CopySourceToAllTargets();
            }

            /// <summary>
            /// Moves the data from all sources to the targets provided.
            /// </summary>
            /// <param name="targetTypes">The target types.</param>
            public void MoveAllTo(int targetTypes)
            {
                T value = Value;
                // The default is written while the old targets are still in force, and only then
                // are the targets switched. The old stores end up holding DefaultValue and the new
                // ones hold the value read on the line before. Swapping the order would send the
                // default to the new targets as well. The old stores are overwritten with
                // DefaultValue, not removed. The value comes from Value, so when nothing is
                // stored, DefaultValue itself is what moves.
                Value = this.DefaultValue;
                TargetTypes = targetTypes;
                Value = value;
            }

            /// <summary>
            /// Clears the sources.
            /// </summary>
            public void ClearSources()
            {
                // Each source gets its own Var<object> holding just that source and no explicit
                // targets. Its targets are derived from that one source, so the null reaches only
                // that store. This instance's targets are untouched, and the temporary Var uses
                // the default lifetimes.
                foreach (Sources source in this.SourceTypes)
                    new Local.Var<object>(this._key, source).Value = null;
            }

            /// <summary>
            /// Clears the targets.
            /// </summary>
            public void ClearTargets()
            {
                // The targets are passed in explicitly, so the single source given matters only
                // when TargetTypes is null; the targets are then derived from it.
                new Local.Var<object>(this._key, this.TargetTypes, default(Sources)).Value = null;
            }

            /// <summary>
            /// Determines whether the specified targetType contains one of the target types stored in this Var.
            /// </summary>
            /// <param name="targetType">Type of the target.</param>
            /// <returns><c>true</c> if the specified target type is target; otherwise, <c>false</c>.</returns>
            public bool TargetIs(int targetType)
            {
                int? t = this.TargetTypes;
                // A Var with no target flags counts as matching any target. Otherwise this is a
                // plain bit test: targets Session | Cache tested against Cache gives true.
                return (t & targetType) != 0 || t == null;
            }

            /// <summary>
            /// Determines whether the source types provided matche one of the ones stored in this Var.
            /// </summary>
            /// <param name="sourceType">Type of the source.</param>
            /// <returns><c>true</c> if [is source] [the specified source type]; otherwise, <c>false</c>.</returns>
            public bool SourceIs(Sources sourceType)
            {
                // Exact membership in the list. A Var built with no sources answers true only for
                // Session.
                return this.SourceTypes.Contains(sourceType);
            }

            /// <summary>
            /// Gets value in the form of a pecentage (100 = none; 75 = 25% reduced; 150 = 50% increased).
            /// </summary>
            /// <returns>The compression level.</returns>
            public int GetCompressionLevel()
            {
                var json = Serialization.ToJson(Value);
                var zippedJson = Compression.ZipToBase64String(json);
                // Multiplying before dividing keeps the ratio in whole percent. For example, 400
                // JSON chars zipped to 300 Base64 chars gives 100 * 300 / 400 = 75, while 300 /
                // 400 * 100 would be 0 in integer math. The result is truncated, and because the
                // zipped text is measured as Base64, its length includes the encoding.
                return 100 * zippedJson.Length / json.Length;
            }
        }

        /// <summary>
        /// Getter and setter of string values.
        /// </summary>
        public class String : Local.Var<string>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="String" /> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public String(string key, params Sources[] sourceTypes)
                : base(key, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="String" /> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public String(string key, int? targetTypes, params Sources[] sourceTypes)
                : base(null, key, null, null, null, targetTypes, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="String" /> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public String(string defaultValue, string key, params Sources[] sourceTypes)
                : base(defaultValue, key, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="String" /> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public String(string defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, null, null, null, targetTypes, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="String" /> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="cookieLifeTime">The cookie life time.</param>
            /// <param name="cacheLifeTime">The cache life time.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public String(string defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, cookieLifeTime, null, cacheLifeTime, targetTypes, sourceTypes) { }
        }

        /// <summary>
        /// A generic nullable value.
        /// </summary>
        /// <typeparam name="T">A value type.</typeparam>
        public class NullableVar<T> : Local.Var<T>
            where T : struct
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="NullableVar{T}" /> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public NullableVar(string key, params Sources[] sourceTypes)
                : base(default(T), key, null, null, null, null, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="NullableVar{T}" /> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public NullableVar(string key, int? targetTypes, params Sources[] sourceTypes)
                : base(default(T), key, null, null, null, targetTypes, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="NullableVar{T}" /> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public NullableVar(T defaultValue, string key, params Sources[] sourceTypes)
                : base(defaultValue, key, null, null, null, null, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="NullableVar{T}" /> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public NullableVar(T defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, null, null, null, targetTypes, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="NullableVar{T}" /> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="cookieLifeTime">The cookie life time.</param>
            /// <param name="cacheDependency">The cache dependency.</param>
            /// <param name="cacheLifeTime">The cache life time.</param>
            /// <param name="targetTypeFlags">The target type flags.</param>
            /// <param name="sourceTypes">The source types.</param>
            public NullableVar(T defaultValue, string key, TimeSpan? cookieLifeTime, CacheDependency cacheDependency, TimeSpan? cacheLifeTime, int? targetTypeFlags, params Sources[] sourceTypes)
                : base(defaultValue, key, cookieLifeTime, cacheDependency, cacheLifeTime, targetTypeFlags, sourceTypes) { }

            /// <summary>
            /// Gets or sets the T.
            /// </summary>
            /// <value>The T.</value>
            public T? NullableValue
            {
                get
                {
                    Sources source;
                    T value = Get(this._key, out source, this.CompressedTypes, this.SourceTypes);
                    // A miss returns null here, unlike Value, which falls back to DefaultValue.
                    if (source != Sources.None)
                        return value;
                    else
                        return default(T?);
                }
                set
                {
                    // Null is not written as a value; it clears every target through ClearTargets.
                    // A value goes through the six-argument Set, so priority and the removal
                    // callback are not applied.
                    if (value.HasValue)
                        Set(this._key, value.Value, this._targetTypes, this.CompressedTypes, this.CookieLifeTime, this.CacheLifeTime);
                    else
                        ClearTargets();
                }
            }
        }

        /// <summary>
        /// Getter and setter of boolean values.
        /// </summary>
        public class Boolean : NullableVar<bool>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Boolean" /> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Boolean(string key, params Sources[] sourceTypes)
                : base(false, key, null, null, null, null, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Boolean"/> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Boolean(string key, int? targetTypes, params Sources[] sourceTypes)
                : base(false, key, targetTypes, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Boolean" /> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Boolean(bool defaultValue, string key, params Sources[] sourceTypes)
                : base(defaultValue, key, null, null, null, null, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Boolean"/> class.
            /// </summary>
            /// <param name="defaultValue">if set to <c>true</c> [default value].</param>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Boolean(bool defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, null, null, null, targetTypes, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Boolean"/> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="cookieLifeTime">The cookie life time.</param>
            /// <param name="cacheLifeTime">The cache life time.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Boolean(bool defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, cookieLifeTime, null, cacheLifeTime, targetTypes, sourceTypes) { }
        }

        /// <summary>
        /// Getter and setter of integer values.
        /// </summary>
        public class Integer : Var<int>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Integer" /> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Integer(string key, params Sources[] sourceTypes)
                : base(key, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Integer"/> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Integer(string key, int? targetTypes, params Sources[] sourceTypes)
                : base(key, targetTypes, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Integer" /> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Integer(int defaultValue, string key, params Sources[] sourceTypes)
                : base(defaultValue, key, null, null, null, null, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Integer"/> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Integer(int defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, null, null, null, targetTypes, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Integer"/> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="cookieLifeTime">The cookie life time.</param>
            /// <param name="cacheLifeTime">The cache life time.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Integer(int defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, cookieLifeTime, null, cacheLifeTime, targetTypes, sourceTypes) { }
        }

        /// <summary>
        /// Getter and setter of double values.
        /// </summary>
        public class Double : Var<double>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Double" /> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Double(string key, params Sources[] sourceTypes)
                : base(key, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Double"/> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Double(string key, int? targetTypes, params Sources[] sourceTypes)
                : base(key, targetTypes, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Double" /> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Double(double defaultValue, string key, params Sources[] sourceTypes)
                : base(defaultValue, key, null, null, null, null, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Double"/> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Double(double defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, null, null, null, targetTypes, sourceTypes) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Double"/> class.
            /// </summary>
            /// <param name="defaultValue">The default value.</param>
            /// <param name="key">The key.</param>
            /// <param name="cookieLifeTime">The cookie life time.</param>
            /// <param name="cacheLifeTime">The cache life time.</param>
            /// <param name="targetTypes">The target types.</param>
            /// <param name="sourceTypes">The source types.</param>
            public Double(double defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, cookieLifeTime, null, cacheLifeTime, targetTypes, sourceTypes) { }
        }
    }
}
