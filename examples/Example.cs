/*
 * Adds two road features to the roads partition, then reads that partition back and prints each id
 * with its feature's JSON.
 */
#:project ../src/Geoms.DynamoDB.csproj
using Amazon;
using Geoms.DynamoDB;
using System;
using System.Text.Json.Nodes;

var store = new DynamoDBStore(
    Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID"),
    Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY"),
    RegionEndpoint.USEast1,
    "Features");

await store.AddAsync("roads", "a1", new JsonObject { ["name"] = "High Street", ["lanes"] = 2 });
await store.AddAsync("roads", "a2", new JsonObject { ["name"] = "Mill Lane", ["lanes"] = 1 });

// Deconstructs each dictionary entry into its id key and feature value.
foreach (var (id, feature) in await store.ReadAsync("roads"))
{
    Console.WriteLine($"{id}: {feature.ToJsonString()}");
}
