/*
 * Provides two validators with the same checks but different failures: Validator.Argument throws
 * ValidatorArgument exceptions and Validator.Contract throws ContractException. Each check calls
 * its ExceptionStrategy only on failure, and every strategy method in both implementations throws,
 * so a check that returns means the value passed. Every exception type thrown here implements
 * IPublicMessageException, which GetPublicMessage reads.
 */
using System;
using System.Collections;
using System.Linq;
using Alsavex.Core.Errors;

namespace Alsavex.Core.Validation
{
    public static class Validator
    {
        /// <summary>
        /// Both instances are created once, before Validator is first used, and are shared by all
        /// callers.
        /// </summary>
        static Validator()
        {
            Argument = new Validation(new ArgumentExceptionStrategy());
            Contract = new Validation(new ContractExceptionStrategy());
        }

        public static Validation Argument { get; }
        public static Validation Contract { get; }

        public class Validation
        {
            private readonly ExceptionStrategy _strategy;

            internal Validation(ExceptionStrategy strategy)
            {
                _strategy = strategy;
            }

            /// <summary>
            /// The message passed on is never null: with message "Name missing" and a code whose
            /// value is n it reads "Name missing", a newline and "ERROR CODE - n", and with no
            /// message it starts with the newline. FinalErrorNotifier parses this suffix back into
            /// a number.
            /// </summary>
            public void ValidateIsNotNull<T>(T value, string name, string message = null,
                ErrorCodes errorCode = ErrorCodes.InternalError)
            {
                if (value == null)
                    _strategy.HandleNullError(name, $"{message}{Environment.NewLine}ERROR CODE - {(int) errorCode}");
            }

            /// <summary>
            /// Adds the same error code suffix as ValidateIsNotNull but reports through
            /// HandleGenericError.
            /// </summary>
            public void ValidateIsTrue(bool value, string name, string message = null,
                ErrorCodes errorCode = ErrorCodes.InternalError)
            {
                if (!value)
                    _strategy.HandleGenericError(name, $"{message}{Environment.NewLine}ERROR CODE - {(int)errorCode}");
            }

            /// <summary>
            /// A null array goes to HandleNullError without a message, so the argument strategy
            /// uses the one-argument constructor and leaves PublicMessage null.
            /// </summary>
            public void ValidateIsNotNullOrEmpty<T>(T[] value, string name, string message = null)
            {
                if (value == null)
                    _strategy.HandleNullError(name);
                else if (value.Length == 0) _strategy.HandleGenericError(name, message ?? "Collection must not be empty");
            }

            public void ValidateIsNotNullOrEmpty(string value, string name, string message = null)
            {
                if (string.IsNullOrEmpty(value))
                    _strategy.HandleGenericError(name, message ?? "Value cannot be null or empty.");
            }

            public void ValidateIsNotNullOrWhitespace(string value, string name, string message = null)
            {
                if (string.IsNullOrWhiteSpace(value))
                    _strategy.HandleGenericError(name,
                        message ?? "Value cannot be null or a string consisting of only whitespace.");
            }

            /// <summary>
            /// Either bound may be omitted, and the lower bound is checked first. With min 1, max
            /// 10 and value 0 the text is "Cannot be less than 1"; a supplied message replaces both
            /// texts.
            /// </summary>
            public void ValidateRange<T>(T value, string name, string message = null, T? min = null,
                T? max = null) where T : struct, IComparable
            {
                if (min != null && value.CompareTo(min) < 0)
                    _strategy.HandleOutOfRangeError(name, message ?? $"Cannot be less than {min}");
                if (max != null && value.CompareTo(max) > 0)
                    _strategy.HandleOutOfRangeError(name, message ?? $"Cannot be greater than {max}");
            }

            public void ValidateLength(IEnumerable collection, string name, int? exact = null, int? min = null,
                int? max = null, string message = null)
            {
                if (collection == null)
                {
                    _strategy.HandleNullError(name, message);
                    return;
                }

                // Counts by enumerating the whole collection. With count 5, no exact, min 2 and
                // max 4, the min check passes and the max check fails with "Collection must have
                // no more than 4 elements.".
                var count = collection.Cast<object>().Count();
                // Exact is checked alone; otherwise min and max are both checked.
                if (exact != null)
                {
                    if (count != exact)
                        _strategy.HandleGenericError(name, message ?? $"Collection must have {exact} elements.");
                }
                else if (min != null)
                {
                    if (count < min)
                        _strategy.HandleGenericError(name, message ?? $"Collection must have at least {min} elements.");
                }
                if (exact == null && max != null)
                {
                    if (count > max)
                        _strategy.HandleGenericError(name,
                            message ?? $"Collection must have no more than {max} elements.");
                }
            }

