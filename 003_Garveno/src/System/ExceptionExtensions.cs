/*
 * Builds one readable text from an exception and its inner exceptions, and finds the innermost
 * cause; callers can register pickers that append extra text for each exception in the chain.
 */
namespace System
{
    using System.Text;
    using System.Collections.Generic;

    public static class ExceptionExtensions
    {
        static ExceptionExtensions()
        {
            ExtendMessagePickers = new List<ExceptionMessagePicker>();
        }

        /// <summary>
        /// Pickers run in list order for every exception GetFullMessage visits, each after that
        /// exception's message is appended.
        /// </summary>
        public static List<ExceptionMessagePicker> ExtendMessagePickers { get; private set; }

        public static string GetFullMessage(this Exception ex)
        {
            if (ex == null) return null;

            const int MaxDeep = 5;

            int deep = 0;
            StringBuilder message = new StringBuilder();
            // At most five exceptions are written: an exception with two inner ones gives three
            // messages with two dashed separators, and a sixth-level cause is dropped.
            while (ex != null && deep < MaxDeep)
            {
                if (message.Length > 0)
                {
                    message.AppendLine();
                    message.AppendLine(new string('-', 20));
                }

                message.Append(ex.Message);

                foreach (var picker in ExtendMessagePickers)
                {
                    picker(ex, message);
                }

                deep += 1;
                ex = ex.InnerException;
            }

            return message.ToString();
        }

        public static Exception GetOrigin(this Exception ex)
        {
            if (ex == null) return ex;

            // Unlike GetFullMessage this has no depth limit, and it returns the exception itself
            // when it has no inner one.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }

    }
}
