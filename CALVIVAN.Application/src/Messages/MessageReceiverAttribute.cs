/*
 * Declares a memberless marker attribute, allowed once per method and inherited by overrides.
 */
using System;

namespace CALVIVAN.Application.Messages
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class MessageReceiverAttribute : Attribute
    { }
}
