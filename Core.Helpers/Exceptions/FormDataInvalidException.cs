/*
 * Thrown when submitted form data names an unknown form or field.
 */
using System;

namespace Core.Helpers.Exceptions
{
    public class FormDataInvalidException : Exception
    {
        public FormDataInvalidException(string message) : base(message)
        {
        }
    }
}
