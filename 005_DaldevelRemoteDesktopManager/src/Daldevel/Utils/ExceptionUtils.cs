using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Utils
{
    public static class ExceptionUtils
    {
        /// <summary>
        /// The messages of the exception and of all its inner exceptions (each of an aggregate),
        /// one a line, without repeats.
        /// </summary>
        public static string GetAllMessages(this Exception exception)
        {
            var messages = new List<string>();
            var pending = new Queue<Exception>();
            pending.Enqueue(exception);
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                if (current == null)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(current.Message) && !messages.Contains(current.Message))
                {
                    messages.Add(current.Message);
                }

                if (current is AggregateException aggregate)
                {
                    aggregate.InnerExceptions.ToList().ForEach(pending.Enqueue);
                }
                else
                {
                    pending.Enqueue(current.InnerException);
                }
            }

            return string.Join(Environment.NewLine, messages);
        }

        /// <summary>
        /// True when the exception or one of its inner exceptions is of the type or derives from
        /// it.
        /// </summary>
        public static bool IsExceptionOfType(this Exception exception, Type type)
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (type.IsInstanceOfType(current))
                {
                    return true;
                }

                if (current is AggregateException aggregate && aggregate.InnerExceptions.Any(inner => inner.IsExceptionOfType(type)))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
