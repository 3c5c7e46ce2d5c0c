/*
 * Resolves message codes against one locale's dictionary. A code missing from it yields
 * MessageRepository's standard not-found text instead of an error, and the controller message
 * helpers in the tests rely on that fallback.
 */
using Abstraction.Core.Repository;
using System.Collections.Generic;

namespace Abstraction.Core.Resolvers
{
    /// <summary>
    /// Holds one locale's messages by code.
    /// </summary>
    public class LocaleResolver
    {
        private readonly IDictionary<string, string> messages;

        public LocaleResolver(IDictionary<string, string> messages)
        {
            this.messages = messages;
        }

        public string GetLocaleMessage(string code)
        {
            return messages.TryGetValue(code, out var message) ? message : new MessageRepository().GetStandardLocaleInfoNotFoundMessage();
        }
    }
}
