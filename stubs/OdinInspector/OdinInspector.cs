// Stand-in of the Odin Inspector plug-in for this project: the attribute and dropdown list types the scripts use.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// Marks an attribute whose own attributes apply where it is used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IncludeMyAttributesAttribute : Attribute
    {
    }

    /// <summary>
    /// One entry of a dropdown: a shown text and its value.
    /// </summary>
    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;

        public ValueDropdownItem(string text, T value)
        {
            Text = text;
            Value = value;
        }
    }

    /// <summary>
    /// The entries of a dropdown.
    /// </summary>
    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        /// <summary>
        /// Adds the value, shown as its text.
        /// </summary>
        public void Add(T value)
        {
            Add(new ValueDropdownItem<T>(Convert.ToString(value), value));
        }
    }
}
