/*
 * an exception that carries a ServtoothFailure code. The private constructor is reached only
 * through Create. Each CreateAndLogR overload first sends the code and the message or parts to the
 * R logger when it is activated, then builds the exception through Create.
 */
using QualeVel;
using QualeVel.Internals;
using DorraBex.enums;
using System;
using System.Collections.Generic;

namespace DorraBex.objects
{
    [Serializable]
    public class ServtoothException : Exception, ISynelixException
    {
        private ServtoothFailure? _failure;

        /// <summary>
        /// a null failure reads back as UNKNOWN, whereas the logging overloads report a null
        /// failure as INTERNAL.
        /// </summary>
        internal ServtoothFailure Failure
        {
            get
            {
                return _failure ?? ServtoothFailure.UNKNOWN;
            }
            set
            {
                _failure = value;
            }
        }

        private ServtoothException(ServtoothFailure? failure, string message, Exception innerException) :
            base(message, innerException)
        {
            _failure = failure;
        }

        /// <summary>
        /// returns the enum name of Failure, so UNKNOWN when no code was given.
        /// </summary>
        public string GetFailure() => Failure.ToString();

        internal static ServtoothException Create(ServtoothFailure? failure, Exception? innerException = null)
        {
            return Create(failure, "", innerException);
        }

        internal static ServtoothException Create(ServtoothFailure? failure, string message, Exception? innerException = null)
        {
            // innerException may be null; the null-forgiving operator only silences the compiler
            // warning.
            return new ServtoothException(failure, message, innerException!);
        }

        internal static ServtoothException CreateAndLogR(ServtoothFailure? failure, Exception? innerException = null)
        {
            return CreateAndLogR(failure, "", innerException);
        }

        /// <summary>
        /// a string second argument binds here rather than to the params overload, so the text goes
        /// both to the log and into the exception.
        /// </summary>
        internal static ServtoothException CreateAndLogR(ServtoothFailure? failure, string message, Exception? innerException = null)
        {
            if (SynelixLoggerBase.R.Activated)
            {
                SynelixLoggerBase.R.LogR((uint)(failure ?? ServtoothFailure.INTERNAL), message);
            }
            return Create(failure, message, innerException);
        }

        internal static ServtoothException CreateAndLogR(ServtoothFailure? failure, params object[] messageParts)
        {
            if (SynelixLoggerBase.R.Activated)
            {
                SynelixLoggerBase.R.LogR((uint)(failure ?? ServtoothFailure.INTERNAL), messageParts);
            }
            // the null binds to the two-parameter Create, which forwards an empty message, so the
            // parts reach only the log and never the exception's Message.
            return Create(failure, null);
        }

        internal static ServtoothException CreateAndLogR<T>(ServtoothFailure? failure, IEnumerable<T> messageParts)
        {
            if (SynelixLoggerBase.R.Activated)
            {
                SynelixLoggerBase.R.LogR((uint)(failure ?? ServtoothFailure.INTERNAL), messageParts);
            }
            return Create(failure, null);
        }
    }
}
