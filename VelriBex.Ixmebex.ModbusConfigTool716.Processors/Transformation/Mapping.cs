using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Xml;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Helper;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Transformation
{
    /// <summary>
    /// This class implements the transformation mapping rules.
    /// </summary>
    public class Mapping
    {
        #region Nested types

        /// <summary>
        /// This class defines the names of the transformation mapping XML file attributes.
        /// </summary>
        public class AttributeNames
        {
            #region Properties

            /// <summary>
            /// Defines the name of the ArrayName attribute.
            /// </summary>
            public const string ArrayName = "ArrayName";

            /// <summary>
            /// Defines the name of the BaseIndexType attribute.
            /// </summary>
            public const string BaseIndexType = "BaseIndexType";

            /// <summary>
            /// Defines the name of the Context attribute.
            /// </summary>
            public const string Context = "Context";

            /// <summary>
            /// Defines the name of the ContextToClear attribute.
            /// </summary>
            public const string ContextToClear = "ContextToClear";

            /// <summary>
            /// Defines the name of the EnumerationReference attribute.
            /// </summary>
            public const string EnumerationReference = "EnumerationReference";

            /// <summary>
            /// Defines the name of the Id attribute.
            /// </summary>
            public const string Id = "Id";

            /// <summary>
            /// Defines the name of the Index attribute.
            /// </summary>
            public const string Index = "Index";

            /// <summary>
            /// Defines the name of the MappedElementName attribute.
            /// </summary>
            public const string MappedElementName = "MappedElementName";

            /// <summary>
            /// Defines the name of the MappedValue attribute.
            /// </summary>
            public const string MappedValue = "MappedValue";

            /// <summary>
            /// Defines the name of the MoveUpwardCount attribute.
            /// </summary>
            public const string MoveUpwardCount = "MoveUpwardCount";

            /// <summary>
            /// Defines the name of the OffsetSettingsIndex attribute.
            /// </summary>
            public const string OffsetSettingsIndex = "OffsetSettingsIndex";

            /// <summary>
            /// Defines the name of the RelativeOffset attribute.
            /// </summary>
            public const string RelativeOffset = "RelativeOffset";

            /// <summary>
            /// Defines the name of the Value attribute.
            /// </summary>
            public const string Value = "Value";

            #endregion
        }

        /// <summary>
        /// This class implements a transformation set of rules for mapping an enumeration.
        /// </summary>
        public class Enumeration
        {
            #region Properties

            /// <summary>
            /// Gets the ID of the enumeration.
            /// </summary>
            public string Id { get; private set; }

            /// <summary>
            /// Gets the item mapper of the enumeration.
            /// </summary>
            public Dictionary<string, EnumerationItem> ItemMapping { get; private set; }

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Enumeration"/> class.
            /// </summary>
            /// <param name="id">The ID of the enumeration to be initialized.</param>
            /// <exception cref="T:System.ArgumentNullException"><paramref name="id"/> is null (Nothing in Visual Basic).</exception>
            /// <exception cref="T:System.ArgumentException"><paramref name="id"/> is empty.</exception>
            public Enumeration(string id)
            {
                ArgumentChecker.CheckStringNullOrEmpty(id, nameof(id));

                Id = id;
                // Each item is added under two keys, its prefixed numeric value and its mapped
                // value, so one dictionary serves lookups in both directions.
                ItemMapping = new Dictionary<string, EnumerationItem>();
            }

            #endregion

            #region Methods

            /// <summary>
            /// Gets an enumeration item mapping rules by enumeration item value.
            /// </summary>
            /// <param name="value">The value of the item to get the mapping rules for.</param>
            /// <returns>The rules of the item that refers to the specified value.</returns>
            public EnumerationItem GetItem(uint value)
            {
                // The lookup key is "#" followed by the invariant decimal value, e.g. 3 becomes
                // "#3", matching the key the loader builds from EnumerationItemValuePrefix; the
                // prefix keeps numeric keys apart from mapped-value keys in the same dictionary.
                return ItemMapping.GetValue($"#{value.ToString(CultureInfo.InvariantCulture)}");
            }

            /// <summary>
            /// Gets an enumeration item mapping rules by enumeration item mapped value.
            /// </summary>
            /// <param name="mappedValue">The mapped value of the item to get the mapping rules for.</param>
            /// <returns>The rules of the item that refers to the specified mapped value.</returns>
            /// <exception cref="T:System.ArgumentNullException"><paramref name="mappedValue"/> is null (Nothing in Visual Basic).</exception>
            /// <exception cref="T:System.ArgumentException"><paramref name="mappedValue"/> is empty.</exception>
            public EnumerationItem GetItem(string mappedValue)
            {
                ArgumentChecker.CheckStringNullOrEmpty(mappedValue, nameof(mappedValue));
                // Mapped values are stored unprefixed, so a mapped value that itself starts with
                // "#" and a digit string would share a key with a numeric item and fail to load as
                // a duplicate.
                return ItemMapping.GetValue(mappedValue);
            }

            #endregion

            #region Methods (debugging assistance)

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String"/> that represents this instance.
            /// </returns>
            [ExcludeFromCodeCoverage]
            public override string ToString()
            {
                return $"{nameof(Id)} = {Id}";
            }

            #endregion
        }

        /// <summary>
        /// This class implements a transformation set of rules for mapping an enumeration item.
        /// </summary>
        public class EnumerationItem
        {
            #region Properties

            /// <summary>
            /// Gets the mapped value of the enumeration item.
            /// </summary>
            public string MappedValue { get; private set; }

            /// <summary>
            /// Gets the value of the enumeration item.
            /// </summary>
            public uint Value { get; private set; }

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="EnumerationItem"/> class.
            /// </summary>
            /// <param name="value">The value of the enumeration item to be initialized.</param>
            /// <param name="mappedValue">The mapped value of the enumeration item to be initialized.</param>
            /// <exception cref="T:System.ArgumentNullException"><paramref name="mappedValue"/> is null (Nothing in Visual Basic).</exception>
            /// <exception cref="T:System.ArgumentException"><paramref name="mappedValue"/> is empty.</exception>
            public EnumerationItem(uint value, string mappedValue)
            {
                ArgumentChecker.CheckStringNullOrEmpty(mappedValue, nameof(mappedValue));

                Value = value;
                MappedValue = mappedValue;
            }

            #endregion

            #region Methods (debugging assistance)

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String"/> that represents this instance.
            /// </returns>
            [ExcludeFromCodeCoverage]
            public override string ToString()
            {
                return $"{nameof(Value)} = {Value}, " +
                    $"{nameof(MappedValue)} = {MappedValue}";
            }

            #endregion
        }

        /// <summary>
        /// This class implements a transformation set of rules for mapping a setter element.
        /// </summary>
        public class Setter
        {
            #region Properties

            /// <summary>
            /// Gets the name of the array element in the output XML document where the setter element belongs to.
            /// </summary>
            public string ArrayName { get; private set; }

            /// <summary>
            /// Gets the base index type of the settings associated with the element.
            /// </summary>
            public BaseIndexType? BaseIndexType { get; private set; }

            /// <summary>
            /// Gets the name of the element in the output XML document.
            /// </summary>
            public string MappedElementName { get; private set; }

            /// <summary>
            /// Gets the position of the referenced offset settings collection within <see cref="Processor.OffsetSettings" />.
            /// </summary>
            public int OffsetSettingsIndex { get; private set; }

            /// <summary>
            /// Gets the number of the nodes the original element should climb upwards before it is appended to its root element in the output XML document.
            /// </summary>
            public int? MoveUpwardCount { get; private set; }

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Setter"/> class.
            /// </summary>
            /// <param name="offsetSettingsIndex">The position of the referenced offset settings collection within <see cref="Processor.OffsetSettings" />.</param>
            /// <param name="mappedElementName">The name to be used for the element in the output XML document.</param>
            /// <param name="baseIndexType">The base index type of the settings associated with the element.</param>
            /// <param name="moveUpwardCount">The number of the nodes the original element should climb upwards before it is appended to its root element in the output XML document.</param>
            /// <param name="arrayName">The name of the array element in the output XML document where the setter element belongs to.</param>
            /// <exception cref="T:System.ArgumentNullException"><paramref name="mappedElementName"/> is null (Nothing in Visual Basic).</exception>
            /// <exception cref="T:System.ArgumentException"><paramref name="mappedElementName"/> is empty.</exception>
            public Setter(int offsetSettingsIndex, string mappedElementName, BaseIndexType? baseIndexType, int? moveUpwardCount, string arrayName)
            {
                ArgumentChecker.CheckStringNullOrEmpty(mappedElementName, nameof(mappedElementName));

                OffsetSettingsIndex = offsetSettingsIndex;
                MappedElementName = mappedElementName;
                BaseIndexType = baseIndexType;
                MoveUpwardCount = moveUpwardCount;
                ArrayName = arrayName;
            }

            #endregion

            #region Methods (debugging assistance)

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String"/> that represents this instance.
            /// </returns>
            [ExcludeFromCodeCoverage]
            public override string ToString()
            {
                return $"{nameof(OffsetSettingsIndex)} = {OffsetSettingsIndex}, " +
                    $"{nameof(BaseIndexType)} = {BaseIndexType}, " +
                    $"{nameof(MappedElementName)} = {MappedElementName}";
            }

            #endregion
        }

        /// <summary>
        /// This class implements a transformation set of rules for mapping a value element.
        /// </summary>
        public class Value
        {
            #region Fields

            private string context;
            private string contextToClear;

            #endregion

            #region Properties

            /// <summary>
            /// Gets the base index type of the settings associated with the element.
            /// </summary>
            public BaseIndexType? BaseIndexType { get; private set; }

            /// <summary>
            /// Gets the context, describing for which element values this mapping is valid for.
            /// </summary>
            public string Context
            {
                get => context;

                private set
                {
                    context = value;

                    // A null or empty context leaves ContextMapping null, which GetValue treats as
                    // a rule that matches any context.
                    if (!String.IsNullOrEmpty(context))
                    {
                        ContextMapping = new Dictionary<string, string[]>();
                        // The context string has the form "name=v1,v2;name2=v3", e.g.
                        // "Mode=1,2;Type=A" gives Mode -> [1, 2] and Type -> [A]; a pair without
                        // "=" makes parts[1] throw, and a repeated name keeps the last list.
                        foreach (var contextPair in context.Split(new char[] { ContextPairSeparator }))
                        {
                            var parts = contextPair.Split(new char[] { ContextPairNameValueSeparator });
                            ContextMapping[parts[0]] = parts[1].Split(new char[] { ContextValueSeparator });
                        }
                    }
                }
            }

            /// <summary>
            /// Gets the context mapping of the element transformation.
            /// </summary>
            public Dictionary<string, string[]> ContextMapping { get; private set; }

            /// <summary>
            /// Gets a semicolon separated list of element names of the context elements whose values have to be cleared in the output XML document.
            /// </summary>
            public string ContextToClear
            {
                get => contextToClear;

                private set
                {
                    contextToClear = value;

                    // ContextToClearElementNames stays null when no names are given, which
                    // ClearContext reads as nothing to clear.
                    if (!String.IsNullOrEmpty(contextToClear))
                    {
                        // Names are split on ';' as written, so an empty segment such as in "A;;B"
                        // yields an empty name.
                        ContextToClearElementNames = new ReadOnlyCollection<string>(contextToClear.Split(new char[] { ContextToClearNameSeparator }));
                    }
                }
            }

            /// <summary>
            /// Gets a read only collection of names of the context elements whose values have to be cleared in the output XML document.
            /// </summary>
            public ReadOnlyCollection<string> ContextToClearElementNames { get; private set; }

            /// <summary>
            /// Gets the position of the parameter within <see cref="Devices.IDeviceService.Parameters" />.
            /// </summary>
            public int? Index { get; private set; }

            /// <summary>
            /// Gets the name to use for the element in the output XML document.
            /// </summary>
            public string MappedElementName { get; private set; }

            /// <summary>
            /// Gets the position of the offset settings collection within <see cref="Processor.OffsetSettings" />.
            /// </summary>
            public int? OffsetSettingsIndex { get; private set; }

            /// <summary>
            /// Gets the enumeration mapping of the element transformation.
            /// </summary>
            public Enumeration ReferencedEnumeration { get; private set; }

            /// <summary>
            /// Gets the relative offset to be used for reading and writing the element from and to the device.
            /// </summary>
            public int? RelativeOffset { get; private set; }

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Value"/> class for element values of the "user area" type.
            /// </summary>
            /// <param name="index">The position of the referenced parameter within <see cref="Devices.IDeviceService.Parameters" />.</param>
            /// <param name="context">The context, describing for which element values this mapping is valid for.</param>
            /// <param name="contextToClear">A semicolon separated list of element names of the context elements whose values have to be cleared in the output XML document.</param>
            /// <param name="mappedElementName">The name to be used for the element in the output XML document.</param>
            /// <param name="referencedEnumeration">The enumeration mapping of the element transformation.</param>
            /// <exception cref="T:System.ArgumentNullException"><paramref name="mappedElementName"/> is null (Nothing in Visual Basic).</exception>
            /// <exception cref="T:System.ArgumentException"><paramref name="mappedElementName"/> is empty.</exception>
            public Value(int index, string context, string contextToClear, string mappedElementName, Enumeration referencedEnumeration = null)
            {
                ArgumentChecker.CheckStringNullOrEmpty(mappedElementName, nameof(mappedElementName));

                Index = index;
                Context = context;
                ContextToClear = contextToClear;
                MappedElementName = mappedElementName;
                ReferencedEnumeration = referencedEnumeration;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Value"/> class for element values of the "special area" type.
            /// </summary>
            /// <param name="offsetSettingsIndex">The position of the offset settings collection within <see cref="Processor.OffsetSettings" />.</param>
            /// <param name="baseIndexType">The base index type of the settings associated with the element.</param>
            /// <param name="relativeOffset">The relative offset to be used for reading and writing the element from and to the device.</param>
            /// <param name="context">The context, describing for which element values this mapping is valid for.</param>
            /// <param name="contextToClear">A semicolon separated list of element names of the context elements whose values have to be cleared in the output XML document.</param>
            /// <param name="mappedElementName">The name to be used for the element in the output XML document.</param>
            /// <param name="referencedEnumeration">The enumeration mapping of the element transformation.</param>
            /// <exception cref="T:System.ArgumentNullException"><paramref name="mappedElementName"/> is null (Nothing in Visual Basic).</exception>
            /// <exception cref="T:System.ArgumentException"><paramref name="mappedElementName"/> is empty.</exception>
            public Value(int offsetSettingsIndex, BaseIndexType baseIndexType, int relativeOffset, string context, string contextToClear, string mappedElementName, Enumeration referencedEnumeration = null)
            {
                ArgumentChecker.CheckStringNullOrEmpty(mappedElementName, nameof(mappedElementName));

                OffsetSettingsIndex = offsetSettingsIndex;
                BaseIndexType = baseIndexType;
                RelativeOffset = relativeOffset;
                Context = context;
                ContextToClear = contextToClear;
                MappedElementName = mappedElementName;
                ReferencedEnumeration = referencedEnumeration;
            }

            #endregion

            #region Methods (debugging assistance)

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String"/> that represents this instance.
            /// </returns>
            [ExcludeFromCodeCoverage]
            public override string ToString()
            {
                return Index.HasValue
                    ? $"{nameof(Index)} = {Index}, " +
                        $"{nameof(Context)} = {Context}, " +
                        $"{nameof(MappedElementName)} = {MappedElementName}, " +
                        $"{nameof(ReferencedEnumeration)} = {ReferencedEnumeration}"
                    : $"{nameof(OffsetSettingsIndex)} = {OffsetSettingsIndex}, " +
                        $"{nameof(BaseIndexType)} = {BaseIndexType}, " +
                        $"{nameof(RelativeOffset)} = {RelativeOffset}, " +
                        $"{nameof(Context)} = {Context}, " +
                        $"{nameof(MappedElementName)} = {MappedElementName}, " +
                        $"{nameof(ReferencedEnumeration)} = {ReferencedEnumeration}";
            }

            #endregion
        }

        /// <summary>
        /// This class defines the names of the mapping XML file elements.
        /// </summary>
        public static class ElementNames
        {
            #region Properties

            /// <summary>
            /// Defines the name of the element entries.
            /// </summary>
            public const string AbsoluteValue = "AbsoluteValue";

            /// <summary>
            /// Defines the name of the enumeration entitiy root element.
            /// </summary>
            public const string Enumeration = "Enumeration";

            /// <summary>
            /// Defines the name of the enumeration entity root element.
            /// </summary>
            public const string Enumerations = "Enumerations";

            /// <summary>
            /// Defines the name of the enumeration item entries.
            /// </summary>
            public const string Item = "Item";

            /// <summary>
            /// Defines the name of the element entries.
            /// </summary>
            public const string RelativeValue = "RelativeValue";

            /// <summary>
            /// Defines the name of the setter entity root element.
            /// </summary>
            public const string Setter = "Setter";

            /// <summary>
            /// Defines the name of the setter entity root element.
            /// </summary>
            public const string Setters = "Setters";

            /// <summary>
            /// Defines the name of the element entries.
            /// </summary>
            public const string Values = "Values";

            #endregion
        }

        /// <summary>
        /// Setter keys are "#index" without a base index type and "#index-type" with one, e.g.
        /// offset settings 2 and type X give "#2-X"; array keys also start with "#", followed by
        /// the array name.
        /// </summary>
        private class SetterMappingKeyFormats
        {
            #region Fields

            public const string OffsetSettingsIndex = "#{0}";
            public const string OffsetSettingsIndexAndBaseIndexType = "#{0}-{1}";

            #endregion
        }

        private class ValueMappingKeyFormats
        {
            #region Fields

            public const string Index = "@{0}";
            public const string OffsetSettingsIndexAndMappedElementName = "{0}-{1}";
            public const string OffsetSettingsIndexBaseIndexTypeAndRelativeOffset = "#{0}-{1}:{2}";

            #endregion
        }

        private class XPathSelectors
        {
            #region Fields

            public const string EnumerationMappingItems = "Item";

            #endregion

            #region Properties

            public static string AllEnumerationMappings => $"{ElementNames.Enumerations}/{ElementNames.Enumeration}";

            public static string AllSetterMappings => $"{ElementNames.Setters}/{ElementNames.Setter}";

            /// <summary>
            /// The union selects absolute and relative value rules in document order, which is the
            /// order rules sharing a key keep before sorting.
            /// </summary>
            public static string AllValueMappings => $"{ElementNames.Values}/{ElementNames.AbsoluteValue}|{ElementNames.Values}/{ElementNames.RelativeValue}";

            #endregion
        }

        #endregion

        #region Fields

        private Dictionary<string, Enumeration> enumerationMapping;
        private Dictionary<string, Setter> setterMapping;
        private Dictionary<string, List<Value>> valueMapping;

        private const char ContextPairNameValueSeparator = '=';
        private const char ContextPairSeparator = ';';
        private const char ContextToClearNameSeparator = ';';
        private const char ContextValueSeparator = ',';
        private const string EnumerationItemValuePrefix = "#";
        private const string SetterArrayNamePrefix = "#";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Mapping"/> class.
        /// </summary>
        /// <param name="mappingDocument">A XML document containing the transformation mapping rules.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="mappingDocument"/> is null (Nothing in Visual Basic).</exception>
        public Mapping(XmlDocument mappingDocument)
        {
            ArgumentChecker.CheckNull(mappingDocument, nameof(mappingDocument));

            // Enumerations must load before values, because value rules resolve
            // EnumerationReference against the already loaded enumerations.
            LoadEnumerationMapping(mappingDocument);
            LoadSetterMapping(mappingDocument);
            LoadValueMapping(mappingDocument);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the names of the context elements used in value mapping rules.
        /// </summary>
        public ReadOnlyCollection<string> ContextElementNames { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Clears the context elements of a value by setting the context names to the value of <see cref="string.Empty"/>.
        /// </summary>
        /// <param name="context">The collection of context to clear.</param>
        /// <param name="value">The value application on which to base the context clearing on.</param>
        public void ClearContext(IDictionary<string, string> context, Value value)
        {
            // Rules without ContextToClear leave the context untouched.
            if (value.ContextToClearElementNames == null)
            {
                return;
            }

            foreach (var contextToClearName in value.ContextToClearElementNames)
            {
                // Names are removed rather than set to empty, so a cleared name no longer
                // satisfies any context condition in GetValue.
                context.Remove(contextToClearName);
            }
        }

        /// <summary>
        /// Gets the setter mapping rules of the specified setter element mapping rules.
        /// </summary>
        /// <param name="offsetSettingsIndex">The index of the setter element mapping rules.</param>
        /// <param name="baseIndexType">The base index type of the setter element mapping rules.</param>
        /// <returns>The mapping rules of the setter element which refers to <paramref name="offsetSettingsIndex"/> and <paramref name="baseIndexType"/>.</returns>
        public Setter GetSetter(int offsetSettingsIndex, BaseIndexType? baseIndexType = null)
        {
            // This key must be built exactly as LoadSetterMapping builds it, otherwise lookups
            // miss and return null.
            string mappingKey = String.Empty;

            if (baseIndexType.HasValue)
            {
                mappingKey = String.Format(
                    CultureInfo.InvariantCulture,
                    SetterMappingKeyFormats.OffsetSettingsIndexAndBaseIndexType,
                    offsetSettingsIndex,
                    baseIndexType);
            }
            else
            {
                mappingKey = String.Format(CultureInfo.InvariantCulture, SetterMappingKeyFormats.OffsetSettingsIndex, offsetSettingsIndex);
            }

            return setterMapping.GetValue(mappingKey);
        }

        /// <summary>
        /// Gets the setter mapping rules of the specified setter element mapping rules.
        /// </summary>
        /// <param name="name">The name of the setter element mapping rules.</param>
        /// <param name="isMappedElementName">Specifies, if the mapping rules shall be queried by the source element name (<paramref name="isMappedElementName"/> = <c>false</c>) or by the mapped element name (<paramref name="isMappedElementName"/> = <c>true</c>).</param>
        /// <returns>The mapping rules of the specified setter element.</returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="name"/> is null (Nothing in Visual Basic).</exception>
        /// <exception cref="T:System.ArgumentException"><paramref name="name"/> is empty.</exception>
        public Setter GetSetter(string name, bool isMappedElementName)
        {
            ArgumentChecker.CheckStringNullOrEmpty(name, nameof(name));

            if (!isMappedElementName)
            {
                // Source names are looked up with the array prefix, so a name passed here without
                // isMappedElementName matches only an array name, not a mapped element name.
                name = $"{SetterArrayNamePrefix}{name}";
            }

            return setterMapping.GetValue(name);
        }

        /// <summary>
        /// Gets the setter mapping rules of all setter element mapping rules that define an array name.
        /// </summary>
        /// <returns>The mapping rules of the setter elements which have an array name.</returns>
        public Setter[] GetSettersWithArrayNames()
        {
            // Each setter is stored under several keys, so Distinct removes the repeats that the
            // same instance produces.
            return setterMapping.Values.Where(x => !String.IsNullOrEmpty(x.ArrayName)).Distinct().ToArray();
        }

        /// <summary>
        /// Gets the value mapping rules of the specified value element mapping rules.
        /// </summary>
        /// <param name="index">The index of the value element mapping rules.</param>
        /// <returns>The mapping rules of the value element which refers to <paramref name="index"/>.</returns>
        public Value GetValue(int index)
        {
            // Only the first rule under the key is returned; after loading, lists are sorted so
            // that rules with the most context conditions come first.
            return valueMapping.GetValue(String.Format(CultureInfo.InvariantCulture, ValueMappingKeyFormats.Index, index))?[0];
        }

        /// <summary>
        /// Gets the value mapping rules of the specified setter element mapping rules.
        /// </summary>
        /// <param name="offsetSettingsIndex">The offset settings index of the setter element mapping rules.</param>
        /// <param name="baseIndexType">The base index type of the setter element mapping rules.</param>
        /// <param name="relativeOffset">The relative offset of the setter element mapping rules.</param>
        /// <returns>The mapping rules of the value element which refers to <paramref name="offsetSettingsIndex"/>, <paramref name="baseIndexType"/> and <paramref name="relativeOffset"/>.</returns>
        public Value GetValue(int offsetSettingsIndex, BaseIndexType baseIndexType, int relativeOffset)
        {
            // The key format and culture must match the loader, e.g. 2, X and 16 give "#2-X:16".
            return valueMapping.GetValue(String.Format(CultureInfo.InvariantCulture, ValueMappingKeyFormats.OffsetSettingsIndexBaseIndexTypeAndRelativeOffset, offsetSettingsIndex, baseIndexType, relativeOffset))?[0];
        }

        /// <summary>
        /// Gets the value mapping rules of the specified value element mapping rules.
        /// </summary>
        /// <param name="mappedElementName">The name of the value element mapping rules.</param>
        /// <param name="context">The collection of contexts whose values have to be considered for returning of the mapping rules.</param>
        /// <param name="offsetSettingsIndex">The offset settings index of the value element mapping rules.</param>
        /// <returns>The mapping rules of the value element which refers to <paramref name="mappedElementName"/>, and the context contained in <paramref name="context"/>.</returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="mappedElementName"/> is null (Nothing in Visual Basic).</exception>
        /// <exception cref="T:System.ArgumentException"><paramref name="mappedElementName"/> is empty.</exception>
        public Value GetValue(string mappedElementName, IDictionary<string, string> context, int? offsetSettingsIndex = null)
        {
            ArgumentChecker.CheckStringNullOrEmpty(mappedElementName, nameof(mappedElementName));

            var mappingKey = String.Empty;

            // With an offset settings index the rule is looked up by "offset-name", e.g.
            // "2-Speed"; without it by the bare mapped name, which only user area rules register.
            if (offsetSettingsIndex.HasValue)
            {
                mappingKey = String.Format(
                    CultureInfo.InvariantCulture,
                    ValueMappingKeyFormats.OffsetSettingsIndexAndMappedElementName,
                    offsetSettingsIndex,
                    mappedElementName);
            }
            else
            {
                mappingKey = mappedElementName;
            }

            var value = valueMapping.GetValue(mappingKey);
            if (value == null)
            {
                return null;
            }

            // Rules are sorted by descending number of context conditions, so the most specific
            // matching rule wins and a rule without context acts as the fallback once reached.
            foreach (var valueEntry in value)
            {
                if (valueEntry.ContextMapping == null)
                {
                    return valueEntry;
                }

                var isMappedValue = true;

                foreach (var valueContext in valueEntry.ContextMapping)
                {
                    // Every condition must hold: the context must contain the name and its value
                    // must be one of the listed values; an empty condition set matches anything.
                    isMappedValue &= context.ContainsKey(valueContext.Key) && Array.IndexOf(valueContext.Value, context[valueContext.Key]) > -1;
                }

                if (isMappedValue)
                {
                    return valueEntry;
                }
            }

            // Null means no rule under the key has its context satisfied.
            return null;
        }

        private void LoadEnumerationMapping(XmlDocument mappingDocument)
        {
            enumerationMapping = new Dictionary<string, Enumeration>();

            foreach (XmlElement enumerationMappingElement in mappingDocument.DocumentElement.SelectNodes(XPathSelectors.AllEnumerationMappings))
            {
                var enumerationMapping = new Enumeration(enumerationMappingElement.GetAttributeValue(AttributeNames.Id));

                foreach (XmlElement enumerationItemMappingElement in enumerationMappingElement.SelectNodes(XPathSelectors.EnumerationMappingItems))
                {
                    var enumerationItemMapping = new EnumerationItem(
                        enumerationItemMappingElement.GetAttributeValue<uint>(AttributeNames.Value),
                        enumerationItemMappingElement.GetAttributeValue(AttributeNames.MappedValue));

                    // Dictionary.Add throws on a duplicate, so two items with the same value or
                    // the same mapped value in one enumeration stop loading.
                    enumerationMapping.ItemMapping.Add(
                        String.Concat(
                            EnumerationItemValuePrefix,
                            enumerationItemMapping.Value.ToString(CultureInfo.InvariantCulture)),
                        enumerationItemMapping);

                    enumerationMapping.ItemMapping.Add(
                        enumerationItemMapping.MappedValue,
                        enumerationItemMapping);
                }

                // A duplicate enumeration Id also throws here.
                this.enumerationMapping.Add(enumerationMapping.Id, enumerationMapping);
            }
        }

        private void LoadSetterMapping(XmlDocument mappingDocument)
        {
            setterMapping = new Dictionary<string, Setter>();

            foreach (XmlElement setterMappingElement in mappingDocument.DocumentElement.SelectNodes(XPathSelectors.AllSetterMappings))
            {
                string mappingKey = null;

                BaseIndexType? baseIndexType = null;
                if (setterMappingElement.HasAttribute(AttributeNames.BaseIndexType))
                {
                    baseIndexType = setterMappingElement.GetAttributeValue<BaseIndexType>(AttributeNames.BaseIndexType);
                }

                int? moveUpwardCount = null;
                if (setterMappingElement.HasAttribute(AttributeNames.MoveUpwardCount))
                {
                    moveUpwardCount = setterMappingElement.GetAttributeValue<int>(AttributeNames.MoveUpwardCount);
                }

                var setterMapping = new Setter(
                    setterMappingElement.GetAttributeValue<int>(AttributeNames.OffsetSettingsIndex),
                    setterMappingElement.GetAttributeValue(AttributeNames.MappedElementName),
                    baseIndexType,
                    moveUpwardCount,
                    setterMappingElement.GetAttribute(AttributeNames.ArrayName));

                // The key choice must agree with GetSetter: whether BaseIndexType is present
                // decides between the two formats.
                if (setterMappingElement.HasAttribute(AttributeNames.BaseIndexType))
                {
                    mappingKey = String.Format(
                        CultureInfo.InvariantCulture,
                        SetterMappingKeyFormats.OffsetSettingsIndexAndBaseIndexType,
                        setterMapping.OffsetSettingsIndex,
                        setterMapping.BaseIndexType);
                }
                else
                {
                    mappingKey = String.Format(CultureInfo.InvariantCulture, SetterMappingKeyFormats.OffsetSettingsIndex, setterMapping.OffsetSettingsIndex);
                }
                // Each setter is registered under its index key, its mapped element name and, when
                // set, "#" plus its array name; any collision among these across setters makes Add
                // throw.
                this.setterMapping.Add(mappingKey, setterMapping);
                this.setterMapping.Add(setterMapping.MappedElementName, setterMapping);
                if (!String.IsNullOrEmpty(setterMapping.ArrayName))
                {
                    this.setterMapping.Add($"{SetterArrayNamePrefix}{setterMapping.ArrayName}", setterMapping);
                }
            }
        }

        private void LoadValueMapping(XmlDocument mappingDocument)
        {
            void AddToValueMapping(string key, Value value)
            {
                if (!valueMapping.TryGetValue(key, out var valueEntry))
                {
                    valueEntry = new List<Value>();
                    valueMapping.Add(key, valueEntry);
                }

                valueEntry.Add(value);
            }

            valueMapping = new Dictionary<string, List<Value>>();

            foreach (XmlElement valueMappingElement in mappingDocument.DocumentElement.SelectNodes(XPathSelectors.AllValueMappings))
            {
                Value valueMapping;

                string mappingKey = null;
                string valuesKey = null;
                Enumeration referencedEnumeration = null;

                if (valueMappingElement.HasAttribute(AttributeNames.EnumerationReference))
                {
                    // The indexer throws KeyNotFoundException when the referenced enumeration Id
                    // was not loaded.
                    referencedEnumeration = enumerationMapping[valueMappingElement.GetAttributeValue(AttributeNames.EnumerationReference)];
                }

                // The presence of Index decides the kind of rule: user area rules use the index
                // constructor, all others must carry offset settings index, base index type and
                // relative offset.
                if (valueMappingElement.HasAttribute(AttributeNames.Index))
                {
                    valueMapping = new Value(
                        valueMappingElement.GetAttributeValue<int>(AttributeNames.Index),
                        valueMappingElement.GetAttributeValue(AttributeNames.Context),
                        valueMappingElement.GetAttribute(AttributeNames.ContextToClear),
                        valueMappingElement.GetAttributeValue(AttributeNames.MappedElementName),
                        referencedEnumeration);

                    mappingKey = String.Format(CultureInfo.InvariantCulture, ValueMappingKeyFormats.Index, valueMapping.Index);
                    valuesKey = valueMapping.MappedElementName;
                }
                else
                {
                    valueMapping = new Value(
                        valueMappingElement.GetAttributeValue<int>(AttributeNames.OffsetSettingsIndex),
                        valueMappingElement.GetAttributeValue<BaseIndexType>(AttributeNames.BaseIndexType),
                        valueMappingElement.GetAttributeValue<int>(AttributeNames.RelativeOffset),
                        valueMappingElement.GetAttributeValue(AttributeNames.Context),
                        valueMappingElement.GetAttribute(AttributeNames.ContextToClear),
                        valueMappingElement.GetAttributeValue(AttributeNames.MappedElementName),
                        referencedEnumeration);

                    mappingKey = String.Format(
                        CultureInfo.InvariantCulture,
                        ValueMappingKeyFormats.OffsetSettingsIndexBaseIndexTypeAndRelativeOffset,
                        valueMapping.OffsetSettingsIndex,
                        valueMapping.BaseIndexType,
                        valueMapping.RelativeOffset);
                    valuesKey = String.Format(
                        CultureInfo.InvariantCulture,
                        ValueMappingKeyFormats.OffsetSettingsIndexAndMappedElementName,
                        valueMapping.OffsetSettingsIndex,
                        valueMapping.MappedElementName);
                }

                // Each rule is stored twice: under its position key for lookup during mapping and
                // under its name key for lookup by name and context.
                AddToValueMapping(mappingKey, valueMapping);
                AddToValueMapping(valuesKey, valueMapping);
            }

            var contextElementNames = new HashSet<string>();
            foreach (var valueEntry in valueMapping.Values)
            {
                // The descending sort by condition count is what lets GetValue return the first
                // matching rule as the most specific one; List.Sort is not stable, so order among
                // rules with equal counts is not kept.
                valueEntry.Sort((firstValue, secondValue) =>
                {
                    var firstCount = firstValue.ContextMapping?.Count ?? 0;
                    var secondCount = secondValue.ContextMapping?.Count ?? 0;
                    return -(firstCount.CompareTo(secondCount));
                });

                foreach (var value in valueEntry)
                {
                    if (value.ContextMapping != null)
                    {
                        foreach (var contextName in value.ContextMapping.Keys)
                        {
                            contextElementNames.Add(contextName);
                        }
                    }
                }
            }

            // The names are copied out so the exposed collection cannot be changed through the
            // set.
            var contextElementNamesArray = new string[contextElementNames.Count];
            contextElementNames.CopyTo(contextElementNamesArray, 0);
            ContextElementNames = new ReadOnlyCollection<string>(contextElementNamesArray);
        }

        #endregion
    }
}
