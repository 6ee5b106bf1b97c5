using System;

namespace Alsavex.Messages
{
    /// <summary>
    /// Mark a property which will be available in a message but is not intended to be
    /// dispatched to the customer.
    /// </summary>
    public class InternalMessagePropertyAttribute : Attribute
    {
    }
}
