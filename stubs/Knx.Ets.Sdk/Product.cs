// A stand-in for the ETS SDK (the host program, which can't be had here): the product data of a
// device, settable so that a host can make one.
using System.Collections.Generic;
using System.Xml;

namespace Knx.Ets.Sdk.Product
{
    /// <summary>The hardware to program relation of a device.</summary>
    public class Hardware2Program
    {
        /// <summary>Gets or sets the application program.</summary>
        public ApplicationProgram ApplicationProgram { get; set; } = new ApplicationProgram();
    }

    /// <summary>The application program of a device.</summary>
    public class ApplicationProgram
    {
        /// <summary>Gets or sets the dynamic configuration (channels, parameter blocks, choose/when).</summary>
        public XmlDocument Dynamic { get; set; }
    }

    /// <summary>A parameter of the application program.</summary>
    public class Parameter
    {
        /// <summary>Gets or sets the text shown for the parameter.</summary>
        public string Text { get; set; }

        /// <summary>Gets or sets the default value; its type is the parameter's .NET type.</summary>
        public object Value { get; set; }

        /// <summary>Gets or sets the type of the parameter.</summary>
        public ParameterType ParameterType { get; set; }
    }

    /// <summary>The type of a parameter.</summary>
    public class ParameterType
    {
    }

    /// <summary>A parameter type restricted to an enumeration.</summary>
    public class ParameterTypeRestriction : ParameterType
    {
        /// <summary>Gets or sets the name of the type.</summary>
        public string Name { get; set; }

        /// <summary>Gets the items of the enumeration.</summary>
        public List<TypeRestrictionEnumeration> Enumerations { get; } = new List<TypeRestrictionEnumeration>();
    }

    /// <summary>An item of an enumeration type.</summary>
    public class TypeRestrictionEnumeration
    {
        /// <summary>Gets or sets the text shown for the item.</summary>
        public string Text { get; set; }

        /// <summary>Gets or sets the value of the item.</summary>
        public uint Value { get; set; }
    }
}
