// A stand-in for the ETS SDK (the host program, which can't be had here): the access types of
// a parameter reference.
namespace Knx.Ets.Common.Types.Enumerations
{
    /// <summary>The access to a parameter.</summary>
    public enum Access
    {
        /// <summary>Neither read nor written.</summary>
        None,
        /// <summary>Read only.</summary>
        Read,
        /// <summary>Read and written.</summary>
        ReadWrite
    }
}
