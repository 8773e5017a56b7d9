using System;
using System.Globalization;
using System.Xml;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions
{
    /// <summary>
    /// Contains extension methods for XML elements.
    /// </summary>
    public static class XmlElementExtensions
    {
        /// <summary>
        /// Gets the value of the specified attribute, or an empty string where it is missing.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="name">The name of the attribute.</param>
        public static string GetAttributeValue(this XmlElement element, string name)
        {
            return element.GetAttribute(name);
        }

        /// <summary>
        /// Gets the value of the specified attribute converted to the specified type. Enumerations
        /// are read by name, all other types in the invariant culture.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="type">The type to convert the value to.</param>
        public static object GetAttributeValue(this XmlElement element, string name, Type type)
        {
            var value = element.GetAttribute(name);

            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the value of the specified attribute converted to <typeparamref name="T"/>.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="name">The name of the attribute.</param>
        public static T GetAttributeValue<T>(this XmlElement element, string name)
        {
            return (T)element.GetAttributeValue(name, typeof(T));
        }

        /// <summary>
        /// Gets the position of the child element among the children with the same name.
        /// </summary>
        /// <param name="element">The parent element.</param>
        /// <param name="childElement">The child element.</param>
        /// <param name="isArrayItem">
        /// If true, the position is returned even where no sibling shares the child's name, as an
        /// array item is always numbered.
        /// </param>
        /// <returns>The position, or -1 where the child is not a child of the element or, unless it is an array item, the only one with its name.</returns>
        public static int IndexOfByName(this XmlElement element, XmlElement childElement, bool isArrayItem = false)
        {
            var index = -1;
            var count = 0;

            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element || node.Name != childElement.Name)
                {
                    continue;
                }

                if (node == childElement)
                {
                    index = count;
                }

                count++;
            }

            return count > 1 || isArrayItem ? index : -1;
        }

        /// <summary>
        /// Replaces the element by a new element with the specified name. The attributes and child
        /// nodes are moved, not cloned, into the new element.
        /// </summary>
        /// <param name="element">The element to rename.</param>
        /// <param name="newName">The new name.</param>
        /// <returns>The element that takes the old element's place.</returns>
        public static XmlElement Rename(this XmlElement element, string newName)
        {
            var renamedElement = element.OwnerDocument.CreateElement(newName);

            while (element.HasAttributes)
            {
                renamedElement.SetAttributeNode(element.RemoveAttributeNode(element.Attributes[0]));
            }

            while (element.HasChildNodes)
            {
                renamedElement.AppendChild(element.FirstChild);
            }

            element.ParentNode?.ReplaceChild(renamedElement, element);

            return renamedElement;
        }

        /// <summary>
        /// Renames the specified attribute, keeping its value.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="newName">The new name of the attribute.</param>
        public static void RenameAttribute(this XmlElement element, string name, string newName)
        {
            var value = element.GetAttribute(name);
            element.RemoveAttribute(name);
            element.SetAttribute(newName, value);
        }

        /// <summary>
        /// Sets the value of the specified attribute, written in the invariant culture.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="value">The value.</param>
        public static void SetAttributeValue(this XmlElement element, string name, object value)
        {
            element.SetAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
