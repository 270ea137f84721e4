/*
 * Exception type that the token middleware catches on its own, logging its message as an error,
 * while other exceptions there go unlogged.
 */
using System;

namespace Quavoria.UP.Custodian.Interfaces
{
    public class ValidationServiceNotAuthrized : Exception
    {
        public ValidationServiceNotAuthrized()
        {
        }

        public ValidationServiceNotAuthrized(string message) : base(message)
        {
        }

        public ValidationServiceNotAuthrized(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
