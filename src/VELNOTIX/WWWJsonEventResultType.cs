/*
 * Enumerates three outcomes of a web JSON event: success, network error or parse error.
 */
using UnityEngine;

namespace VELNOTIX
{
    public enum WWWJsonEventResultType {Success, NetError, ParseError}
}
