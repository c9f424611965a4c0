/*
 * Declares an asynchronous store that files JSON features under a partition key and id, and
 * returns a whole partition as a read-only map from id to feature.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Geoms.Stores
{
    public interface IDistributedKeyVaueStore
    {
        char ReservedCharacter { get; }

        Task AddAsync(
            string partitionKey,
            string id,
            JsonObject feature,
            CancellationToken cancellationToken = default);

        Task<IReadOnlyDictionary<string, JsonObject>> ReadAsync(
            string partitionKey,
            CancellationToken cancellationToken = default);
    }
}
