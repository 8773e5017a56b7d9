// A stand-in for the ETS SDK (the host program, which can't be had here): the project data of a
// device, settable so that a host can make one.
using System.Collections.Generic;
using Knx.Ets.Common.Types.Enumerations;
using Knx.Ets.Sdk.Product;

namespace Knx.Ets.Sdk.Project
{
    /// <summary>An object of the project.</summary>
    public class DomObject
    {
    }

    /// <summary>A project.</summary>
    public class Project
    {
    }

    /// <summary>A device of the project.</summary>
    public class Device
    {
        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the description.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the product.</summary>
        public string Product { get; set; }

        /// <summary>Gets or sets the hardware to program relation.</summary>
        public Hardware2Program Hardware2Program { get; set; } = new Hardware2Program();

        /// <summary>Gets the parameter instances, in the order of the parameters' indexes.</summary>
        public List<ParameterInstanceRef> ParameterInstanceRefs { get; } = new List<ParameterInstanceRef>();
    }

    /// <summary>The instance of a parameter in a device.</summary>
    public class ParameterInstanceRef
    {
        /// <summary>Gets or sets the referenced parameter.</summary>
        public ParameterRef ParameterRef { get; set; }

        /// <summary>Gets or sets a value indicating whether the parameter is shown at the moment.</summary>
        public bool IsActive { get; set; }

        /// <summary>Gets or sets the current value.</summary>
        public object Value { get; set; }
    }

    /// <summary>A reference to a parameter.</summary>
    public class ParameterRef
    {
        /// <summary>Gets or sets the identifier.</summary>
        public string Id { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the access.</summary>
        public Access Access { get; set; }

        /// <summary>Gets or sets the parameter.</summary>
        public Parameter Parameter { get; set; }
    }
}
