/*
 * Integration tests for DynamoDBStore that check the marker fields AddAsync writes into a feature,
 * partition isolation, id order, and reads that span several query pages.
 */
using Amazon;
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace Geoms.DynamoDB.Tests
{
    // Runs against the DynamoDB stand-in started by `. stubs/start`.
    public class DynamoDBStoreTests
    {
        private readonly DynamoDBStore _store = new DynamoDBStore(
            Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID"),
            Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY"),
            RegionEndpoint.USEast1,
            "Features");

        [Fact]
        public async Task AddAsync_MarksTheFeatureAndStoresIt()
        {
            // A fresh GUID partition keeps each test clear of items left in the shared table.
            string partitionKey = Guid.NewGuid().ToString();
            var feature = new JsonObject { ["name"] = "High Street", ["lanes"] = 2 };

            await _store.AddAsync(partitionKey, "a1", feature);

            // AddAsync is expected to write the partition key and id into the passed object, so
            // DeepEquals below compares those fields too.
            Assert.Equal(partitionKey, (string)feature["$PK"]);
            Assert.Equal("a1", (string)feature["$ID"]);
            Assert.True(JsonNode.DeepEquals(feature, (await _store.ReadAsync(partitionKey))["a1"]));
        }

        [Fact]
        public async Task ReadAsync_ReturnsOnlyThePartitionsFeaturesKeyedById()
        {
            string partitionKey = Guid.NewGuid().ToString();
            await _store.AddAsync(partitionKey, "a1", new JsonObject { ["name"] = "High Street" });
            await _store.AddAsync(partitionKey, "a2", new JsonObject { ["name"] = "Mill Lane" });
            await _store.AddAsync(Guid.NewGuid().ToString(), "a3", new JsonObject { ["name"] = "Elsewhere" });

            var features = await _store.ReadAsync(partitionKey);

            // Assert.Equal compares the keys as a sequence, so the ids must come back as a1 then
            // a2.
            Assert.Equal(new[] { "a1", "a2" }, features.Keys);
            Assert.Equal("Mill Lane", (string)features["a2"]["name"]);
            // An unknown partition yields an empty map, not an error.
            Assert.Empty(await _store.ReadAsync(Guid.NewGuid().ToString()));

            // Four items of about 390 KB do not fit in one 1 MB query page.
            string largePartitionKey = Guid.NewGuid().ToString();
            for (int i = 0; i < 4; i++)
                await _store.AddAsync(largePartitionKey, $"b{i}", new JsonObject { ["name"] = new string('x', 390_000) });
            // The four items total about 1.56 MB, so a count of 4 shows that ReadAsync reads past
            // the first page.
            Assert.Equal(4, (await _store.ReadAsync(largePartitionKey)).Count);
        }
    }
}