            /// <summary>
            /// Uses the runtime type of value, so T must be an enum type or Enum.IsDefined throws
            /// ArgumentException; a combination of flags that is not itself a named member fails.
            /// </summary>
            public void ValidateEnum<T>(T value, string name, string message = null) where T : struct
            {
                if (!Enum.IsDefined(value.GetType(), value))
                    _strategy.HandleOutOfRangeError(name, message ?? "Undefined enumeration value.");
            }

            public void ValidateDuration(TimeSpan firstDuration, TimeSpan secondDuration, TimeSpan epsilon,
                string name, string message = null)
            {
                // Duration makes the check symmetric while the message keeps the sign: first 10 s,
                // second 12 s and epsilon 1 s give "The duration is wrong by -2 seconds.".
                var difference = firstDuration - secondDuration;
                if (difference.Duration() > epsilon)
                {
                    _strategy.HandleGenericError(name,
                        message ?? $"The duration is wrong by {difference.TotalSeconds} seconds.");
                }
            }
        }

        /// <summary>
        /// Turns a failed check into an exception; both implementations throw from every method, so
        /// callers never continue past a failed check.
        /// </summary>
        internal abstract class ExceptionStrategy
        {
            internal abstract void HandleNullError(string paramName, string message = null);
            internal abstract void HandleOutOfRangeError(string paramName, string message = null);
            internal abstract void HandleGenericError(string paramName, string message = null);
        }

        /// <summary>
        /// Without a message the exception is built from the parameter name alone and its
        /// PublicMessage stays null.
        /// </summary>
        internal class ArgumentExceptionStrategy : ExceptionStrategy
        {
            internal override void HandleNullError(string paramName, string message = null)
            {
                if (message != null)
                {
                    throw new ValidatorArgumentNullException(paramName, message);
                }
                throw new ValidatorArgumentNullException(paramName);
            }

            internal override void HandleOutOfRangeError(string paramName, string message = null)
            {
                if (message != null)
                {
                    throw new ValidatorArgumentOutOfRangeException(paramName, message);
                }
                throw new ValidatorArgumentOutOfRangeException(paramName);
            }

            internal override void HandleGenericError(string paramName, string message = null)
            {
                if (message != null)
                {
                    throw new ValidatorArgumentException(paramName, message);
                }
                throw new ValidatorArgumentException(paramName);
            }
        }

        internal class ContractExceptionStrategy : ExceptionStrategy
        {
            internal override void HandleNullError(string paramName, string message = null)
            {
                ThrowError(paramName, message ?? "Property is null!");
            }

            internal override void HandleOutOfRangeError(string paramName, string message = null)
            {
                ThrowError(paramName, message ?? "Index is out of Range!");
            }

            internal override void HandleGenericError(string paramName, string message = null)
            {
                ThrowError(paramName, message ?? "Exception");
            }

            /// <summary>
            /// The exception's Message names the parameter and its invalid state, while its
            /// PublicMessage holds only the check's text, such as "Property is null!" for a null
            /// with no message.
            /// </summary>
            private void ThrowError(string paramName, string message)
            {
                throw new ContractException(
                    $"The '{paramName}' was in an invalid state: {message}", message);
            }
        }
    }

    /// <summary>
    /// Argument exceptions that also expose the check's message as PublicMessage; the one-argument
    /// constructors leave it null.
    /// </summary>
    public class ValidatorArgumentNullException : ArgumentNullException, IPublicMessageException
    {
        public ValidatorArgumentNullException(string paramName) : base(paramName)
        {
        }

        public ValidatorArgumentNullException(string paramName, string message) : base(paramName, message)
        {
            PublicMessage = message;
        }

        public string PublicMessage { get; set; }
    }

    public class ValidatorArgumentOutOfRangeException : ArgumentOutOfRangeException, IPublicMessageException
    {
        public ValidatorArgumentOutOfRangeException(string paramName) : base(paramName)
        {
        }

        public ValidatorArgumentOutOfRangeException(string paramName, string message) : base(paramName, message)
        {
            PublicMessage = message;
        }

        public string PublicMessage { get; set; }
    }

    public class ValidatorArgumentException : ArgumentException, IPublicMessageException
    {
        public ValidatorArgumentException(string paramName) : base(paramName)
        {
        }

        /// <summary>
        /// ArgumentException takes the message before the parameter name, the reverse of the other
        /// two base types.
        /// </summary>
        public ValidatorArgumentException(string paramName, string message) : base(message, paramName)
        {
            PublicMessage = message;
        }

        public string PublicMessage { get; set; }
    }
}
