// Stand-in of the Rewired input plug-in for this project: the attribute marking an int field as an input action id.
using System;

namespace Rewired
{
    /// <summary>
    /// Marks an int field as an action id among the constants of a type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ActionIdPropertyAttribute : Attribute
    {
        public ActionIdPropertyAttribute(Type _type)
        {
            Type = _type;
        }

        /// <summary>
        /// The type holding the action id constants.
        /// </summary>
        public Type Type { get; }
    }
}
