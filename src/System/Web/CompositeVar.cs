/*
 * Composes one value from several places. Reading walks the source list in order and returns the
 * first value found, falling back to the constructor's default. A source is either a Sources
 * entry, read through a Var under the same key, or a control whose property is parsed as JSON.
 * Writing sends the value to every target: byte entries go through Var, and other objects have a
 * property set by reflection. The property is chosen from the control's type name.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.UI;

namespace System.Web
{
    public partial class Local
    {
        /// <summary>
        /// The other part of Local.CompositeVar: its value logic.
        /// </summary>
        public partial class CompositeVar<T>
        {
            /// <summary>
            /// Holds the property name last chosen by the getter or setter; each loop step
            /// overwrites it, so it only reflects the most recent step.
            /// </summary>
            private string PropertyName { get; set; }

            /// <summary>
            /// The target list is kept by reference, so later changes by the caller are seen by the
            /// setter; the sources are copied into a new list.
            /// </summary>
            public CompositeVar(T defaultValue, string key, List<object> targetObjects, params object[] sourceObjects)
                : base(defaultValue, key)
            {
                _targetControls = targetObjects;
                _sourceControls = new List<object>(sourceObjects);
            }

            /// <summary>
            /// Overrides the base Value, so the members inherited from Local.Var&lt;T&gt; read and
            /// write the sources and targets given here too.
            /// </summary>
            public override T Value
            {
               get
                {
                    foreach (var obj in _sourceControls)
                    {
                        // Only an exact Sources type matches here; that entry counts only if the
                        // key exists in it, otherwise the loop moves on to later sources.
                        if (obj.GetType() == typeof(Sources))
                        {
                            var res = new Var<T>(_key, (Sources)obj);
                            if (res.KeyExists)
                                return res.Value;
                        }
                        else
                        {
                            PropertyName = GetInputPropertyName(obj);
                            var res = GetPropertyValue<Object>(obj, PropertyName);
                            // A null property value moves on to the next source; a non-null one is
                            // read as JSON text.
                            if (res != null)
                                return Serialization.FromJson<T>(res.ToString());
                        }
                    }
                    // No source yielded a value, so this returns the constructor's defaultValue.
                    return DefaultValue;
                }
                set
                {
                    foreach (var obj in _targetControls)
                    {
                        // A byte entry is a set of Targets flags, for example 3 for Session and
                        // Cookie, handed to Var with no sources.
                        if (obj.GetType() == typeof(byte))
                        {
                            new Var<T>(_key, (byte)obj, Sources.None).Value = value;
                        }
                        else
                        {
                            PropertyName = GetInputPropertyName(obj);
                            // Other targets receive the value as JSON text, which SetPropertyValue
                            // converts to the property's own type.
                            SetPropertyValue<string>(obj, PropertyName, Serialization.ToJson<T>(value));
                        }
                    }
                }
            }

            public static string GetInputPropertyName(Object obj)
            {
                // Matches the runtime type's short name exactly, so a CheckBox gives Checked, and
                // any unlisted type, such as a TextBox, gives Text.
                string InputType = obj.GetType().Name;
                switch (InputType)
                {
                    case "CheckBox":
                        return "Checked";
                    case "DropDownList":
                        return "SelectedValue";
                    case "RadioButtonList":
                        return "SelectedValue";
                    default:
                        return "Text";
                }
            }

            public void StoreProperty(Control control, string propertyName, Sources sources, bool restore)
            {
                // Acts only when restore is false; the value is read under the key plus the
                // control's ID, so key "pref" and ID "Name" give "prefName".
                if (!restore)
                {
                    var value = new Var<T>(Key + control.ID, sources).Value;
                    SetPropertyValue<string>(control, propertyName, value.ToString());
                }
            }

            private T1 GetPropertyValue<T1>(object obj, string propertykey)
            {
                System.Reflection.PropertyInfo p = obj.GetType().GetProperty(propertykey);
                return (T1)p.GetValue(obj, null);
            }

            private void SetPropertyValue<T1>(object obj, string propertykey, T1 value)
            {
                System.Reflection.PropertyInfo p = obj.GetType().GetProperty(propertykey);
                // The text takes the property's own type, such as bool for a CheckBox's Checked.
                var typed = Convert.ChangeType(value, p.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
                // Writes only when the converted value differs from the current one, so an
                // unchanged property is left untouched.
                if (!Equals(p.GetValue(obj, null), typed))
                    p.SetValue(obj, typed, null);
            }
        }
    }
}
