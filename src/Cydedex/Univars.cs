/*
 * Typed wrappers give one key-addressed value that is read from a list of web stores (session,
 * cookie, query string, cache, shared cache) and written back to a set of them. Var<T> holds the
 * key, the source list used for every read, and an int bit mask of targets used for every write.
 * Reads go through the inherited Get, which reports whether the key was found, so a miss can fall
 * back to DefaultValue. Writes go through the inherited Set with that mask and the cookie and
 * cache lifetimes. Subclasses fix the value type, add a nullable view for structs, pin a single
 * store, or, in CompositeVar, mix stores with objects whose Text property holds the value as JSON.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Reflection;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Cydedex;

namespace Cydedex
{
  /// <summary>
  /// Values are powers of two so several can be added into one int mask of write targets; None is 0
  /// and adds nothing.
  /// </summary>
  public enum Sources { None=0,Session=1,Cookie=2,Query=4,Cache=8,SharedCache=16 }
  /// <summary>
  /// Handed unchanged to Serialization by ToString(Encoder, bool) and SetFromSerializedString.
  /// </summary>
  public enum Encoder {None=0,Html=1,Url=2,GZipUtf8=3};

  //----------------------
  //  Local
  //----------------------
  public class Local : LocalBase
  {
    //----------------------
    //  Local.Var<T>
    //----------------------
    public class Var<T>
    {
      protected string _key;
      /// <summary>
      /// Stores passed to every read; the constructor never leaves this null or empty.
      /// </summary>
      protected Sources [] _sourceTypes;
      /// <summary>
      /// Bit mask of Sources values that Value's setter and the string indexer write to.
      /// </summary>
      protected int _targetTypes=0;
      public TimeSpan CookieLifeTime;
      public TimeSpan CacheLifeTime;
      /// <summary>
      /// Passed unchanged to every Get and Set call; stays 0 unless a caller sets it.
      /// </summary>
      public int CompressedTypes = 0;

      /// <summary>
      /// Each shorter overload forwards with null lifetimes, so the lifetimes come from
      /// DefaultCookieLifeTime and DefaultCacheLifeTime.
      /// </summary>
      public Var(string key, params Sources [] sourceTypes) : this (default (T), key, null, null, null, sourceTypes) { ; }
      public Var(string key, int? targetTypes, params Sources [] sourceTypes) : this (default (T), key, null, null, targetTypes, sourceTypes) { ; }
      public Var(T defaultValue, string key, params Sources [] sourceTypes)
        : this (defaultValue, key, null, null, null, sourceTypes) { ; }
      public Var(T defaultValue, string key, int? targetTypes, params Sources [] sourceTypes)
        : this (defaultValue, key, null, null, targetTypes, sourceTypes) { ; }
      public Var(T defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime,
                 int? targetTypes, params Sources [] sourceTypes)
      {
        _key = key;
        DefaultValue = defaultValue;
        // A null or empty source list falls back to Session alone.
        _sourceTypes = sourceTypes != null && sourceTypes.Length >= 1 ? sourceTypes : new Sources [] { Sources.Session };
        CookieLifeTime = (cookieLifeTime == null) ? DefaultCookieLifeTime : cookieLifeTime.Value;
        CacheLifeTime = (cacheLifeTime == null) ? DefaultCacheLifeTime : cacheLifeTime.Value;
        // An explicit mask wins; otherwise the sources are summed, e.g. Cookie and Query give 2 +
        // 4 = 6, so the value is written to the same stores it is read from.
        if (targetTypes != null)
          _targetTypes = targetTypes.Value;
        else
          foreach (Sources sourceType in _sourceTypes)
            _targetTypes += (byte) sourceType;
      }

      /// <summary>
      /// Reads as object so presence is tested without converting to T; the value itself is
      /// dropped.
      /// </summary>
      public bool Exists { get { bool ok; Get <object> (_key, out ok, CompressedTypes, _sourceTypes); return ok; } }
      public bool IsNull { get { return ! Exists; } }

      public T DefaultValue = default (T);
      /// <summary>
      /// A miss yields DefaultValue rather than default(T); use Exists to tell a miss from a stored
      /// value.
      /// </summary>
      public virtual T Value
      {
        get { bool ok; T v = Get<T> (_key, out ok, CompressedTypes, _sourceTypes);
              return ok ? v : DefaultValue; }
        // Writes to every store in _targetTypes with this instance's lifetimes.
        set { Set<T> (_key, value, _targetTypes, CookieLifeTime, CacheLifeTime, CompressedTypes); }
      }
      /// <summary>
      /// The number is turned into its string form, so this[2] and this["2"] reach the same child
      /// entry.
      /// </summary>
      public T this [double childKey]
      {
        get { return this [childKey.ToString ()]; }
        set { this [childKey.ToString ()] = value; }
      }
      /// <summary>
      /// Children live under key + KeyDelimiter + childKey and share the parent's sources, targets
      /// and lifetimes; the getter returns Get's result directly, with no DefaultValue fallback.
      /// </summary>
      public T this [string childKey]
      {
        get { return Get<T> (_key + KeyDelimiter + childKey, CompressedTypes, _sourceTypes); }
        set { Set<T> (_key + KeyDelimiter + childKey, value, _targetTypes, CookieLifeTime, CacheLifeTime, CompressedTypes); }
      }

      /// <summary>
      /// Serializes the current Value, so a miss serializes DefaultValue.
      /// </summary>
      public override string ToString () { return Serialization.ToJson<T> (Value); }
      public string ToString (Encoder encoder, bool serializePrimitives) { return Serialization.ToJson<T> (Value, encoder, serializePrimitives); }
      public void SetFromSerializedString (string serializedText, Encoder encoder, bool deserializePrimitives)
      {
        // The parsed value goes through the Value setter and so reaches every target store.
        Value = Serialization.FromJson<T> (serializedText, encoder, deserializePrimitives);
      }
      /// <summary>
      /// Reads from the sources and rewrites through the setter, e.g. with source Query and mask 3
      /// a query-string value is copied into session and cookie.
      /// </summary>
      public void  CopySourceToAllTargets () { Value = Get<T> (_key, CompressedTypes, _sourceTypes); }

      /// <summary>
      /// Cookie and query copies hold the JSON text from ToString(), while the session copy keeps
      /// the typed Value.
      /// </summary>
      public void CopyToCookie () { SetCookie (_key, ToString ()); }
      public void CopyToSession () { SetSession<T> (_key, Value); }
      public void CopyToQuery () { SetQuery (_key, ToString ()); }

      /// <summary>
      /// Clears by writing DefaultValue to the target stores, not by removing the entries.
      /// </summary>
      public void Clear() { Value = DefaultValue; }
      /// <summary>
      /// The copy is taken first, because Clear replaces Value and a later copy would only see
      /// DefaultValue.
      /// </summary>
      public void MoveToCookie () { CopyToCookie (); Clear (); }
      public void MoveToSession () { CopyToSession (); Clear (); }
      public void MoveToQuery () { CopyToQuery (); Clear (); }

      /// <summary>
      /// Takes an int so a combined mask can be tested; true when any bit overlaps, e.g. mask 6 and
      /// argument 3 share bit 2.
      /// </summary>
      public bool TargetIs (int targetType) { return (_targetTypes & targetType) != 0; }
      /// <summary>
      /// Tests membership in the source list, not a bit mask.
      /// </summary>
      public bool SourceIs (Sources sourceType) { return Enumerable.Contains<Sources> (_sourceTypes, sourceType); }
    } //End of Var<T>

    public class NullableVar<T> : Var<T> where T : struct
    {
      public NullableVar (string key, params Sources [] sourceTypes) : base (
        default (T), key, null, null, null, sourceTypes) { ; }
      public NullableVar (string key, int? targetTypes, params Sources [] sourceTypes)
        : base (default (T), key, null, null, targetTypes, sourceTypes) { ; }
      public NullableVar (T defaultValue, string key, params Sources [] sourceTypes) :
        base (defaultValue, key, null, null, null, sourceTypes) { ; }
      public NullableVar (T defaultValue, string key, int? targetTypes, params Sources [] sourceTypes)
        : base (defaultValue, key, null, null, targetTypes, sourceTypes) { ; }
      public NullableVar (T defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime,
                          int? targetTypes, params Sources [] sourceTypes)
        : base (defaultValue, key, cookieLifeTime, cacheLifeTime, targetTypes, sourceTypes)
      { ; }
      /// <summary>
      /// Unlike Value, a miss gives null instead of DefaultValue.
      /// </summary>
      public T? NullableValue
      {
        get { bool ok; T v = Get<T> (_key, out ok, CompressedTypes, _sourceTypes); return ok ? new T? (v) : null as T?; }
        // A null value is written as a null object to every target store.
        set { if (value == null) Set<object> (_key, null, _targetTypes, CookieLifeTime, CacheLifeTime, CompressedTypes); else Set<T> (_key, value.Value, _targetTypes, CookieLifeTime, CacheLifeTime, CompressedTypes); }
      }
    }

    /// <summary>
    /// Sources can mix Sources values and objects that have a Text property, such as controls. They
    /// are tried in the order given. The base constructor gets no source list, so the inherited
    /// members that read the stores themselves, such as Exists, fall back to Session.
    /// </summary>
    public class CompositeVar<T> : Var<T>
    {
      /// <summary>
      /// Each entry is either a boxed byte mask or an object with a public Text property.
      /// </summary>
      private List<object> _targetObjects; 
      private object [] _souceObjects;
      public CompositeVar (string key, List<object> targetObjects, params object [] sourceObjects)
        : this (default (T), key, targetObjects, sourceObjects)
      { ; }
      public CompositeVar (T defaultValue, string key, List<object> targetObjects, params object [] sourceObjects)
        : base (defaultValue, key, null, null, null, null)
      { _targetObjects = targetObjects;
        _souceObjects = sourceObjects;
      }
      public override T Value
      {
        // Sources are tried in list order and the first hit wins.
        get {  foreach (object souceObject in _souceObjects)
               {
                 // Exact type comparison, so only real Sources values take the store branch.
                 if (souceObject.GetType () == typeof (Sources))
                 { bool ok; T v = Get<T> (_key, out ok, (Sources) souceObject);
                   if (ok) return v;
                 }
                 else
                 { object vp = GetPropertyValue<object> (souceObject, "Text");
                   if (vp != null) return Serialization.FromJson<T> (vp.ToString ());
                 }
               }
               // When nothing matches, the result is DefaultValue.
               return DefaultValue;
        }
        // A byte entry is used as a target mask, so store targets must be boxed bytes such as
        // (byte)Sources.Cookie; anything else, a Sources value included, takes the Text branch.
        set {  foreach (object targetObject in _targetObjects)
               {  if (targetObject.GetType () == typeof (byte)) Set<T> (_key, value, (byte) targetObject);
            else SetPropertyValue<string> (targetObject, "Text", Serialization.ToJson<T> (value)); 
              }
        }
      }
      /// <summary>
      /// GetProperty returns null when the type has no public property of that name, and GetValue
      /// on null then throws NullReferenceException.
      /// </summary>
      private T1 GetPropertyValue<T1> (object obj, string propertykey)
      { PropertyInfo propertyInfo = obj.GetType ().GetProperty (propertykey);
        return (T1) propertyInfo.GetValue (obj, null);
      }
      /// <summary>
      /// Writes only when the value differs, so an unchanged Text is not reassigned.
      /// </summary>
      private void SetPropertyValue<T1> (object obj, string propertykey, T1 value)
      { PropertyInfo propertyInfo = obj.GetType ().GetProperty (propertykey);
        if (! Equals ((T1) propertyInfo.GetValue (obj, null), value)) propertyInfo.SetValue (obj, value, null);
      }
    } //End of CompositeVar<T>

    //-------------------------
    //  Traditional Web Types
    //-------------------------
    public class String : Var<string>
    {
      /// <summary>
      /// Inside Local these class names hide System.String, System.Boolean and System.Double; the
      /// String default is null unless one is passed.
      /// </summary>
      public String (string key, params Sources [] sourceTypes) : base (key, sourceTypes) { ; }
      public String (string key, int? targetTypes, params Sources [] sourceTypes) : base (null, key, null, null, targetTypes, sourceTypes) { ; }
      public String (string defaultValue, string key, params Sources [] sourceTypes) : base (defaultValue, key, sourceTypes) { ; }
      public String (string defaultValue, string key, int? targetTypes, params Sources [] sourceTypes) : base (defaultValue, key, null, null, targetTypes, sourceTypes) { ; }
      public String (string defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime,
                     int? targetTypes, params Sources [] sourceTypes)
        : base (defaultValue, key, cookieLifeTime, cacheLifeTime, targetTypes, sourceTypes)
      { ; }
    }
    /// <summary>
    /// Built on NullableVar so NullableValue can tell an unset flag from a stored false.
    /// </summary>
    public class Boolean : NullableVar<bool>
    {
      public Boolean (string key, params Sources [] sourceTypes) : base (key, sourceTypes) { ; }
      public Boolean (string key, int? targetTypes, params Sources [] sourceTypes) : base (key, targetTypes, sourceTypes) { ; }
      public Boolean (bool defaultValue, string key, params Sources [] sourceTypes) : base (defaultValue, key, null, null, null, sourceTypes) { ; }
      public Boolean (bool defaultValue, string key, int? targetTypes, params Sources [] sourceTypes) : base (defaultValue, key, null, null, targetTypes, sourceTypes) { ; }
      public Boolean (bool defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime,
                      int? targetTypes, params Sources [] sourceTypes)
        : base (defaultValue, key, cookieLifeTime, cacheLifeTime, targetTypes, sourceTypes)
      { ; }
    }
    /// <summary>
    /// A miss yields DefaultValue, which is 0 unless one is passed.
    /// </summary>
    public class Integer : Var<int>
    {
      public Integer (string key, params Sources [] sourceTypes) : base (key, sourceTypes) { ; }
      public Integer (string key, int? targetTypes, params Sources [] sourceTypes) : base (key, targetTypes, sourceTypes) { ; }
      public Integer (int defaultValue, string key, params Sources [] sourceTypes) : base (defaultValue, key, null, null, null, sourceTypes) { ; }
      public Integer (int defaultValue, string key, int? targetTypes, params Sources [] sourceTypes) : base (defaultValue, key, null, null, targetTypes, sourceTypes) { ; }
      public Integer (int defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime,
                      int? targetTypes, params Sources [] sourceTypes)
        : base (defaultValue, key, cookieLifeTime, cacheLifeTime, targetTypes, sourceTypes)
      { ; }
    }
    /// <summary>
    /// As with Integer, a miss yields DefaultValue, 0 unless given.
    /// </summary>
    public class Double : Var<double>
    {
      public Double (string key, params Sources [] sourceTypes) : base (key, sourceTypes) { ; }
      public Double (string key, int? targetTypes, params Sources [] sourceTypes) : base (key, targetTypes, sourceTypes) { ; }
      public Double (double defaultValue, string key, params Sources [] sourceTypes) : base (defaultValue, key, null, null, null, sourceTypes) { ; }
      public Double (double defaultValue, string key, int? targetTypes, params Sources [] sourceTypes) : base (defaultValue, key, null, null, targetTypes, sourceTypes) { ; }
      public Double (double defaultValue, string key, TimeSpan? cookieLifeTime, TimeSpan? cacheLifeTime,
                     int? targetTypes, params Sources [] sourceTypes)
        : base (defaultValue, key, cookieLifeTime, cacheLifeTime, targetTypes, sourceTypes)
      { ; }
    }

    //---------------------------
    //  Single Source Variables
    //---------------------------
    public class Cookie<T> : Var<T>
    {  public Cookie (string key) : base (default (T), key, null, null, null, Sources.Cookie) { ; }
       /// <summary>
       /// Sets only the cookie lifetime; the cache lifetime keeps its default.
       /// </summary>
       public Cookie (string key, TimeSpan lifeTime) : base (default (T), key, lifeTime, null, null, Sources.Cookie) { ; }
    } 
    /// <summary>
    /// Session and query wrappers take no lifetime, since only cookies and caches use one.
    /// </summary>
    public class Session<T> : Var<T>
    {  public Session (string key) : base (default (T), key, null, null, null, Sources.Session) { ; }
    } 
    /// <summary>
    /// Reads and writes the query string alone, with the default value default(T).
    /// </summary>
    public class Query<T> : Var<T>
    {  public Query (string key) : base (default (T), key, null, null, null, Sources.Query) { ; }
    } 
    public class Cache<T> : Var<T>
    {  public Cache (string key) : base (default (T), key, null, null, null, Sources.Cache) { ; }
       /// <summary>
       /// Sets only the cache lifetime; the cookie lifetime keeps its default.
       /// </summary>
       public Cache (string key, TimeSpan lifeTime) : base (default (T), key, null, lifeTime, null, Sources.Cache) { ; }
    } 
    public class SharedCache<T> : Var<T>
    {  public SharedCache (string key) : base (default (T), key, null, null, null, Sources.SharedCache) { ; }
       /// <summary>
       /// Same pattern as Cache&lt;T&gt;, but reading and writing SharedCache.
       /// </summary>
       public SharedCache (string key, TimeSpan lifeTime) : base (default (T), key, null, lifeTime, null, Sources.SharedCache) { ; }
    }
  }
}
