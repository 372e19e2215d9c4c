/*
 * Enumerates two messenger modes, one that requires a listener and one that does not.
 */
using UnityEngine;

namespace VELNOTIX
{
    public enum MessengerMode
    {
        DONT_REQUIRE_LISTENER, 
        REQUIRE_LISTENER, 
    }
}
