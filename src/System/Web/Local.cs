using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Script.Serialization;
using System.Web.UI;

namespace System.Web
{
    /// <summary>
    /// A collection of static methods for storing and retrieving page-level variables using Sesssion, Cookie, QueryString, and Cache
    /// </summary>
    public partial class Local
        : LocalBase
    {
        #region Constructors
        public Local() { }
        #endregion

        #region Variable objects

        #region Var<T>
        public class Var<T>
        {
            #region Fields
            protected string _key;
            public Sources[] _sourceTypes;
            public int? _targetTypes;
            public T DefaultValue { get; set; }
            public bool CompressQueryString { get; set; }
            public bool EncryptQueryString { get; set; }
            public bool CompressCookie { get; set; }
            public bool EncryptCookie { get; set; }
            public TimeSpan CookieLifeTime { get; set; }
            public string CookiePath { get; set; }
            public string CookieDomain { get; set; }
            public bool CookieIsHttpOnly { get; set; }
            public bool CookieIsSecure { get; set; }
            public TimeSpan CacheLifeTime { get; set; }
            public CacheItemRemovedCallback CacheItemRemovedCallback { get; set; }
            public CacheItemPriority CacheItemPriority { get; set; }
            public CacheDependency CacheDependencies { get; set; }
            public string ServerCookiePath { get; set; }
            public TimeSpan? ServerCookieLifeTime { get; set; }
            private T _buffer;
            private bool _useBufferValue { get; set; }
            #endregion
            #region Constructors

            /// <summary>
            /// Constructor for the Var class used by all derived classes
            /// </summary>
            /// <param name="key">Storage key for this variable in the specified Source Types (not including SharedCache)</param>
            /// <param name="sourceTypes">The order of Sources to retreive from. The first available from left to right is returned. If Nothing, Session is used </param>
            public Var(string key, params Sources[] sourceTypes)
                : this(default(T), key, default(TimeSpan?), null, default(TimeSpan?), default(int?), sourceTypes)
            { }
            /// <summary>
            /// Constructor for the Var class used by all derived classes
            /// </summary>
            /// <param name="key">Storage key for this variable in the specified Source Types (not including SharedCache)</param>
            /// <param name="targetTypes">
            /// The Targets to save this variable to... Set value with an ORed sum of values exported by the Targets struct. example: Targets.Session + Targets.Cache
            /// If Nothing, the Sources are used as Targets
            /// </param>
            /// <param name="sourceTypes">The order of Sources to retreive from. The first available from left to right is returned. If Nothing, Session is used </param>
            public Var(string key, int? targetTypes, params Sources[] sourceTypes)
                : this(default(T), key, default(TimeSpan?), null, default(TimeSpan?), targetTypes, sourceTypes)
            { }
            /// <summary>
            /// Constructor for the Var class used by all derived classes
            /// </summary>
            /// <param name="defaultValue">Default value for T. If the item isn't defined in any of the specified Sources, T will instead resolve to defaultValue </param>
            /// <param name="key">Storage key for this variable in the specified Source Types (not including SharedCache)</param>
            /// <param name="sourceTypes">The order of Sources to retreive from. The first available from left to right is returned. If Nothing, Session is used </param>
            public Var(T defaultValue, string key, params Sources[] sourceTypes)
                : this(defaultValue, key, default(TimeSpan?), null, default(TimeSpan?), default(int?), sourceTypes)
            { }
            /// <summary>
            /// Constructor for the Var class used by all derived classes
            /// </summary>
            /// <param name="defaultValue">Default value for T. If the item isn't defined in any of the specified Sources, T will instead resolve to defaultValue </param>
            /// <param name="key">Storage key for this variable in the specified Source Types (not including SharedCache)</param>
            /// <param name="targetTypes">
            /// The Targets to save this variable to... Set value with an ORed sum of values exported by the Targets struct. example: Targets.Session + Targets.Cache
            /// If Nothing, the Sources are used as Targets
            /// </param>
            /// <param name="sourceTypes">The order of Sources to retreive from. The first available from left to right is returned. If Nothing, Session is used </param>
            public Var(T defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : this(defaultValue, key, default(TimeSpan?), null, default(TimeSpan?), targetTypes, sourceTypes)
            { }
            /// <summary>
            /// Constructor for the Var class used by all derived classes
            /// </summary>
            /// <param name="defaultValue">Default value for T. If the item isn't defined in any of the specified Sources, T will instead resolve to defaultValue </param>
            /// <param name="key">Storage key for this variable in the specified Source Types (not including SharedCache)</param>
            /// <param name="cookieLifeTime">The amount of time to store this variable in the user's cookies</param>
            /// <param name="cacheDependency">The CacheDependency for this variable</param>
            /// <param name="cacheLifeTime">The amount of time to store this variable in Cache</param>
            /// <param name="targetTypeFlags">
            /// The Targets to save this variable to... Set value with an ORed sum of values exported by the Targets struct. example: Targets.Session + Targets.Cache
            /// If Nothing, the Sources are used as Targets
            /// </param>
            /// <param name="sourceTypes">The order of Sources to retreive from. The first available from left to right is returned. If Nothing, Session is used </param>
            public Var(T defaultValue, string key, TimeSpan? cookieLifeTime, CacheDependency cacheDependency, TimeSpan? cacheLifeTime, int? targetTypeFlags, params Sources[] sourceTypes)
            {
                this._key = key;

                // An empty sources list falls back to Session alone, so GetValueAsObject always
                // has at least one store to try.
                SourceTypes = sourceTypes.Length > 0 ? sourceTypes : new Sources[] { Sources.Session };
                TargetTypes = targetTypeFlags;
                DefaultValue = defaultValue;
                CookieLifeTime = cookieLifeTime.HasValue ? cookieLifeTime.Value : DefaultCookieLifeTime;
                CacheLifeTime = cacheLifeTime.HasValue ? cacheLifeTime.Value : DefaultCacheLifeTime;
                CacheItemPriority = CacheItemPriority.Normal;
                CacheDependencies = cacheDependency;
                // This tests the ServerCookieLifeTime property, not a constructor parameter. The
                // property is still unset at this point, so it always takes
                // DefaultServerCookieLifeTime.
                ServerCookieLifeTime = ServerCookieLifeTime.HasValue ? ServerCookieLifeTime.Value : DefaultServerCookieLifeTime;
            }
            #endregion
            public int? TargetTypes
            {
                get { return _targetTypes; }
                // Setting null here derives the targets from the current SourceTypes again, rather
                // than leaving them empty.
                set { SetTargetTypes(value, this.SourceTypes); }
            }
            public Sources[] SourceTypes
            {
                get { return _sourceTypes; }
                // Changing the sources refreshes the targets. Explicit flags are kept as they are,
                // while derived ones are rebuilt from the new list.
                set {
                    _sourceTypes = value;
                    SetTargetTypes(this._targetTypes, value);
                }
            }
            /// <summary>
            /// When flags are given they are stored as is. When they are null, the targets are
            /// rebuilt from the sources by adding each non-None source's value. Sources and Targets
            /// share bit values, so Session and Cache give 1 + 8 = 9. A source listed twice is
            /// added twice, so Session, Session gives 2, which is the Cookie bit.
            /// </summary>
            private void SetTargetTypes(int? targetTypeFlags, Sources[] sourcesToUseWhenTargetFlagsIsNull)
            {
                if (targetTypeFlags != null)
                    this._targetTypes = targetTypeFlags;
                else
                {
                    // If every source is None, the targets stay null. SetValue then treats null as
                    // 0 and writes nowhere.
                    this._targetTypes = null;
                    foreach (Sources source in sourcesToUseWhenTargetFlagsIsNull)
                        if (source != Sources.None)
                            this._targetTypes = (this._targetTypes ?? 0) + (byte)source;
                }
            }
            #region Properties
            public string Key
            {
                get
                {
                    return this._key;
                }
            }
            public Type ValueType
            {
                get
                {
                    return typeof(T);
                }
            }
            /// <summary>
            /// Reads every source in order until one holds a non-null value, so each access does a
            /// full lookup. It returns None when nothing is found.
            /// </summary>
            public Sources FirstAvalailableSource
            {
                get
                {
                    Sources source = Sources.None;
                    this.GetValueAsObject(this._key, out source);
                    return source;
                }
            }
            public bool KeyExists
            {
                get
                {
                    return FirstAvalailableSource != Sources.None;
                }
            }
            /// <summary>
            /// This checks the stores only. It ignores DefaultValue and any buffered value.
            /// </summary>
            public bool IsNull
            {
                get
                {
                    Sources source;
                    return GetValueAsObject(this._key, out source) == null;
                }
            }
            #endregion
            #region Methods
            
            #region GetValues
            /// <summary>
            /// Get the the first avalable value of key from the SourceTypes set on this Var
            /// </summary>
            /// <param name="key">Key of the item to retrieve</param>
            /// <returns>Value of the item</returns>
            protected T GetValue(
                    string key
                )
            {
                Sources source;
                return GetValue(key, out source);
            }
            /// <summary>
            /// Get the the first avalable value of key from the SourceTypes set on this Var
            /// </summary>
            /// <param name="key">Key of the item to retrieve</param>
            /// <param name="source">Out parammeter that specifies the Source that the Var was retreived from</param>
            /// <returns>Value of the item</returns>
            protected T GetValue(
                    string key
                 , out Sources source
                )
            {
                object val = this.GetValueAsObject(key, out source);

                if (val != null)
                {
                    // Cookie, QueryString and ServerCookie hold JSON text, so their values are
                    // deserialized. Session and cache values are cast directly, and the cast
                    // throws if the stored type differs from T.
                    if (source == Sources.Cookie | source == Sources.QueryString | source == Sources.ServerCookie)
                        return Serialization.FromJson<T>(val.ToString());
                    return (T)val;
                }
                else
                {
                    // A missing key is reported as None with default(T). Callers such as Value
                    // decide whether to use DefaultValue instead.
                    source = Sources.None;
                    return default(T);
                }
            }
            /// <summary>
            /// Generice get value from store "Source" as specified in SourceType enumeration
            /// </summary>
            /// <param name="key">The storage key</param>
            /// <param name="source">Out parammeter that specifies the Source that the Var was retreived from</param>
            /// <returns>Value of storage (without cast) or Nothing if the variable is not found</returns>
            protected object GetValueAsObject(
                                            string key
                                            , out Sources source
                                            )
            {
                object oValue = null;
                // Order matters: the first source with a non-null value wins, even when a later
                // one holds a newer value. A None entry matches no case and is skipped.
                foreach (Sources _Source in this._sourceTypes)
                {

                    switch (_Source)
                    {
                        case Sources.Session:
                            oValue = GetSession<object>(key);
                            break;
                        case Sources.Cookie:
                            oValue = GetCookie(key, this.CompressCookie, this.EncryptCookie);
                            break;
                        case Sources.QueryString:
                            oValue = GetQueryString(key, this.CompressQueryString, this.EncryptQueryString);
                            break;
                        case Sources.Cache:
                            oValue = GetCache<object>(key);
                            break;
                        case Sources.SharedCache:
                            oValue = GetSharedCache<object>(key);
                            break;
                        case Sources.ServerCookie:
                            oValue = GetServerCookie(this.ServerCookiePath, key);
                            break;
                    }
                    // A store holding null counts as absent, so a value explicitly set to null
                    // falls through to the next source.
                    if (oValue != null)
                    {
                        source = _Source;
                        return oValue;
                    }
                }
                source = Sources.None;
                return null;
            }
            #endregion
            #region SetValues
            /// <summary>
            /// Stores the value under key in every Target set in TargetTypes
            /// </summary>
            /// <param name="key">The storage key</param>
            /// <param name="value">The storage value - when passing a value type, be sure that the T value type of To and From are identical (no conversion is performed) </param>
            /// <remarks></remarks>
            public void SetValue(
                                string key
                            , T value
                            )
            {
                // Null targets mean nothing is written. Each set bit writes independently, in the
                // fixed order Session, Cookie, QueryString, Cache, SharedCache, ServerCookie,
                // Anchor.
                int targetTypes = this.TargetTypes ?? 0;

                if ((targetTypes & Targets.Session) != 0)
                    SetSession(key, value);
                if ((targetTypes & Targets.Cookie) != 0)
                    SetCookie(key, value, this.CookieLifeTime, this.CompressCookie, this.EncryptCookie, this.CookiePath, this.CookieDomain, this.CookieIsHttpOnly, this.CookieIsSecure);
                if ((targetTypes & Targets.QueryString) != 0)
                    Cydedex.Storage.QueryString.Set(false, key, Serialization.ToJson(value), this.CompressQueryString, this.EncryptQueryString);
                if ((targetTypes & Targets.Cache) != 0)
                    SetCache(key, value, this.CacheLifeTime, this.CacheDependencies, this.CacheItemPriority, this.CacheItemRemovedCallback);
                if ((targetTypes & Targets.SharedCache) != 0)
                    SetSharedCache(key, value, this.CacheLifeTime, this.CacheDependencies, this.CacheItemPriority, this.CacheItemRemovedCallback);
                if ((targetTypes & Targets.ServerCookie) != 0)
                    SetServerCookie(this.ServerCookiePath, key, value, this.ServerCookieLifeTime);
                // Anchor has no matching Source, so a value written only there is never read back
                // through this Var.
                if ((targetTypes & Targets.Anchor) != 0)
                    SetAnchor(LocalBase.ToQueryText(true, new object[] { key, value }).ToString());
            }
            #endregion

            public virtual T Value
            {
                get
                {
                    // In buffer mode, reads return only the buffered value and never touch the
                    // stores. Right after EnableBufferMode this is default(T), not the stored
                    // value.
                    if (this._useBufferValue)
                        return this._buffer;
                    Sources source;
                    T t = this.GetValue(this._key, out source);
                    // DefaultValue is used only when no source had the key. A key stored with
                    // default(T) still returns that stored value.
                    if (source != Sources.None)
                        return t;
                    else
                        return this.DefaultValue;
                }
                set
                {
                    // While buffering, writes stay in memory until SaveBuffer. If
                    // DisableBufferMode is called first, the buffered value is never written.
                    if (this._useBufferValue)
                        this._buffer = value;
                    else
                        this.SetValue(this._key, value);
                }
            }
            /// <summary>
            /// Don't update anything until SaveBuffer is called... Simulating a Commit system
            /// </summary>
            /// <remarks></remarks>
            public void EnableBufferMode()
            {
                this._useBufferValue = true;
            }
            /// <summary>
            /// Update all Source Stores immediately when setting Var.Value
            /// </summary>
            /// <remarks></remarks>
            public void DisableBufferMode()
            {
                this._useBufferValue = false;
            }
            /// <summary>
            /// If in buffer mode, call to to commit the value stored in Var.Value to all Source Types
            /// </summary>
            /// <remarks></remarks>
            public void SaveBuffer()
            {
                // This commits without clearing, so later buffered reads still see the committed
                // value.
                SaveBuffer(false);
            }
            /// <summary>
            /// If in buffer mode, call to to commit the value stored in Var.Value to all Source Types
            /// </summary>
            /// <param name="clearBuffer">Optional. Setting to True will reset the buffered value to the default of T</param>
            /// <remarks></remarks>
            public void SaveBuffer(bool clearBuffer)
            {
                // This writes whether or not buffer mode is on. Outside buffer mode the buffer
                // holds default(T) unless it was set earlier while buffering.
                this.SetValue(this._key, this._buffer);
                if (clearBuffer)
                    this._buffer = default(T);
            }
            #region Methods for indexing
            /// <summary>
            /// Enum names are concatenated with no separator, so A,BC and AB,C produce the same
            /// child key "ABC".
            /// </summary>
            private string JoinEnums(Enum[] enums)
            {
                string value = string.Empty;
                foreach (Enum childKey in enums)
                    value += childKey.ToString();
                return value;
            }
            public T this[params Enum[] childKeys]
            {
                get
                {
                    return this[JoinEnums(childKeys)];
                }
                set
                {
                    this[JoinEnums(childKeys)] = value;
                }
            }
            /// <summary>
            /// The child key uses double.ToString with the current culture, so 1.5 can become "1,5"
            /// and address a different key than on another culture.
            /// </summary>
            public T this[double childKey]
            {
                get
                {
                    return this[childKey.ToString()];
                }
                set
                {
                    this[childKey.ToString()] = value;
                }
            }
            /// <summary>
            /// Child keys are stored under key + KeyDelimiter + childKey. The getter returns
            /// default(T) when the child is missing, not DefaultValue, and it ignores buffer mode.
            /// </summary>
            public T this[string childKey]
            {
                get
                {
                    return GetValue(this._key + Local.KeyDelimiter + childKey);
                }
                set
                {
                    SetValue(this._key + Local.KeyDelimiter + childKey, value);
                }
            }
            #endregion
            /// <summary>
            /// This serializes Value, so it reflects the buffer or DefaultValue when either
            /// applies.
            /// </summary>
            public override string ToString()
            {
                return Serialization.ToJson(this.Value);
            }

            public string ToString(
                    Encoder encoder,
                    bool serializePrimitives
                )
            {
                return Serialization.ToJson(this.Value, encoder, serializePrimitives);
            }

            /// <summary>
            /// This assigns through Value, so in buffer mode the parsed value stays buffered until
            /// SaveBuffer.
            /// </summary>
            public void GetFromString(

                string serializedText,
                bool deserializePrimitives

                )
            {
                Value = Serialization.FromJson<T>(serializedText, Encoder.None, deserializePrimitives);
            }

            /// <summary>
            /// Reads the first available source and writes it to every target. When nothing is
            /// found, default(T) is written rather than DefaultValue, unless buffering, where it
            /// only updates the buffer.
            /// </summary>
            public void CopySourceToAllTargets()
            {
                this.Value = this.GetValue(this._key);
            }
            /// <summary>
            /// This permanently replaces TargetTypes on this Var before copying.
            /// </summary>
            public void CopySourceTo(int targetTypes)
            {
                this.TargetTypes = targetTypes;
                CopySourceToAllTargets();
            }
            /// <summary>
            /// Order matters. The old value is read first, then DefaultValue is written over the
            /// current targets, then the targets switch and the value is written. Values are not
            /// removed from the old stores, only overwritten with DefaultValue.
            /// </summary>
            public void MoveAllSourcesTo(int targetTypes)
            {
                T val = this.Value;
                this.Value = this.DefaultValue;
                this.TargetTypes = targetTypes;
                this.Value = val;
            }
            public void ClearSources()
            {
                // Each source gets a one-source Var<object>. With null flags its target is derived
                // from that source, so null is written to exactly that store.
                foreach (Sources source in SourceTypes)
                    new Var<object>(_key, source).Value = null;
            }
            public void ClearTargets()
            {
                // Null is written to every current target. If TargetTypes is null, the derived
                // target is also null and nothing is cleared.
                new Var<object>(this._key, this.TargetTypes, Sources.None).Value = null;
            }
            /// <summary>
            /// Null targets count as matching every target type.
            /// </summary>
            public bool TargetIs(int targetType)
            {
                return (this.TargetTypes & targetType) != 0 || this.TargetTypes == null;
            }

            public bool SourceIs(Sources sourceType)
            {
                return this.SourceTypes.Contains(sourceType);
            }

            /// <summary>
            /// Returns compressed size as a percent of the JSON size: 200 characters compressing to
            /// 80 give 40. An empty JSON string divides by zero.
            /// </summary>
            public int GetCompressionLevel()
            {
                var val = Serialization.ToJson(this.Value);
                var cmp = Cydedex.Compressor.CompressToBase64(val);
                return 100 * cmp.Length / val.Length;
            }
            #endregion
        }
        #endregion

        #region UIPersistence
        /// <summary>
        /// Persist values on postback
        /// </summary>
        public partial class UIPersistence<T> : Local.Var<T>
        {
            // Instance members
            public string DefaultParentKey;
            string _parentKey;
            string _propertyName;
            Control[] _controls;

            /// <summary>
            /// These overloads default to Session and to the control's Text property.
            /// </summary>
            public UIPersistence(params Control[] controls) : this((string)null, Sources.Session, "Text", controls) { }
            public UIPersistence(Sources sourceType, params Control[] controls) : this((string)null, sourceType, "Text", controls) { }
            public UIPersistence(string propertyName, params Control[] controls) : this((string)null, Sources.Session, propertyName, controls) { }
            public UIPersistence(Sources sourceType, string propertyName, params Control[] controls) : this((string)null, sourceType, propertyName, controls) { }

            /// <summary>
            /// The controls' property values are stored under parentKey in the given source.
            /// </summary>
            public UIPersistence(string parentKey, Sources sourceType, string propertyName, params Control[] controls)
                : base(parentKey, sourceType)
            {
                _parentKey = parentKey;
                _propertyName = propertyName;
                _controls = controls;
            }

            public static void PersistValues(string parentKey, bool isPostBack, Sources sourceType, string propertyName, params Control[] controls)
            {
                new UIPersistence<T>(parentKey, sourceType, propertyName, controls).PersistValues(isPostBack);
            }
            public static void PersistValues(bool isPostBack, Sources sourceType, string propertyName, params Control[] controls)
            {
                new UIPersistence<T>((string)null, sourceType, propertyName, controls).PersistValues(isPostBack);
            }

            /// <summary>
            /// On postback each control's property is saved under parentKey + delimiter + control
            /// ID. On first load the saved value is copied back onto the control. Controls that
            /// share an ID share one stored value.
            /// </summary>
            public void PersistValues(bool isPostBack)
            { 
                foreach (Control c in this._controls)
                {  
                    if (isPostBack)
                    {
                        T val = Cydedex.Helpers.Reflector.GetPropertyValue<T>(c, this._propertyName);
                        this.SetValue(this._parentKey + KeyDelimiter + c.ID, val);
                    }
                    else
                    {
                        T val = base.GetValue(this._parentKey + KeyDelimiter + c.ID);
                        // A null stored value leaves the control unchanged. For a value type T, a
                        // missing key gives default(T), which is not null, so it is applied.
                        if (val != null)
                            Cydedex.Helpers.Reflector.SetPropertyValue<T>(c, this._propertyName, val, true);
                    }

                }

            }


        }
        #endregion

        #region NullableVar
        public class NullableVar<T>
            : Var<T> where T
                : struct
        {
            #region Constructors
            public NullableVar(string key, params Sources[] sourceTypes)
                : base(default(T), key, default(TimeSpan?), null, default(TimeSpan?), default(int?), sourceTypes)
            { }
            public NullableVar(string key, int? targetTypes, params Sources[] sourceTypes)
                : base(default(T), key, default(TimeSpan?), null, default(TimeSpan?), targetTypes, sourceTypes)
            { }
            public NullableVar(T defaultValue, string key, params Sources[] sourceTypes)
                : base(defaultValue, key, default(TimeSpan?), null, default(TimeSpan?), default(int?), sourceTypes)
            { }
            public NullableVar(T defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, default(TimeSpan?), null, default(TimeSpan?), targetTypes, sourceTypes)
            { }
            public NullableVar(T defaultValue, string key, TimeSpan? cookieLifeTime, CacheDependency cacheDependency, TimeSpan? cacheLifeTime, int? targetTypeFlags, params Sources[] sourceTypes)
                : base(defaultValue, key, cookieLifeTime, cacheDependency, cacheLifeTime, targetTypeFlags, sourceTypes)
            { }
            #endregion

            #region Methods
            /// <summary>
            /// Unlike Value, a missing key yields null instead of DefaultValue.
            /// </summary>
            public Nullable<T> NullableValue
            {
                get
                {
                    Sources source;
                    T val = this.GetValue(this._key, out source);
                    if (source != Sources.None)
                        return val;
                    return default(Nullable<T>);
                }
                set
                {
                    // Setting null clears every target rather than storing a null, so later reads
                    // find no key.
                    if (value.HasValue)
                        this.SetValue(this._key, value.Value);
                    else
                        this.ClearTargets();
                }
            }

            #endregion
        }
        #endregion

        #region String
        public class String
            : Var<string>
        {
            #region Constructors
            public String(string key, params Sources[] sourceTypes)
                : base(key, sourceTypes)
            { }
            public String(string key, int? targetTypes, params Sources[] sourceTypes)
                : base(default(string), key, default(TimeSpan?), null, default(TimeSpan?), targetTypes, sourceTypes)
            { }
            public String(string defaultValue, string key, params Sources[] sourceTypes)
                : base(defaultValue, key, sourceTypes)
            { }
            public String(string defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, default(TimeSpan?), null, default(TimeSpan?), targetTypes, sourceTypes)
            { }
            public String(string defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, cookieLifeTime, null, cacheLifeTime, targetTypes, sourceTypes)
            { }
            #endregion
        }
        #endregion

        #region Boolean
        public class Boolean
            : NullableVar<bool>
        {
            #region Constructors
            /// <summary>
            /// Boolean variables default to false when no default is given.
            /// </summary>
            public Boolean(string key, params Sources[] sourceTypes)
                : base(false, key, default(TimeSpan?), null, default(TimeSpan?), default(int?), sourceTypes)
            { }
            public Boolean(string key, int? targetTypes, params Sources[] sourceTypes)
                : base(false, key, targetTypes, sourceTypes) 
            { }
            public Boolean(bool defaultValue, string key, params Sources[] sourceTypes)
                : base(defaultValue, key, default(TimeSpan?), null, default(TimeSpan?), default(int?), sourceTypes)
            { }
            public Boolean(bool defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, default(TimeSpan?), null, default(TimeSpan?), targetTypes, sourceTypes)
            { }
            public Boolean(bool defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, cookieLifeTime, null, cacheLifeTime, targetTypes, sourceTypes)
            { }
            #endregion
        }
        #endregion

        #region Integer
        public class Integer
            : Var<int>
        {
            #region Constructors
            public Integer(string key, params Sources[] sourceTypes)
                : base(key, sourceTypes)
            { }
            public Integer(string key, int? targetTypes, params Sources[] sourceTypes)
                : base(key, targetTypes, sourceTypes)
            { }
            public Integer(int defaultValue, string key, params Sources[] sourceTypes)
                : base(defaultValue, key, default(TimeSpan?), null, default(TimeSpan?), default(int?), sourceTypes)
            { }
            public Integer(int defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, default(TimeSpan?), null, default(TimeSpan?), targetTypes, sourceTypes)
            { }
            public Integer(int defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, cookieLifeTime, null, cacheLifeTime, targetTypes, sourceTypes)
            { }
            #endregion
        }
        #endregion

        #region Double
        public class Double
            : Var<double>
        {
            #region Constructors
            public Double(string key, params Sources[] sourceTypes)
                : base(key, sourceTypes)
            { }
            public Double(string key, int? targetTypes, params Sources[] sourceTypes)
                : base(key, targetTypes, sourceTypes)
            { }
            public Double(double defaultValue, string key, params Sources[] sourceTypes)
                : base(defaultValue, key, default(TimeSpan?), null, default(TimeSpan?), default(int?), sourceTypes)
            { }
            public Double(double defaultValue, string key, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, default(TimeSpan?), null, default(TimeSpan?), targetTypes, sourceTypes)
            { }
            public Double(double defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime, int? targetTypes, params Sources[] sourceTypes)
                : base(defaultValue, key, cookieLifeTime, null, cacheLifeTime, targetTypes, sourceTypes)
            { }
            #endregion
        }
        #endregion

        #region CompositeVar
        public partial class CompositeVar<T>
            : Var<T>
        {

            #region Fields
            /// <summary>
            /// These lists hold the objects given to the constructors, which are passed on to a
            /// wider constructor overload.
            /// </summary>
            private List<object> _targetControls { get; set; }
            private List<object> _sourceControls { get; set; }
            #endregion

            #region Constructors

            public CompositeVar(string key, object targetObjects, params object[] sourceObjects)
                : this(default(T), key, new List<object>() { targetObjects }, sourceObjects)
            { }

            public CompositeVar(string key, List<object> targetObjects, params object[] sourceObjects)
                : this(default(T), key, targetObjects, sourceObjects)
            { }
            #endregion

        }
        #endregion

        #endregion
    }
}

#region Target and Source Enumerations
/// <summary>
/// Specify a Target for a variable in Var.TargetTypes
/// </summary>
public struct Targets
{
    /// <summary>
    /// These bit values must match Sources, because SetTargetTypes adds Sources values directly as
    /// target flags. Anchor is target-only.
    /// </summary>
    public static readonly byte None = 0;
    public static readonly byte Session = 1;
    public static readonly byte Cookie = 2;
    public static readonly byte QueryString = 4;
    public static readonly byte Cache = 8;
    public static readonly byte SharedCache = 16;
    public static readonly byte ServerCookie = 32;
    public static readonly byte Anchor = 64;
}
/// <summary>
/// Specify a Source for a variable in Var.SourceTypes
/// </summary>
public enum Sources
{
    /// <summary>
    /// None marks "not found" in lookups. It is also skipped when deriving targets from sources.
    /// </summary>
    None = 0,
    Session = 1,
    Cookie = 2,
    QueryString = 4,
    Cache = 8,
    SharedCache = 16,
    ServerCookie = 32
}
#endregion
