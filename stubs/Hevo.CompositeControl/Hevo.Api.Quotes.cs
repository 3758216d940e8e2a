// Stand-in for the absent host platform: the quote API's reading of a subscription push
// (Hevo.Api.Quotes): the pushed values of the subscribed fields, per security.
using System.Collections.Generic;
using System.Linq;
using Hevo.Core;
using Hevo.Core.Protocols;

namespace Hevo.Api.Quotes
{
    public class GenericSubscribePushData
    {
        private readonly Dictionary<Security, Dictionary<Field, object>> _data = new Dictionary<Security, Dictionary<Field, object>>();

        public GenericSubscribePushData(DataResponseV2 push, IEnumerable<Field> fields)
        {
            var subscribed = new HashSet<Field>(fields ?? Enumerable.Empty<Field>());
            if (push == null)
            {
                return;
            }
            foreach (var pair in push.AsPushChanged())
            {
                _data[pair.Key] = pair.Value
                    .Where(v => subscribed.Contains(v.Key) && !v.Value.IsBad)
                    .ToDictionary(v => v.Key, v => v.Value.Value);
            }
        }

        /// <summary>The pushed values of the security, or null when the push has none for it.</summary>
        public Dictionary<Field, object> FindDataBySecurity(Security security)
        {
            return security is object && _data.TryGetValue(security, out var values) ? values : null;
        }
    }
}
