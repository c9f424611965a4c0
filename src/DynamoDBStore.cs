/*
 * Stores JSON objects as items in one DynamoDB table and reads them back by partition key.
 * AddAsync writes the partition key and id into the object under '$'-prefixed attribute names,
 * converts it to a DynamoDB document and puts it. ReadAsync queries on the '$PK' attribute across
 * all result pages and returns the items keyed by their '$ID' value. Both methods share only the
 * client and table name set in the constructor.
 */
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.DocumentModel;
using Amazon.DynamoDBv2.Model;
using Geoms.Stores;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Geoms.DynamoDB
{
    public class DynamoDBStore : IDistributedKeyVaueStore
    {
        private readonly AmazonDynamoDBClient _dynamoDBClient;
        private readonly String _tableName;

        public char ReservedCharacter => '$';

        public DynamoDBStore(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region, string tableName)
        {
            _dynamoDBClient = new AmazonDynamoDBClient(awsAccessKeyId, awsSecretAccessKey, region);
            _tableName = tableName;
        }

        public async Task AddAsync(
            string partitionKey,
            string id,
            JsonObject feature,
            CancellationToken cancellationToken = default)
        {
            ITable table = Table.LoadTable(_dynamoDBClient, _tableName);

            // This changes the caller's object in place and overwrites any existing "$PK" or "$ID"
            // values, so those names cannot hold feature data.
            feature[$"{ReservedCharacter}PK"] = partitionKey;
            feature[$"{ReservedCharacter}ID"] = id;

            Document doc = Document.FromJson(feature.ToJsonString());

            // Putting an item with a key that already exists replaces that item.
            await table.PutItemAsync(doc, cancellationToken);
        }

        public async Task<IReadOnlyDictionary<string, JsonObject>> ReadAsync(
            string partitionKey,
            CancellationToken cancellationToken = default)
        {
            // "$PK" is passed through an expression attribute name placeholder, and the query only
            // works if it is the table's partition key attribute.
            var request = new QueryRequest
            {
                TableName = _tableName,
                KeyConditionExpression = "#pk = :pk",
                ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                {
                    { ":pk", new AttributeValue { S = partitionKey }}
                },
                ExpressionAttributeNames = new Dictionary<string, string>
                {
                    { "#pk", $"{ReservedCharacter}PK" }
                }
            };

            // The paginator follows LastEvaluatedKey, so the items of every page are read.
            var items = new List<Dictionary<string, AttributeValue>>();
            await foreach (QueryResponse page in _dynamoDBClient.Paginators.Query(request).Responses.WithCancellation(cancellationToken))
                items.AddRange(page.Items);

            var results = new Dictionary<string, JsonObject>();

            foreach (Dictionary<string, AttributeValue> item in items)
            {
                // The returned objects still contain the "$PK" and "$ID" attributes that AddAsync
                // added.
                JsonObject value = (JsonNode.Parse(Document.FromAttributeMap(item).ToJson()) as JsonObject) ?? throw new SerializationException();
                AttributeValue id = item.GetValueOrDefault($"{ReservedCharacter}ID");
                // Dictionary.Add throws if two items in the partition share the same "$ID" value.
                results.Add(id.S, value);
            }

            return results;
        }
    }
}
