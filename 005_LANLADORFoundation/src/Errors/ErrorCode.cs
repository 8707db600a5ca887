/*
 * Marker attribute with no members that flags the property of a response type holding the integer
 * error code.
 */
using System;
namespace LANLADOR.Foundation.Errors
{
    public class ErrorCode : Attribute
    {
        public ErrorCode()
        {
        }
    }
}
